// Replacement for the remote settings service: reads its keys from remote-settings.json in the data
// folder, when that file exists, and raises Updated once after the first frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        public static event Action Updated;

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out var v) && v.TryGetInt32(out int i) ? i : defaultValue;
        }

        internal static void Fetch()
        {
            string path = Path.Combine(Application.persistentDataPath, "remote-settings.json");
            if (File.Exists(path))
            {
                try { values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)); }
                catch (JsonException e) { Debug.LogException(e); }
            }
            Updated?.Invoke();
        }

        internal static void Reset()
        {
            Updated = null;
            values = new Dictionary<string, JsonElement>();
        }
    }
}
