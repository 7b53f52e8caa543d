using System.IO;

// The game's data tables, read from Assets/Resources/<T's name><postfix>.bytes with DataBuilder.
public static class DataContainer<T> where T : class
{
    static string postfix = "A";
    static T data;

    public static T Data
    {
        get
        {
            // Read once per T and cached; a throw while reading leaves data null, so the next read
            // retries.
            if (data == null)
            {
                using (FileStream stream = File.OpenRead("Assets/Resources/" + typeof(T).Name + postfix + ".bytes"))
                {
                    data = (T)new DataBuilder().Deserialize(stream, null, typeof(T));
                }
            }
            return data;
        }
    }

    public static void SetPostfix(string newPostfix)
    {
        postfix = newPostfix;
        // Drops the cached table so the next Data read loads the file with the new postfix.
        data = null;
    }
}
