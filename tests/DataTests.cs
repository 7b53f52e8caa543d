/*
 * Tests the data layer in two ways. A sample Root is written with DataBuilder, read back and
 * compared through a JSON dump of all fields. Per-key records are saved through PlayerPrefs and
 * loaded back. Parallel test runs are turned off, so tests that set the static PlayerPrefs.path,
 * or boot Start and Scene, run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataTests
{
    /// <summary>
    /// Each call builds a new Root, so tests can change one copy without touching another. Level
    /// keys are prefixed with the package key, for example "packageTables.A.levels.1", and the
    /// second level of each package has one special block.
    /// </summary>
    static Data.Root Sample()
    {
        Func<string, Data.Level[]> levels = pack => new[]
        {
            new Data.Level { key = pack + ".levels.0", solution = new[] { new byte[] { 0, 1, 2 }, new byte[] { 10, 9 } }, colorsetIdx = 2 },
            new Data.Level { key = pack + ".levels.1", solution = new[] { new byte[] { 5, 6 } }, special = new[] { new Data.Level.SpecialBlock { colorIdx = 0, blockIdx = 6, type = "star" } } },
        };
        return new Data.Root
        {
            savedata = new Data.GameData { key = "savedata" },
            packageTables = new[]
            {
                new Data.Package { key = "packageTables.A", name = "A", releaseVersion = "1.0", onLive = true, nextPackageName = "B", levels = levels("packageTables.A") },
                new Data.Package { key = "packageTables.B", name = "B", onSale = true, prevPackageName = "A", levels = levels("packageTables.B") },
            },
            colorset = new[] { "1.2.3/4.5.6", "7.8.9" },
            quests = new[] { new Data.Quest { key = "quests.0", index = 0, brief = "TapQuest", name = "Tap", content = "Tap it", isHidden = true } },
        };
    }

    static string Dump(Data.Root root)
    {
        // IncludeFields makes public fields part of the JSON, so two dumps match only when every
        // field value matches.
        return System.Text.Json.JsonSerializer.Serialize(root, new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
    }

    [Fact]
    public void DataBuilderWritesAndReadsBackEveryFieldAndSkipsUnknownOnes()
    {
        var stream = new MemoryStream();
        new DataBuilder().Serialize(stream, Sample());
        stream.Write(new byte[] { 0x90, 0x03, 0x01 });  // field 50, varint 1: not in the schema
        // Rewinds so the reader starts at the first serialized byte; the unknown field is then the
        // last thing it meets.
        stream.Position = 0;
        var read = (Data.Root)new DataBuilder().Deserialize(stream, null, typeof(Data.Root));
        // Equal dumps show every field came back and the unknown trailing field added nothing.
        Assert.Equal(Dump(Sample()), Dump(read));
        Assert.Equal(6, read.packageTables[1].levels[1].special[0].blockIdx);
        // IsSpecialLevel is true for the sample level built with a special block.
        Assert.True(read.packageTables[0].levels[1].IsSpecialLevel);
    }

    [Fact]
    public void RecordsAreKeptUnderTheirKeys()
    {
        // Points PlayerPrefs at a new temporary file and clears it, so no record from an earlier
        // run is found.
        PlayerPrefs.path = Path.GetTempFileName();
        PlayerPrefs.DeleteAll();
        var gameData = new Data.GameData { key = "savedata" };
        // Nothing is stored under "savedata" yet, so LoadContext returns false.
        Assert.False(gameData.LoadContext());
        gameData.record.lastPlayedLevelIdx = 7;
        gameData.SaveContext();
        Assert.True(new Data.GameData { key = "savedata" }.LoadContext());

        var level = Sample().packageTables[0].levels[0];
        level.record.isClear = true;
        level.SaveContext();
        // Records are looked up by key, so a freshly built level with the same key sees isClear.
        // Its sibling, which has a different key, does not.
        Assert.True(Sample().packageTables[0].levels[0].record.isClear);
        Assert.False(Sample().packageTables[0].levels[1].record.isClear);
        // With only one of its two levels cleared, package A does not report IsClear.
        Assert.False(Sample().packageTables[0].IsClear);
    }
}
