/*
 * Each test places one backdrop in an empty 320-wide room and compares the recorded line draws,
 * before and after stepping frames. The expected strings fix each backdrop's position, spacing,
 * colour and fade.
 */
using Xunit;

namespace Motivation.Tests;

public class BackdropTests
{
    [Fact]
    public void Backdrop1_SweepsVerticalLinesFromRightToLeftAndFadesThem()
    {
        var level = Host.Play("", Host.E("Backdrop1", "lines=\"2\" left=\"0\" right=\"100\" time_per_line=\"1\""));
        Assert.Equal(new[] { "line 0 0 0 320 #00000000", "line 87.5 0 87.5 320 #7F7F7F7F" }, level.Drawn());
        level.Step(15);
        Assert.Equal(new[] { "line 98.73 0 98.73 320 #C3C3C3C3", "line 57.81 0 57.81 320 #3F3F3F3F" }, level.Drawn());
    }

    [Fact]
    public void Backdrop2_DrawsHorizontalLinesBetweenDownAndUp()
    {
        var level = Host.Play("", Host.E("Backdrop2", "lines=\"2\" down=\"10\" up=\"110\" time_per_line=\"1\""));
        Assert.Equal(new[] { "line 0 10 320 10 #00000000", "line 0 39.29 320 39.29 #4A4A4A4A" }, level.Drawn());
    }

    [Fact]
    public void Backdrop3_LaysItsGridLineSpaceApartAndSwaysItBySineSpeeds()
    {
        // Only the horizontal sway range varies, so a range of 0 gives the unmoved grid and 60
        // shows the sway.
        string Grid(string horizontalRange) => Host.E("Backdrop3", $"line_space=\"20\" speed_horizontal_frequency=\"1\" speed_horizontal_range=\"{horizontalRange}\" speed_vertical_frequency=\"1\" speed_vertical_range=\"0\"");
        var still = Host.Play("", Grid("0"));
        still.Step(1);
        var drawn = still.Drawn();
        // Horizontal lines come first, nine at y 0, 20, ..., 160, then sixteen vertical ones at x
        // 0, 20, ..., 300; Take and Skip depend on that order.
        Assert.Equal(Enumerable.Range(0, 9).Select(i => $"line 0 {20 * i} 320 {20 * i} #66666666"), drawn.Take(9));
        Assert.Equal(Enumerable.Range(0, 16).Select(i => $"line {20 * i} 0 {20 * i} 180 #66666666"), drawn.Skip(9));

        var swaying = Host.Play("", Grid("60"));
        swaying.Step(15);
        drawn = swaying.Drawn();
        Assert.Equal("line 0 30.04 320 30.04 #66666666", drawn[1]);
        Assert.Equal("line 20 0 20 180 #66666666", drawn[10]);
    }

    [Fact]
    public void Backdrop4_TurnsItsRaysAroundTheScreenCentreAtSpeed()
    {
        var level = Host.Play("", Host.E("Backdrop4", "lines=\"4\" speed=\"90\" x_offset=\"10\""));
        // All four rays start at 170,90 and point a quarter turn apart.
        Assert.Equal(new[] { "line 170 90 170 1200 #FFFFFFFF", "line 170 90 -940 90 #FFFFFFFF", "line 170 90 170 -1020 #FFFFFFFF", "line 170 90 1280 90 #FFFFFFFF" },
            level.Drawn());
        // At speed 90, sixty frames leave the first ray where the second one began.
        level.Step(60);
        Assert.Equal("line 170 90 -940 90 #FFFFFFFF", level.Drawn()[0]);
    }
}
