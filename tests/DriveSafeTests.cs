// Tests drive the real DriveSafe as the host program does, in a temporary working folder each, one at
// a time: the stand-in game is static, like the game.
using System;
using System.IO;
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

    [Fact]
    public void FirstStartWritesTheDefaultIniFile()
    {
        Assert.Contains("Default INI file created.", Start());
        Assert.Equal(new[] { "IncreaseSpeedKey=D3", "DecreaseSpeedKey=D1", "LeftSignalKey=D4", "RightSignalKey=D5", "HazardLightsKey=D2", "ToggleMenuKey=X" },
            File.ReadAllLines("scripts/DriveSafe.ini"));
    }
}
