using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;

// Builds Data.Root for each data set from the text in Assets/Data/text and writes Assets/Resources/Root<set>.bytes.
public static class DataBuild
{
    const string textDir = "Assets/Data/text/";

    public static void Build()
    {
        // Each data set has its own pack tables; colorset.txt and quests.txt are shared by both.
        Build("A", "packageTables.txt");
        Build("B", "packageTables_B.txt");
    }

    static Dictionary<string, object>[] ReadTable(string file)
    {
        // The file must hold a JSON array of objects.
        return ((object[])JsonReader.Deserialize(File.ReadAllText(textDir + file))).Cast<Dictionary<string, object>>().ToArray();
    }

    static void Build(string dataSet, string packageTablesFile)
    {
        var root = new Data.Root
        {
            savedata = new Data.GameData { key = "savedata" },
            packageTables = ReadTable(packageTablesFile).Select(ReadPackage).ToArray(),
            colorset = ((object[])JsonReader.Deserialize(File.ReadAllText(textDir + "colorset.txt"))).Cast<string>().ToArray(),
            quests = ReadTable("quests.txt").Select(q => new Data.Quest
            {
                key = (string)q["key"],
                index = (int)q["index"],
                brief = (string)q["brief"],
                name = (string)q["name"],
                content = (string)q["content"],
                isHidden = (bool)q["isHidden"],
            }).ToArray(),
        };
        Directory.CreateDirectory("Assets/Resources");
        // Game.Boot picks between RootA and RootB with DataContainer.SetPostfix.
        using (FileStream stream = File.Create("Assets/Resources/Root" + dataSet + ".bytes"))
        {
            new DataBuilder().Serialize(stream, root);
        }
    }

    static Data.Package ReadPackage(Dictionary<string, object> table)
    {
        return new Data.Package
        {
            key = (string)table["key"],
            name = (string)table["name"],
            releaseVersion = (string)table["releaseVersion"],
            onSale = (bool)table["onSale"],
            onLive = (bool)table["onLive"],
            levels = ReadTable(table["levels"] + ".txt").Select(ReadLevel).ToArray(),
        };
    }

    static Data.Level ReadLevel(Dictionary<string, object> level)
    {
        object special;
        // "special" is optional; a missing key leaves special null.
        level.TryGetValue("special", out special);
        return new Data.Level
        {
            key = (string)level["key"],
            solution = ((object[])level["solution"]).Select(row => ((object[])row).Select(Convert.ToByte).ToArray()).ToArray(),
            colorsetIdx = Convert.ToByte(level["colorSetIdx"]),
            special = special == null ? null : ((object[])special).Cast<Dictionary<string, object>>().Select(s => new Data.Level.SpecialBlock
            {
                blockIdx = (int)s["blockIdx"],
                colorIdx = (int)s["colorIdx"],
                type = (string)s["type"],
            }).ToArray(),
        };
    }
}
