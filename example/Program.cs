using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as a phone would: the game's data under src/ (Unity's Assets folder), the save under
/// SAVE_DIR (default ./save), the "loading" scene first; then reads commands, one a line, from the file
/// given as the first argument or from standard input, until the end, `quit`, or the game quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string src = FindSrc();
        if (src == null)
        {
            Console.Error.WriteLine("src/Game.csproj not found: run from the repository, e.g. dotnet run --project example");
            return 1;
        }
        string save = Environment.GetEnvironmentVariable("SAVE_DIR");
        Commands commands = Start(src, string.IsNullOrEmpty(save) ? "save" : save, Console.Out);
        using (TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
        {
            for (string line = input.ReadLine(); line != null && commands.Run(line); line = input.ReadLine())
            {
            }
        }
        return 0;
    }

    /// <summary>
    /// Sets the data and save folders, registers the scenes and loads "loading"; runs no frames (the
    /// player's `wait` does); returns the command interpreter writing to output.
    /// Tests call Engine.Reset() first.
    /// </summary>
    public static Commands Start(string dataPath, string saveDir, TextWriter output)
    {
        Application.dataPath = dataPath;
        Application.persistentDataPath = Path.GetFullPath(saveDir);
        Directory.CreateDirectory(Application.persistentDataPath);
        Engine.Echo = false;
        Scenes.Register();
        Engine.LoadScene("loading");
        return new Commands(output);
    }

    /// <summary>The src folder, looked for from the current directory up, then from the program's own.</summary>
    public static string FindSrc()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj"))) return Path.Combine(dir.FullName, "src");
            }
        }
        return null;
    }
}
