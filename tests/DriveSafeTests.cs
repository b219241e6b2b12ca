// Tests drive the real DriveSafe as the host program does, in a temporary working folder each, one at
// a time: the stand-in game is static, like the game.
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DriveSafeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own freshly named empty
    /// folder and starts without scripts/DriveSafe.ini.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public DriveSafeTests()
    {
        Directory.CreateDirectory(folder);
        // Host.Start creates ./scripts relative to the working directory, and the test's file
        // checks use relative paths, so everything lands in this test's folder.
        Directory.SetCurrentDirectory(folder);
    }

    public void Dispose()
    {
        // The working directory is moved out first because a folder that is the current directory
        // can't be deleted on Windows.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(folder, true);
    }

    // Starts the host and feeds it the lines; returns what it printed.
    private static string Start(params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Host.Start();
        // The writer is captured before Drive redirects Console to its own writer, so this joins
        // Host.Start's messages, such as the INI notice, with the output of the lines.
        return output + Drive(lines);
    }

    private static string Drive(params string[] lines)
    {
        var output = new StringWriter();
        // Each call gets a fresh writer, so the returned text covers only this batch of lines.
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
        // X shows the menu, Return queues FrontendAccept and the tick activates the selected first
        // item, Toggle DriveSafe. Down then moves the selection to Toggle Safe Speed, and the
        // second Return and tick activate it; Host clears the controls after each tick.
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

        // A folder named DriveSafe.ini sits where the file should be written, and the working
        // directory becomes "unwritable", so writing scripts/DriveSafe.ini fails.
        Directory.SetCurrentDirectory(Directory.CreateDirectory("unwritable/scripts/DriveSafe.ini").Parent.Parent.FullName);
        string output = Start("X", "tick");
        Assert.Contains("Error creating INI file", output);
        Assert.DoesNotContain("Select an option", output);
    }

    [Fact]
    public void TurnSignalGoesOffOnlyOnceTheCarHasTurned()
    {
        StartAllOn("heading 90", "D4");
        // A turn of 25 degrees from the heading of 90 must leave the left signal on; the next
        // step, a turn of 35 degrees, must switch it off.
        Assert.Contains("left indicator on", LastLine(Drive("tick", "heading 115", "tick")));
        Assert.Contains("left indicator off", LastLine(Drive("heading 125", "tick")));
        // After walk the car is gone, and the test passes only if the key and the tick throw no
        // exception.
        Drive("walk", "D4", "tick");  // on foot a signal key throws nothing
    }

    [Fact]
    public void TrafficIsOnlyTheNearestCarInTheLaneAhead()
    {
        // With heading 0 the forward vector is (0, 1, 0), so "car 14 30 3" lands at (3, 14, 0): 3
        // m to the side of a car 2 m wide, and it must not slow the player.
        Assert.StartsWith("Car: 40 km/h", LastLine(StartAllOn("speed 40", "car 14 30 3", "tick")));
        Assert.StartsWith("Car: 30 km/h", LastLine(StartAllOn("speed 40", "car 14 30", "tick")));
        // Of two cars in the lane, the nearer one at 6 m and 25 km/h must set the speed.
        Assert.StartsWith("Car: 25 km/h", LastLine(StartAllOn("speed 40", "car 12 60", "car 6 25", "tick")));
    }

    [Fact]
    public void BindingsComeFromTheIniFileSkippingBadLines()
    {
        Directory.CreateDirectory("scripts");
        // The file has a line with no '=', one with two, and a key name that Keys doesn't have;
        // only ToggleMenuKey=M should bind.
        File.WriteAllLines("scripts/DriveSafe.ini", new[] { "ToggleMenuKey=M", "IncreaseSpeedKey D3", "DecreaseSpeedKey=D1=D2", "LeftSignalKey=Nothing" });
        string output = Start("X", "tick", "D3", "D1", "D2", "D4");
        Assert.Contains("INI file loaded successfully", output);
        Assert.DoesNotContain("Select an option", output);
        Assert.DoesNotContain("Max Speed", output);
        Assert.DoesNotContain("indicator on", output);
        Assert.Contains("Select an option", Drive("M", "tick"));
    }

    [Fact]
    public void MenuShowsHidesAndTogglesBothSettingsWhileDriveSafeIsOff()
    {
        Assert.Contains("DriveSafe / Select an option: [Toggle DriveSafe]  Toggle Safe Speed", Start("X", "tick"));
        Assert.DoesNotContain("Select an option", Drive("X", "tick"));
        Assert.Contains("DriveSafe: Enabled", Drive("X", "Return", "tick"));
        Assert.Contains("DriveSafe: Disabled", Drive("Return", "tick"));
        Assert.Contains("Safe Speed: Enabled", Drive("Down", "Return", "tick"));
        Assert.Contains("Safe Speed: Disabled", Drive("Return", "tick"));
    }

    [Fact]
    public void MaxSpeedKeysStepByFiveWithinTheBounds()
    {
        string output = Start("D3", "D1");
        Assert.Contains("Max Speed Increased: 105 km/h", output);
        Assert.Contains("Max Speed Decreased: 100 km/h", output);
        // Thirty-one steps of 5 from 100 would reach 255, so the last step must stop at 250.
        output = Drive(Enumerable.Repeat("D3", 31).ToArray());
        Assert.Contains("Increased: 250 km/h", output);
        Assert.DoesNotContain("255 km/h", output);
        output = Drive(Enumerable.Repeat("D1", 50).ToArray());
        Assert.Contains("Decreased: 20 km/h", output);
        Assert.DoesNotContain("Decreased: 15 km/h", output);
        // With Safe Speed on, the test expects the raised limit to stop at 100.
        output = Drive(new[] { "X", "Down", "Return", "tick" }.Concat(Enumerable.Repeat("D3", 20)).ToArray());
        Assert.Contains("Increased: 100 km/h", output);
        Assert.DoesNotContain("105 km/h", output);
    }

    [Fact]
    public void SignalKeysLightOneSideAndHazardsBoth()
    {
        Assert.EndsWith("left indicator on, right indicator off", LastLine(Start("D4")));
        Assert.EndsWith("left indicator off, right indicator on", LastLine(Drive("D5")));
        Assert.EndsWith("left indicator off, right indicator off", LastLine(Drive("D5")));
        Assert.EndsWith("left indicator off, right indicator off", LastLine(Drive("D4", "D4")));
        Assert.EndsWith("left indicator on, right indicator on", LastLine(Drive("D2")));
        Assert.EndsWith("left indicator off, right indicator off", LastLine(Drive("D2")));
    }

    [Fact]
    public void LimiterBringsTheCarDownToTheMaxSpeedOnlyWhileDriveSafeIsOnAndTheCarDriven()
    {
        Assert.StartsWith("Car: 120 km/h", LastLine(Start("speed 120", "tick")));
        // D1 lowers the default limit of 100 to 95, and the tick must pull the car from 120 down
        // to it.
        Assert.StartsWith("Car: 95 km/h", LastLine(Start("X", "Return", "tick", "D1", "speed 120", "tick")));
        Assert.StartsWith("Car: 120 km/h", LastLine(Start("X", "Return", "tick", "walk", "speed 120", "tick")));
    }

    [Fact]
    public void SafeSpeedMatchesAFastLeadCarAndElseHoldsHalfTheMaxSpeedButNeverSpeedsUp()
    {
        Assert.StartsWith("Car: 70 km/h", LastLine(StartAllOn("speed 90", "car 10 70", "tick")));
        Assert.StartsWith("Car: 60 km/h", LastLine(StartAllOn("speed 60", "car 10 70", "tick")));
        Assert.StartsWith("Car: 25 km/h", LastLine(StartAllOn("speed 25", "car 10 40", "tick")));
        // The lead car's 30 km/h is below half the 100 km/h limit, so the car must hold 50. In the
        // next case the lead car is 16 m ahead, and the test expects it to be ignored.
        Assert.StartsWith("Car: 50 km/h", LastLine(StartAllOn("speed 80", "car 10 30", "tick")));
        Assert.StartsWith("Car: 80 km/h", LastLine(StartAllOn("speed 80", "car 16 30", "tick")));
    }

    [Fact]
    public void DebugLogRecordsKeyPressesAndToggles()
    {
        StartAllOn("D3");
        // DriveSafe writes this log next to its INI file in the scripts folder.
        string log = File.ReadAllText("scripts/DriveSafe_Debug.log");
        Assert.Contains("Key Pressed: D3", log);
        Assert.Contains("Menu Toggled: True", log);
        Assert.Contains("DriveSafe: Enabled", log);
        Assert.Contains("Safe Speed: Enabled", log);
    }
}
