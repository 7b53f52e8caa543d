using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Data
{
    // A record of play kept in PlayerPrefs under its owner's key: read the first time it is used.
    public static class Record
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T Load<T>(string key) where T : new()
        {
            string json = PlayerPrefs.GetString(key, null);
            return json == null ? new T() : JsonSerializer.Deserialize<T>(json, options);
        }

        public static void Save<T>(string key, T record)
        {
            PlayerPrefs.SetString(key, JsonSerializer.Serialize(record, options));
        }
    }

    public class GameDataRecord
    {
        public int lastPlayedPackIdx;
        public int lastPlayedLevelIdx;
        public bool rated;
    }

    public class LevelRecord
    {
        public bool isClear;
    }

    public class QuestRecord
    {
        public bool isClear;
    }

    public class Root
    {
        public GameData savedata;
        public Package[] packageTables;
        public string[] colorset;
        public Quest[] quests;
    }

    public class GameData
    {
        public string key;
        GameDataRecord loaded;

        public GameDataRecord record { get { return loaded ?? (loaded = Record.Load<GameDataRecord>(key)); } }

        public bool LoadContext()
        {
            loaded = Record.Load<GameDataRecord>(key);
            return PlayerPrefs.HasKey(key);
        }

        public void SaveContext()
        {
            Record.Save(key, record);
        }
    }

    public class Package
    {
        public string name;
        public string releaseVersion;
        public bool onSale;
        public bool onLive;
        public string prevPackageName;
        public string nextPackageName;
        public Level[] levels;
        public string key;

        public bool IsClear { get { return levels.All(x => x.record.isClear); } }
    }

    public class Level
    {
        public class SpecialBlock
        {
            public int colorIdx;
            public int blockIdx;
            public string type;
        }

        public byte[][] solution;
        public byte colorsetIdx;
        public SpecialBlock[] special;
        public string key;
        LevelRecord loaded;

        public LevelRecord record { get { return loaded ?? (loaded = Record.Load<LevelRecord>(key)); } }
        public bool IsSpecialLevel { get { return special != null && special.Length > 0; } }

        public void SaveContext()
        {
            Record.Save(key, record);
        }
    }

    public class Quest
    {
        public int index;
        public string brief;
        public string name;
        public string content;
        public bool isHidden;
        public string key;
        QuestRecord loaded;

        public QuestRecord record { get { return loaded ?? (loaded = Record.Load<QuestRecord>(key)); } }

        public void SaveContext()
        {
            Record.Save(key, record);
        }
    }
}
