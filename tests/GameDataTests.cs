/*
 * These tests check the shipped level data after booting through Start: the package count and
 * size, that every quest brief the game code checks by name exists, and that every level's stored
 * solution can be drawn. They also check that switching the data set suffix changes which level
 * data is read. Each test first calls Start.Boot, which gives it a new working directory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Xunit;

public class GameDataTests
{
    [Fact]
    public void ShippedTextBuildsSixPackagesAndEveryQuestTheCodeNames()
    {
        Start.Boot();
        // Boot copies only the text folder into the new working directory, so this file must exist
        // there once the game has booted.
        Assert.True(File.Exists("Assets/Resources/RootB.bytes"));
        Assert.Equal(6, Start.Data.packageTables.Length);
        Assert.All(Start.Data.packageTables, p => Assert.Equal(45, p.levels.Length));
        // Joins the source of every .cs file under the game's asset folder, so quest names can be
        // found in calls written in the code.
        var code = string.Concat(Directory.GetFiles(Path.Combine(Start.Repo(), "Assets/src/Assets"), "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
        // Takes each literal name passed to IsClear, and adds "Clear" plus each package name; for
        // example, a package named Ocean adds ClearOcean. Distinct keeps the count below a count
        // of names rather than of calls.
        var briefs = Regex.Matches(code, "IsClear\\(\"(\\w+)\"\\)").Select(m => m.Groups[1].Value)
            .Concat(Start.Data.packageTables.Select(p => "Clear" + p.name)).Distinct().ToList();
        Assert.True(briefs.Count >= 29);
        // Every collected name must be the brief of some quest.
        Assert.Empty(briefs.Except(Start.Data.quests.Select(q => q.brief)));
    }

    /// <summary>
    /// Cells are numbered in rows of 8. A step is legal when the index changes by 8 (one row up or
    /// down) or by 1 within the same row. For example, 7 to 8 differs by 1, but 7/8 is 0 and 8/8 is
    /// 1, so that step fails.
    /// </summary>
    static void AssertSolvable(Data.Level level)
    {
        var cells = level.solution.SelectMany(x => x).ToList();
        Assert.Equal(cells.Count, cells.Distinct().Count());
        for (int c = 0; c < level.solution.Length; c++)
        {
            var path = level.solution[c];
            Assert.True(path.Length >= 2, level.key);
            // The first path has no predecessor, so its first cell is unchecked. Each later path
            // must start beside the previous path's last cell, which makes the whole solution a
            // single continuous drag.
            int prevEnd = c == 0 ? -1 : level.solution[c - 1].Last();
            for (int i = c == 0 ? 1 : 0; i < path.Length; i++)
            {
                int prev = i == 0 ? prevEnd : path[i - 1];
                int d = System.Math.Abs(path[i] - prev);
                Assert.True(d == 8 || d == 1 && path[i] / 8 == prev / 8, level.key);
            }
        }
        foreach (var star in level.special ?? new Data.Level.SpecialBlock[0])
        {
            // Skip(1) means a star may not sit on the first cell of its colour's path.
            Assert.Contains((byte)star.blockIdx, level.solution[star.colorIdx].Skip(1));
        }
    }

    [Fact]
    public void EveryShippedLevelIsSolvableAndPackZeroFitsTheTutorials()
    {
        Start.Boot();
        // Both data sets are checked, and set A is left active at the end.
        foreach (var set in new[] { "B", "A" })
        {
            DataContainer<Data.Root>.SetPostfix(set);
            foreach (var level in Start.Data.packageTables.SelectMany(p => p.levels))
            {
                AssertSolvable(level);
            }
            var pack0 = Start.Data.packageTables[0].levels;
            // Pack zero's first level has one colour and its next eight have two. Levels from
            // index 40 on are special in every package.
            Assert.Single(pack0[0].solution);
            Assert.All(pack0.Skip(1).Take(8), l => Assert.Equal(2, l.solution.Length));
            Assert.All(Start.Data.packageTables.SelectMany(p => p.levels.Skip(40)), l => Assert.True(l.IsSpecialLevel));
        }
    }

    [Fact]
    public void SetPostfixSwitchesToDataSetB()
    {
        Start.Boot();
        var a = Start.Data.packageTables[0].levels[1].solution;
        DataContainer<Data.Root>.SetPostfix("B");
        Assert.NotEqual(a, Start.Data.packageTables[0].levels[1].solution);
        // Keys have the form packageTables.<package name>.levels.<index>.
        Assert.Equal("packageTables.Ocean.levels.1", Start.Data.packageTables[1].levels[1].key);
    }
}
