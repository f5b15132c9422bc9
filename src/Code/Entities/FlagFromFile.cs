/*
 * Sets a session flag every frame to whether one named parameter in the map_options asset equals
 * an expected string. The asset is parsed into a key/value dictionary on Awake, and parsed again
 * whenever Everest reports that asset changed. The change handler is attached in Awake and
 * detached in Removed, so a removed entity stops reacting.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using Celeste;
using Mono.Cecil.Cil;
using MonoMod.RuntimeDetour.HookGen;
using MonoMod.Utils;
using MonoMod;
using Celeste.Mod;
using Celeste.Mod.Entities;
using System.IO;
using System.Reflection.Emit;


namespace Celeste.Mod.Motivation.Entities
{
    [CustomEntity("Ellavio_Motivation_FlagFromFile")]
    public class FlagFromFile : Entity
    {
        string flag;
        string parameter;
        string expected_value;
        Dictionary<string, string> parameters;

        public FlagFromFile(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
        { 
            flag = data.Attr("flag", "");
            parameter = data.Attr("parameter", "");
            expected_value = data.Attr("expected_value", "");

            parameters = new Dictionary<string, string>();
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            CreateValues();
            Everest.Content.OnUpdate += ReadFile;
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            Everest.Content.OnUpdate -= ReadFile;
        }

        private void ReadFile(ModAsset prev, ModAsset next)
        {
            // One of the two assets may be null, so whichever exists supplies the path; changes to
            // any other asset are ignored.
            if ((prev ?? next).PathVirtual != "Assets/Ellavio/Motivation/map_options")
                return;

            CreateValues();
        }

        private void CreateValues()
        {
            // Clearing first means keys deleted from the file stop matching; if the asset is
            // missing, lines stays empty and every lookup fails.
            parameters.Clear();

            string[] lines = new string[] { };

            if (Everest.Content.TryGet("Assets/Ellavio/Motivation/map_options", out var asset))
            {
                // The stream is rewound because it may already have been read.
                asset.Stream.Position = 0;
                using (StreamReader r = new StreamReader(asset.Stream))
                {
                    // Splitting on both CRLF and LF handles either line-ending style.
                    lines = r.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
            }

            for (int i = 0; i < lines.Length; i++)
            {
                // The split happens at every '=': lines with none are skipped, "a=b=c" stores a →
                // b, and for a repeated key the last line wins.
                var key_value = lines[i].Split("=");
                if (key_value.Length < 2)
                    continue;
                parameters[key_value[0]] = key_value[1];
            }
        }

        public override void Update()
        {
            base.Update();
            // A missing parameter gives false; the flag is written every frame, so any other
            // change to it is overwritten.
            bool state = parameters.TryGetValue(parameter, out string value) && value == expected_value;
            SceneAs<Level>().Session.SetFlag(flag, state);
        }
    }
}
