// Plays the host's part, as Everest and Celeste would: loads the mod from the folder of its everest.yaml,
// plays a room file for some frames, reloading the room whenever the player has died, and prints what the
// last frame drew.
using Celeste;
using Celeste.Mod;
using Monocle;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <room.xml> [frames]");
    return 2;
}
string room = args[0];
int frames = args.Length > 1 ? int.Parse(args[1]) : 60;

string modFolder = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(modFolder, "everest.yaml")))
    modFolder = Path.GetDirectoryName(modFolder.TrimEnd('/')) ?? throw new FileNotFoundException("no everest.yaml above " + AppContext.BaseDirectory);
EverestModule module = Everest.Loader.LoadMod(modFolder);
Console.WriteLine($"loaded {module.GetType().FullName} with {module._Settings.GetType().Name}, {module._Session.GetType().Name}, {module._SaveData.GetType().Name}");

var session = new Session();
Level level = Level.Load(room, session);
Player player = level.Tracker.GetEntity<Player>();
for (int frame = 0; frame < frames; frame++)
{
    if (player != null && player.Dead)
    {
        level.End();
        level = Level.Load(room, session);
        player = level.Tracker.GetEntity<Player>();
    }
    level.Update();
}

Draw.Recorded.Clear();
level.Render();
Console.WriteLine($"last frame ({frames}) drew:");
Draw.Recorded.ForEach(line => Console.WriteLine("  " + line));
Console.WriteLine("flags: " + string.Join(", ", session.Flags.Order()));
Console.WriteLine($"deaths: {session.Deaths}");
Console.WriteLine("player: " + (player == null ? "none" : player.Dead ? "dead" : "alive"));
module.Unload();
return 0;
