using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alpha;
using Data;
using Data.SaveData;
using UnityEngine;
using Xunit;
using Record = Data.SaveData.Record;

// The engine stand-in is static: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the example starts it, on a copy of src/Data/text (EditPage writes there) and a fresh save
/// folder, a second of frames in (the loading), driven by the example's typed commands. Level 1's tutorial is
/// marked as seen unless asked for.
/// </summary>
public sealed class TestGame : IDisposable
{
    static readonly string Src = Program.FindSrc();

    public string DataPath { get; }
    public string SaveDir { get; }
    public Commands Commands { get; }
    readonly StringWriter output = new StringWriter();
    readonly List<string> temps = new List<string>();

    /// <param name="record">written as record.json first: the level and board to start from.</param>
    /// <param name="saveDir">an existing save folder (copied, so the game loads it from disk).</param>
    public TestGame(Record record = null, string saveDir = null, bool tutorial = false)
    {
        DataPath = Temp();
        CopyDir(Path.Combine(Src, "Data", "text"), Path.Combine(DataPath, "Data", "text"));
        SaveDir = Temp();
        if (saveDir != null) CopyDir(saveDir, SaveDir);
        if (record != null) File.WriteAllText(Path.Combine(SaveDir, "record.json"), JsonUtility.ToJson(record));
        Engine.Reset();
        Application.persistentDataPath = SaveDir;
        if (!tutorial && !PlayerPrefs.HasKey("TUTORIAL_1_COUNT"))
        {
            PlayerPrefs.SetInt("TUTORIAL_1_COUNT", 1);
            PlayerPrefs.Save();
        }
        Commands = Program.Start(DataPath, SaveDir, output);
        Engine.Advance(1f);
    }

    /// <summary>The launch point's height: where the balls rest on the floor.</summary>
    public const float FloorY = -3.115f;

    /// <summary>A record at this level with these blocks (x column, y row; row 0 is the bottom) as the
    /// saved board and the balls at the floor's middle.</summary>
    public static Record NewRecord(int level = 1, int balls = 5, params TileData[] blocks)
    {
        return new Record { currentLevel = level, startBallCount = balls, ballCount = balls, ballPosY = FloorY, savedBlocks = blocks.ToList() };
    }

    public static TileData Block(TileType type, int life, int x, int y) => new TileData((int)type, life, x, y);

    /// <summary>Runs typed commands, as a user would type them; returns what they printed.</summary>
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string c in commands) Commands.Run(c);
        return output.ToString().Substring(start);
    }

    public string Screen() => Commands.Screen();

    public static List<string> Log => Engine.Log;

    public static GameManager Game => Commands.Shown<GameManager>().FirstOrDefault();

    public static Record Saved => DataContainer<Root>.Data.gameData.record;

    /// <summary>Fails when the engine logged an exception (messages and coroutines log them instead of throwing).</summary>
    public static void CheckNoExceptions()
    {
        string line = Engine.Log.FirstOrDefault(l => l.Contains("Exception: "));
        Assert.True(line == null, line);
    }

    /// <summary>Starts again on a copy of this save (its PlayerPrefs decide the tutorial), as a new run of the app.</summary>
    public TestGame Restart() => new TestGame(saveDir: SaveDir, tutorial: true);

    string Temp()
    {
        string dir = Path.Combine(Path.GetTempPath(), "bnb-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        temps.Add(dir);
        return dir;
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }

    public void Dispose()
    {
        foreach (string dir in temps)
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
