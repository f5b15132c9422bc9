/*
 * Plays small rooms of the mod's entities through Host and checks what they draw and the flags,
 * deaths, collision and sounds they cause. Each test builds its own level, sometimes with a
 * prepared Session or extra files. Shared statics, such as Audio.Played and the gear renderer
 * instance, are reset before the tests that read them.
 */
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using static Motivation.Tests.Host;

namespace Motivation.Tests;

public class EntityTests
{
    /// <summary>
    /// Keeps only texture records; the generator tests treat these as tiles, whose fourth
    /// space-separated field is the row's y.
    /// </summary>
    private static List<string> Tiles(Level level) => level.Drawn().Where(d => d.StartsWith("texture")).ToList();

    [Fact]
    public void CenteredRotationalWall_DrawsItsBlockCirclingTheColliderThatStays()
    {
        // The block starts 24 to the right of 120,60, at 144,60; after 60 frames at speed 0.25 it
        // has turned a quarter, to 120,84.
        var level = Play(E("CenteredRotationalWall", "x=\"120\" y=\"60\" width=\"16\" height=\"16\" distance=\"24\" speed=\"0.25\""));
        Assert.Contains("rect 144 60 16 16 #000000FF", level.Drawn());
        level.Step(60);
        Assert.Contains("rect 120 84 16 16 #000000FF", level.Drawn());
        // The collider keeps the placed top-left while only the drawn block circles.
        var wall = level.Find("CenteredRotationWall");
        Assert.Equal(new Vector2(120, 60), wall.TopLeft);
    }

    [Fact]
    public void DreamBlockNoParticles_DrawsBackEdgesAndCornersByTheDreamDash()
    {
        string blocks = E("DreamBlockNoParticles", "x=\"20\" y=\"20\" width=\"32\" height=\"24\"") + E("DreamBlockNoParticles", "x=\"400\" y=\"20\" width=\"32\" height=\"24\"");
        var without = Play(blocks).Drawn();
        Assert.Equal(9, without.Count);
        Assert.DoesNotContain(without, d => d.EndsWith("#FFFFFFFF") || d.EndsWith("#000000FF"));

        var session = new Session();
        session.Inventory.DreamDash = true;
        // With dream dash, only the block at x 20 appears, since the other lies past the 320-wide
        // room: fill, four edges, then four 2 by 2 corners.
        Assert.Equal(new[] {
            "rect 20 20 32 24 #000000FF",
            "line 20 20 52 20 #FFFFFFFF", "line 52 20 52 44 #FFFFFFFF", "line 52 44 20 44 #FFFFFFFF", "line 20 44 20 20 #FFFFFFFF",
            "rect 20 20 2 2 #FFFFFFFF", "rect 50 20 2 2 #FFFFFFFF", "rect 20 42 2 2 #FFFFFFFF", "rect 50 42 2 2 #FFFFFFFF",
        }, Play(blocks, session: session).Drawn());
    }

    [Fact]
    public void FlagFromFile_FollowsItsParameterAndRereadsTheFileWhenEverestReportsIt()
    {
        const string options = "Assets/Ellavio/Motivation/map_options";
        var level = Play(E("FlagFromFile", "flag=\"on\" parameter=\"Mode\" expected_value=\"yes\""));
        level.Step(1);
        Assert.False(level.Session.GetFlag("on"));

        string file = Path.Combine(Everest.Content.RoomFolder, options + ".txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "PatchAnomalies=false\r\nMode=yes\r\n");
        Everest.Content.TryGet(options, out ModAsset asset);
        // Reporting the options asset through Content.Update is what makes the entity read the new
        // file.
        Everest.Content.Update(null, asset);
        level.Step(1);
        Assert.True(level.Session.GetFlag("on"));

        File.WriteAllText(file, "Mode=no\n");
        Everest.Content.TryGet("Graphics/Sprites", out ModAsset other);
        // An update for an unrelated asset leaves the flag on even though the file now says no.
        Everest.Content.Update(other, other);
        level.Step(1);
        Assert.True(level.Session.GetFlag("on"));

        // Only an update naming the options asset triggers the reread that clears the flag.
        Everest.Content.Update(asset, asset);
        level.Step(1);
        Assert.False(level.Session.GetFlag("on"));
    }

    [Fact]
    public void FollowingText_DrawsItsDialogAtItsScreenPlaceAndScale()
    {
        var level = Play(E("FollowingText", "screen_x=\"100\" screen_y=\"50\" scale=\"2\" dialog=\"ellavio_hello\""),
            files: ("Dialog/English.txt", "# test\nELLAVIO_HELLO= Keep going\n"));
        // The lowercase dialog attribute finds the uppercase key, and the text is drawn at screen
        // 100,50 with scale 2 on both axes.
        Assert.Equal(new[] { "text 100 50 2 2 #000000FF Keep going" }, level.Drawn());
    }

    [Fact]
    public void Gear_DrawsItsTurningSpriteThroughOneRenderer()
    {
        // The renderer instance is static and outlives levels; clearing it lets the Single check
        // count a renderer added for this level.
        Module.GetType().Assembly.GetType("Celeste.Mod.Motivation.Entities.GearRenderer").GetProperty("Instance").SetValue(null, null);
        var level = Play(E("Gear", "x=\"40\" y=\"40\" variant=\"0\" scale=\"1\" alpha=\"0.5\" rotation_speed=\"0.25\"")
            + E("Gear", "x=\"80\" y=\"40\" variant=\"1\" scale=\"2\" alpha=\"1\" rotation_speed=\"-0.5\""));
        Assert.Single(level.Entities, e => e.GetType().Name == "GearRenderer");
        level.Step(60);
        // Sixty frames turn each gear by speed times 2π: 0.25 gives 1.57 and -0.5 gives -3.14
        // radians; alpha 0.5 shows as 7F in all four channels.
        Assert.Equal(new[] {
            "sprite Ellavio_Motivation_Gear variant0 objects/Ellavio/Motivation/gear/variant0_00 40 40 1.57 1 1 #7F7F7F7F",
            "sprite Ellavio_Motivation_Gear variant1 objects/Ellavio/Motivation/gear/variant1_00 80 40 -3.14 2 2 #FFFFFFFF",
        }, level.Drawn());
    }

    [Fact]
    public void GenerateRandomRoom_FillsCellsAroundAPathLaidOutByDeathsAndKillsOnTouch()
    {
        string room = E("GenerateRandomRoom", "x=\"0\" y=\"0\"");
        var tiles = Tiles(Play(room, height: 240));
        var rows = tiles.GroupBy(t => t.Split(' ')[3]).ToList();
        Assert.Equal(8, rows.Count);
        Assert.All(rows, row => Assert.InRange(row.Count(), 1, 37));
        // The layout repeats for the same death count and changes when DeathsInCurrentLevel does.
        Assert.Equal(tiles, Tiles(Play(room, height: 240)));
        Assert.NotEqual(tiles, Tiles(Play(room, session: new Session { DeathsInCurrentLevel = 1 }, height: 240)));

        // A player placed at 16,150 touches the generated cells, so one step kills it: deaths
        // reach 1 and the tracker holds no Player.
        var level = Play(room + "<player x=\"16\" y=\"150\" />", height: 240);
        level.Step(1);
        Assert.Equal(1, level.Session.Deaths);
        Assert.Null(level.Tracker.GetEntity<Player>());
    }

    [Fact]
    public void GenerateRandomRoom2_FillsEveryRowButAGapOfTwo()
    {
        var rows = Tiles(Play(E("GenerateRandomRoom2", "x=\"200\" y=\"40\" width=\"64\" height=\"64\"")))
            .GroupBy(t => int.Parse(t.Split(' ')[3])).ToDictionary(g => g.Key, g => g.Count());
        Assert.All(rows.Values, count => Assert.Equal(8, count));
        // The 64-high block spans rows at y 40, 48, ..., 96; every drawn row holds 8 tiles, and
        // exactly two adjacent rows, 8 apart, are missing.
        var gap = Enumerable.Range(0, 8).Select(row => 40 + 8 * row).Except(rows.Keys).ToList();
        Assert.Equal(2, gap.Count);
        Assert.Equal(8, gap[1] - gap[0]);
    }

    [Fact]
    public void PerspectivePlatform_DrawsTheChosenEdgesUnlessItsFlagIsSet()
    {
        string platform = E("PerspectivePlatform", "x=\"40\" y=\"100\" width=\"32\" height=\"16\" render_fronttop=\"true\" render_backleft=\"true\" flag=\"hide\"");
        var level = Play(platform);
        level.Step(1);
        Assert.True(level.Find("PerspectivePlateform").Collidable);
        // Only the two requested edges draw; the second is the top edge from x 40 to 72 at y 100.
        Assert.Equal(new[] { "line 100 103 100 95 #4C4C4C4C", "line 40 100 72 100 #FFFFFFFF" }, level.Drawn());

        // Setting the flag turns collision off and leaves nothing drawn after one step.
        level.Session.SetFlag("hide");
        level.Step(1);
        Assert.False(level.Find("PerspectivePlateform").Collidable);
        Assert.Empty(level.Drawn());
    }

    [Fact]
    public void PlayerStandGate_OpensOnlyWhileThePlayerStandsOnEveryZoneAndKillsWhenClosed()
    {
        var level = Play(E("PlayerStandZone", "x=\"96\" y=\"160\" link_id=\"1\"") + E("PlayerStandZone", "x=\"110\" y=\"160\" link_id=\"1\"")
            + E("PlayerStandGate", "x=\"200\" y=\"100\" width=\"16\" height=\"40\" link_id=\"1\"") + "<player x=\"110\" y=\"160\" />");
        var gate = level.Find("PlayerStandGate");
        var player = level.Tracker.GetEntity<Player>();
        // At x 110 the player is expected to stand on both linked zones, so the gate is open and
        // not collidable.
        level.Step(2);
        Assert.False(gate.Collidable);

        // At x 100 the player is off one zone, so the gate closes.
        player.X = 100;
        level.Step(2);
        Assert.True(gate.Collidable);

        // Moving into the closed gate at 208,130 kills the player on the next step.
        player.Position = new Vector2(208, 130);
        level.Step(1);
        Assert.True(player.Dead);
    }

    [Fact]
    public void RockWithRope_LandsOnSolidsAndKillsThePlayerPastItsRope()
    {
        Audio.Played.Clear();
        var level = Play(E("PerspectivePlatform", "x=\"0\" y=\"160\" width=\"320\" height=\"24\"")
            + E("RockWithRope", "x=\"120\" y=\"100\" rope_length=\"100\" show_rope=\"true\"") + "<player x=\"100\" y=\"160\" />");
        // In 120 frames the rock falls from y 100 onto the platform top at 160, playing the
        // ground-hit sound and emitting particles.
        level.Step(120);
        Assert.Equal(160, level.Find("Rock").Bottom);
        Assert.Contains(Audio.Played, sound => sound.Contains("crystaltheo_hit_ground"));
        Assert.NotEmpty(level.Particles.Emitted);
        Assert.Contains(level.Drawn(), d => d.StartsWith("line 100 154.5 120 152 "));

        // At x 250 the player is about 130 from the rock at x 120, past rope_length 100, so one
        // step kills it.
        level.Tracker.GetEntity<Player>().X = 250;
        level.Step(1);
        Assert.Equal(1, level.Session.Deaths);
    }

    [Fact]
    public void RockWithRope_DiesOutOfTheRoomAndFliesWhenThrown()
    {
        // A rope of 1000 is not exceeded here; with no platform, the rock leaves the room and that
        // death draws a death effect.
        string rock = E("RockWithRope", "x=\"120\" y=\"100\" rope_length=\"1000\"") + "<player x=\"100\" y=\"160\" />";
        var level = Play(rock);
        level.Step(120);
        Assert.Equal(1, level.Session.Deaths);
        Assert.Contains(level.Drawn(), d => d.StartsWith("deatheffect"));

        Audio.Played.Clear();
        level = Play(rock + E("PerspectivePlatform", "x=\"150\" y=\"0\" width=\"16\" height=\"184\""));
        var thrown = level.Find("Rock");
        var hold = thrown.Get<Holdable>();
        hold.Pickup(level.Tracker.GetEntity<Player>());
        // The rock is persistent only while held.
        Assert.True(thrown.TagCheck(Tags.Persistent));
        hold.Release(Vector2.UnitX);
        Assert.False(thrown.TagCheck(Tags.Persistent));
        float farthest = 0;
        for (int i = 0; i < 30; i++)
        {
            level.Step(1);
            farthest = Math.Max(farthest, thrown.X);
        }
        // The wall at x 150 stops the rock at 146 at most; it then bounces back below 140 with the
        // side-hit sound.
        Assert.Equal(146, farthest);
        Assert.True(thrown.X < 140);
        Assert.Contains(Audio.Played, sound => sound.Contains("crystaltheo_hit_side"));
    }

    [Fact]
    public void StyledText_Type1_TypesMotivationAfterItsWaitThenErasesIt()
    {
        var level = Play(E("StyledText", "x=\"10\" y=\"10\" type=\"1\" scale=\"1\""));
        dynamic text = level.Find("StyledText");
        // The text is still blank after 290 frames, reads Motivation. by frame 340 and is drawn at
        // 60,60, then is erased within 360 more frames.
        level.Step(290);
        Assert.Equal("", (string)text.text);
        level.Step(50);
        Assert.Equal("Motivation.", (string)text.text);
        Assert.Contains(level.Drawn(), d => d.StartsWith("text 60 60 1 1 #000000FF Motivation."));
        level.Step(360);
        Assert.Equal("", (string)text.text);
    }

    [Fact]
    public void StyledText_Type5_OpensTheTrueEndingOnlyWithEveryAnomalyFoundAndUnpatched()
    {
        // Run sets the first found of these four anomaly flags, plays 40 seconds, and returns the
        // true-ending flag with the final text.
        string[] anomalies = { "Ch1_Ellavio_Motivation_Flag2Code", "Ch1_Ellavio_Motivation_Flag4Code", "Ch1_Ellavio_Motivation_Flag6Code", "Ch1_Ellavio_Motivation_Flag8Code" };
        (bool trueEnding, string text) Run(int found, params (string, string)[] files)
        {
            var session = new Session();
            foreach (string flag in anomalies.Take(found))
                session.SetFlag(flag);
            var level = Play(E("StyledText", "type=\"5\" scale=\"1\""), session: session, files: files);
            level.Step(40 * 60);
            return (session.GetFlag("Ellavio_Motivation_AccessTrueEnding"), ((dynamic)level.Find("StyledText")).text);
        }
        Assert.True(Run(4).trueEnding);
        Assert.False(Run(3).trueEnding);
        // All four found but PatchAnomalies=true in the options file keeps the ending locked, and
        // the text reports no anomalies.
        var patched = Run(4, ("Assets/Ellavio/Motivation/map_options.txt", "PatchAnomalies=true\r\n"));
        Assert.False(patched.trueEnding);
        Assert.Contains("No anomalies", patched.text);
    }
}
