using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using BackgroundBaking;
using UnityEngine;
using Xunit;

// The plug-in reads its setup once per process and the stand-ins keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BakeTests
{
    /// <summary>A game folder in a temporary directory; each room belongs to the region its name starts with.</summary>
    static string MakeGame(string setup, params (string room, int generation)[] rooms)
    {
        var game = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(game, "BackgroundBakingSetup.txt"), setup);
        foreach (var (room, generation) in rooms)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RoomPath(game, room)));
            File.WriteAllLines(RoomPath(game, room), RoomLines(room, generation));
        }
        return game;
    }

    static string RoomPath(string game, string room) => Path.Combine(game, "World", room.Split('_')[0], room + ".txt");

    static string[] RoomLines(string room, int generation) => [room, "48|35", "", "", "", "", "", "", "", generation + "|old", "old ai", "last"];

    /// <summary>Line 10 now holds the world's generation and line 11 new data; every other line is as it was.</summary>
    static void AssertRewritten(string game, string room, int generation)
    {
        var lines = File.ReadAllLines(RoomPath(game, room));
        var expected = RoomLines(room, generation);
        Assert.StartsWith("5|", lines[9]);
        Assert.NotEqual(expected[10], lines[10]);
        (expected[9], expected[10]) = (lines[9], lines[10]);
        Assert.Equal(expected, lines);
    }

    static void AssertUntouched(string game, string room, int generation) =>
        Assert.Equal(RoomLines(room, generation), File.ReadAllLines(RoomPath(game, room)));

    /// <summary>Runs the example host on the game folder and presses Space; sends key (a tab holds Tab)
    /// once a line shows keyAfter, and ends its input after that.</summary>
    static string RunHost(string game, string keyAfter = null, char key = '\t')
    {
        var host = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "example.dll"), game])
        { RedirectStandardInput = true, RedirectStandardOutput = true });
        host.StandardInput.Write(' ');
        if (keyAfter == null)
            host.StandardInput.Close();
        else
            host.StandardInput.Flush();
        var output = new StringBuilder();
        for (string line; (line = host.StandardOutput.ReadLine()) != null;)
        {
            output.AppendLine(line);
            if (keyAfter != null && line.Contains(keyAfter))
            {
                host.StandardInput.Write(key);
                host.StandardInput.Close();
                keyAfter = null;
            }
        }
        host.WaitForExit();
        return output.ToString();
    }

    /// <summary>Bakes one region in this process, as the plug-in starts it, and returns the label's
    /// text after each frame.</summary>
    static List<string> Bake(string game, string region, bool forceBakeAll)
    {
        Directory.SetCurrentDirectory(game);
        new RainWorld();
        new Plugin().OnEnable();
        new BakeCoroutine(SlugcatStats.Name.White, region, forceBakeAll);
        var texts = new List<string>();
        while (BakeCoroutine.Singleton != null)
        {
            MonoBehaviour.Step();
            texts.Add(BakeCoroutine.label.text);
        }
        return texts;
    }

    [Fact]
    public void SetupAndSpaceBakeTheListedRegionsInOrder()
    {
        var game = MakeGame("SU\n\nXX_Artificer\nHI_Red_true\n", ("SU_A01", 1), ("SU_B2", 5), ("HI_A", 5), ("HI_B12", 7));
        // Space again in the pause after the first region starts no second bake loop.
        var output = RunHost(game, "baking finished", ' ');

        Assert.Single(Regex.Matches(output, "setup bake for SU"));
        Assert.Contains("new bake setting: SU,White,False", output);
        Assert.Contains("new bake setting: XX,Artificer,False", output);
        Assert.Contains("new bake setting: HI,Red,True", output);
        AssertRewritten(game, "SU_A01", 1);
        AssertUntouched(game, "SU_B2", 5);
        AssertRewritten(game, "HI_A", 5);
        AssertRewritten(game, "HI_B12", 7);
        var missing = output.IndexOf("Cant find region of name XX");
        Assert.InRange(missing, output.IndexOf("Room SU_A01 bake finished") + 1, output.IndexOf("Room HI_A bake finished") - 1);
    }

    [Fact]
    public void ProgressLabelNeverPassesHundredPercentAndShowsTheRoom()
    {
        // Rooms of two nodes a creature, where scaling by the creature index instead of the node overshoots.
        var texts = Bake(MakeGame("", ("SU_B1", 1), ("SU_C2", 1)), "SU", false);

        var percents = texts.Select(t => Regex.Match(t, @"([\d.,]+)% finish")).Where(m => m.Success).Select(m => float.Parse(m.Groups[1].Value)).ToList();
        Assert.NotEmpty(percents);
        Assert.All(percents, p => Assert.InRange(p, 0, 100));
        Assert.Equal(percents.Order(), percents);
        Assert.Contains(texts, t => Regex.IsMatch(t, @"current baking: SU_C2 node\d+  creature\d+"));
    }

    [Fact]
    public void TabQuitsOnceTheFirstRoomIsWritten()
    {
        var game = MakeGame("TA", ("TA_A", 1), ("TA_B", 1), ("TA_C", 1));
        RunHost(game, "bake finished");

        AssertRewritten(game, "TA_A", 1);
        AssertUntouched(game, "TA_B", 1);
        AssertUntouched(game, "TA_C", 1);
    }

    [Fact]
    public void SecondBakeWithoutForceRewritesNothing()
    {
        var game = MakeGame("", ("SU_A01", 1));
        Bake(game, "SU", false);
        var room = RoomPath(game, "SU_A01");
        var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(room, old);

        Bake(game, "SU", false);
        Assert.Equal(old, File.GetLastWriteTimeUtc(room));
    }

    [Fact]
    public void BadBooleanDropsItsLineAndTheLinesAfter()
    {
        var game = MakeGame("SU\nHI_Red_maybe\nHI_White_true\n", ("SU_A01", 1), ("HI_A", 1));
        var output = RunHost(game);

        Assert.Contains("FormatException", output);
        Assert.DoesNotContain("ArgumentOutOfRangeException", output);
        AssertRewritten(game, "SU_A01", 1);
        AssertUntouched(game, "HI_A", 1);
    }
}
