// Stand-in for Everest, Celeste's mod loader, which can't be had here: the module base types, the
// CustomEntity/CustomBackdrop lookup, the loading of a mod's folder (everest.yaml and its DLL) and the
// mounted content. Only what the mod calls, plus what a host needs to load it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger
    {
        public static readonly Dictionary<string, LogLevel> Levels = new();
        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }

    public abstract class EverestModule
    {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;
        public abstract void Load();
        public abstract void Unload();
    }

    public class ModAsset
    {
        public readonly string PathVirtual;
        private readonly string file;

        public ModAsset(string pathVirtual, string file)
        {
            PathVirtual = pathVirtual;
            this.file = file;
        }

        // The file as it is now.
        public Stream Stream => new MemoryStream(File.ReadAllBytes(file));
    }

    public static class Everest
    {
        public static class Content
        {
            public static readonly List<string> ModFolders = new();
            public static string RoomFolder;
            public static event Action<ModAsset, ModAsset> OnUpdate;

            // The room's folder wins over the mods' folders.
            public static bool TryGet(string path, out ModAsset asset)
            {
                // Besides the mod folders, this stub also looks in the folder of the last loaded
                // room, ahead of them, which Everest has no counterpart for.
                foreach (string folder in ModFolders.Prepend(RoomFolder).Where(f => f != null))
                {
                    string dir = Path.Combine(folder, Path.GetDirectoryName(path));
                    string file = Directory.Exists(dir)
                        ? Directory.GetFiles(dir).FirstOrDefault(f => Path.ChangeExtension(f, null) == Path.Combine(folder, path))
                        : null;
                    if (file != null)
                    {
                        asset = new ModAsset(path, file);
                        return true;
                    }
                }
                asset = null;
                return false;
            }

            /// <summary>
            /// The event fires only when Update is called, because this stub watches no files,
            /// while Everest raises OnUpdate when it reloads changed content.
            /// </summary>
            public static void Update(ModAsset prev, ModAsset next) => OnUpdate?.Invoke(prev, next);
        }

        public static class Loader
        {
            public static readonly Dictionary<string, Type> Entities = new();
            public static readonly Dictionary<string, Type> Backdrops = new();

            // Loads the mod whose everest.yaml stands in the folder: its DLL, its module with the module's
            // settings, session and save data, its content, and its custom entities and backdrops.
            public static EverestModule LoadMod(string folder)
            {
                // Only the DLL line of everest.yaml is read, with no YAML parsing and no
                // dependency check, unlike Everest.
                string dll = File.ReadLines(Path.Combine(folder, "everest.yaml")).Select(l => l.Trim())
                    .First(l => l.StartsWith("DLL:"))["DLL:".Length..].Trim();
                Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(Path.Combine(folder, dll)));
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (var a in type.GetCustomAttributes<Entities.CustomEntityAttribute>())
                        foreach (string id in a.IDs)
                            Entities[id] = type;
                    foreach (var a in type.GetCustomAttributes<Backdrops.CustomBackdropAttribute>())
                        foreach (string id in a.IDs)
                            Backdrops[id] = type;
                }
                if (!Content.ModFolders.Contains(folder))
                    Content.ModFolders.Add(folder);
                var module = (EverestModule)Activator.CreateInstance(assembly.GetTypes().First(t => t.IsSubclassOf(typeof(EverestModule))));
                module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
                module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
                module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
                module.Load();
                return module;
            }
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public readonly string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }
}

namespace Celeste.Mod.Backdrops
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomBackdropAttribute : Attribute
    {
        public readonly string[] IDs;
        public CustomBackdropAttribute(params string[] ids) => IDs = ids;
    }
}
