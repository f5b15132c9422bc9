/*
 * Entry point of the Everest module. The constructor stores the singleton Instance and sets
 * verbose logging under the module's name. The Type overrides tell Everest which settings, session
 * and save-data classes to create, and the static accessors cast the base instances back to those
 * types. Load and Unload register nothing.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Motivation
{
    public class MotivationModule : EverestModule
    {
        public static MotivationModule Instance { get; private set; }
        public override Type SettingsType => typeof(MotivationModuleSettings);
        /// <summary>
        /// These accessors work only after the constructor has set Instance.
        /// </summary>
        public static MotivationModuleSettings Settings => (MotivationModuleSettings)Instance._Settings;

        public override Type SessionType => typeof(MotivationModuleSession);
        public static MotivationModuleSession Session => (MotivationModuleSession)Instance._Session;

        public override Type SaveDataType => typeof(MotivationModuleSaveData);
        public static MotivationModuleSaveData SaveData => (MotivationModuleSaveData)Instance._SaveData;
        public MotivationModule()
        {
            Instance = this;
            Logger.SetLogLevel(nameof(MotivationModule), LogLevel.Verbose);
        }

        public override void Load()
        {

        }

        public override void Unload()
        {

        }
    }
}
