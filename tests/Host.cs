/*
 * Loads the mod once for every test class and gives them helpers to write a room file, step it and
 * capture one frame's draw calls. Tests run one at a time because Draw.Recorded and the loaded
 * module are shared statics.
 */
using Celeste;
using Celeste.Mod;
using Monocle;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Motivation.Tests;

// Loads the mod once as the example does, and plays rooms written for a test.
public static class Host
{
    public static readonly EverestModule Module;

    /// <summary>
    /// Walks up from the test output folder until one holds everest.yaml, then loads the mod from
    /// there.
    /// </summary>
    static Host()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "everest.yaml")))
            folder = Path.GetDirectoryName(folder.TrimEnd('/'));
        Module = Everest.Loader.LoadMod(folder);
    }

    // A 320-wide room holding the entities, backdrops and files (path, text) given.
    public static Level Play(string entities, string backdrops = "", Session session = null, int height = 184, params (string path, string text)[] files)
    {
        // A new temporary folder per call keeps each test's room and files apart.
        string dir = Directory.CreateTempSubdirectory("motivation").FullName;
        foreach (var (path, text) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, path)));
            File.WriteAllText(Path.Combine(dir, path), text);
        }
        File.WriteAllText(Path.Combine(dir, "room.xml"),
            $"<level name=\"t\" x=\"0\" y=\"0\" width=\"320\" height=\"{height}\"><entities>{entities}</entities><backdrops>{backdrops}</backdrops></level>");
        return Level.Load(Path.Combine(dir, "room.xml"), session ?? new Session());
    }

    public static string E(string name, string attributes) => $"<Ellavio_Motivation_{name} {attributes} />";

    public static void Step(this Level level, int frames)
    {
        for (int i = 0; i < frames; i++)
            level.Update();
    }

    public static List<string> Drawn(this Level level)
    {
        // Cleared first, so the result holds only this render's calls, in draw order.
        Draw.Recorded.Clear();
        level.Render();
        return Draw.Recorded.ToList();
    }

    /// <summary>
    /// Matches the runtime type name, which can differ from the markup name.
    /// </summary>
    public static Entity Find(this Level level, string type) => level.Entities.First(e => e.GetType().Name == type);
}
