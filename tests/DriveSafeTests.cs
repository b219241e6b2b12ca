// Tests drive the real DriveSafe as the host program does, in a temporary working folder each, one at
// a time: the stand-in game is static, like the game.
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DriveSafeTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public DriveSafeTests()
    {
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(folder, true);
    }

    // Starts the host and feeds it the lines; returns what it printed.
    private static string Start(params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Host.Start();
        return output + Drive(lines);
    }

    private static string Drive(params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (string line in lines)
        {
            Host.Run(line);
        }
        return output.ToString();
    }

    // Starts the host and switches DriveSafe and Safe Speed on through the menu, then feeds it the lines.
    private static string StartAllOn(params string[] lines)
    {
        Start("X", "Return", "tick", "Down", "Return", "tick");
        return Drive(lines);
    }

    // The host prints the player's car last.
    private static string LastLine(string output) => output.TrimEnd().Split('\n').Last();

    [Fact]
    public void FirstStartWritesTheDefaultIniFile()
    {
        Assert.Contains("Default INI file created.", Start());
        Assert.Equal(new[] { "IncreaseSpeedKey=D3", "DecreaseSpeedKey=D1", "LeftSignalKey=D4", "RightSignalKey=D5", "HazardLightsKey=D2", "ToggleMenuKey=X" },
            File.ReadAllLines("scripts/DriveSafe.ini"));
    }

    [Fact]
    public void DefaultBindingsApplyOnFirstStartUnlessTheIniFileCantBeWritten()
    {
        Assert.Contains("DriveSafe / Select an option", Start("X", "tick"));

        Directory.SetCurrentDirectory(Directory.CreateDirectory("unwritable/scripts/DriveSafe.ini").Parent.Parent.FullName);
        string output = Start("X", "tick");
        Assert.Contains("Error creating INI file", output);
        Assert.DoesNotContain("Select an option", output);
    }

    [Fact]
    public void TurnSignalGoesOffOnlyOnceTheCarHasTurned()
    {
        StartAllOn("heading 90", "D4");
        Assert.Contains("left indicator on", LastLine(Drive("tick", "heading 115", "tick")));
        Assert.Contains("left indicator off", LastLine(Drive("heading 125", "tick")));
        Drive("walk", "D4", "tick");
    }

    [Fact]
    public void TrafficIsOnlyTheNearestCarInTheLaneAhead()
    {
        Assert.StartsWith("Car: 40 km/h", LastLine(StartAllOn("speed 40", "car 14 30 3", "tick")));
        Assert.StartsWith("Car: 30 km/h", LastLine(StartAllOn("speed 40", "car 14 30", "tick")));
        Assert.StartsWith("Car: 25 km/h", LastLine(StartAllOn("speed 40", "car 12 60", "car 6 25", "tick")));
    }
}
