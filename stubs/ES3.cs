// Stand-in for the Easy Save 3 asset (ES3): keys with JSON values, kept in a real file per save
// name in the "saves" folder beside the running program.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ES3Internal;

public static class ES3
{
    public static void Save<T>(string key, T value, string filePath)
    {
        var keys = ES3File.Read(filePath);
        keys[key] = JsonSerializer.SerializeToElement(value);
        ES3File.Write(filePath, keys);
    }

    public static T Load<T>(string key, string filePath)
    {
        // A missing file gives KeyNotFoundException here, as an empty key set, while Easy Save 3
        // throws FileNotFoundException when the file does not exist.
        if (!ES3File.Read(filePath).TryGetValue(key, out var value)) throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{filePath}\".");
        return value.Deserialize<T>();
    }

    public static bool KeyExists(string key, string filePath) => ES3File.Read(filePath).ContainsKey(key);
}

namespace ES3Internal
{
    public static class ES3File
    {
        public static string Folder => Path.Combine(System.AppContext.BaseDirectory, "saves");

        public static Dictionary<string, JsonElement> Read(string filePath)
        {
            var path = Path.Combine(Folder, filePath);
            if (!File.Exists(path)) return new Dictionary<string, JsonElement>();
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
        }

        public static void Write(string filePath, Dictionary<string, JsonElement> keys)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, filePath), JsonSerializer.Serialize(keys));
        }
    }
}
