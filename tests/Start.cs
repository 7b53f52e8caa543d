/*
 * Repo climbs from the test binary folder to the folder holding Game.slnx. Boot makes a new
 * temporary working directory with the game's text data and then boots the game, and a fresh
 * directory means no saved prefs. Run feeds command lines to the game and joins their output, and
 * Clear marks and saves one level record.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

// Starts the game as the README's start does, on a temporary working directory with the shipped data.
public static class Start
{
    public static string Repo()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.slnx")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }

    public static void Boot(bool keepPrefs = false)
    {
        // With keepPrefs the current directory is reused, so the PlayerPrefs.json written there
        // before is read again, as in a restart.
        if (!keepPrefs)
        {
            var dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
            var text = Path.Combine(dir, "Assets/Data/text");
            Directory.CreateDirectory(text);
            foreach (var file in Directory.GetFiles(Path.Combine(Repo(), "Assets/src/Assets/Data/text")))
            {
                File.Copy(file, Path.Combine(text, Path.GetFileName(file)));
            }
            Directory.SetCurrentDirectory(dir);
        }
        // This relative path resolves in the current directory, so each fresh Boot gets its own
        // prefs file.
        PlayerPrefs.path = "PlayerPrefs.json";
        Game.Boot();
    }

    public static string Run(params string[] lines)
    {
        // Outputs are joined in command order, so a "show" dump appears after the output of
        // earlier commands.
        return string.Concat(lines.Select(Game.Run));
    }

    public static Data.Root Data { get { return DataContainer<Data.Root>.Data; } }

    public static void Clear(int pack, int level)
    {
        // Sets the flag and persists it by key. A scene already open keeps what it showed until it
        // is rebuilt.
        Data.packageTables[pack].levels[level].record.isClear = true;
        Data.packageTables[pack].levels[level].SaveContext();
    }
}
