/*
 * Holds string markers in a dictionary guarded by one lock and mirrors it to a key=value text
 * file. Reads and writes load the file lazily on first use, and every Set or successful Remove
 * rewrites the whole file. The integer helpers parse values on read. CheckDaily builds
 * once-per-day gates from dated markers, and MigrateFromFile turns an old flag file into a marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 标记与计数器：Constants.MarkerFile 里一行一个 key=value，Set/Remove 立即写回。
    /// </summary>
    public static class MarkerManager
    {
        private static Dictionary<string, string> _markers = new Dictionary<string, string>();
        private static bool _loaded;
        private static readonly object _lock = new object();

        public static void Load()
        {
            lock (_lock)
            {
                // A fresh dictionary replaces the old one, so keys not in the file are dropped on
                // reload.
                _markers = new Dictionary<string, string>();
                _loaded = true;
                string raw = SaveHelper.ReadAllText(Constants.MarkerFile);
                if (raw == null) return;
                foreach (string line in raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = line.IndexOf('=');
                    // Splits at the first '=', so values may contain '=', while lines with nothing
                    // before the '=' are skipped.
                    if (eq > 0) _markers[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                // Skipping the save before any load keeps an empty dictionary from overwriting the
                // file.
                if (!_loaded) return;
                var sb = new StringBuilder();
                foreach (var kv in _markers) sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
                SaveHelper.WriteAllText(Constants.MarkerFile, sb.ToString());
            }
        }

        public static string Get(string key)
        {
            lock (_lock)
            {
                if (!_loaded) Load();
                string v;
                return _markers.TryGetValue(key, out v) ? v : null;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            // Missing or non-numeric values give defaultValue.
            return int.TryParse(Get(key), out v) ? v : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                // Calling Load and Save inside the lock works because a C# lock is re-entrant on
                // the same thread.
                if (!_loaded) Load();
                _markers[key] = value;
                Save();
            }
        }

        public static bool Has(string key) { return Get(key) != null; }

        public static bool HasPrefix(string prefix)
        {
            lock (_lock)
            {
                if (!_loaded) Load();
                foreach (string k in _markers.Keys) if (k.StartsWith(prefix)) return true;
                return false;
            }
        }

        public static void Remove(string key)
        {
            lock (_lock)
            {
                if (!_loaded) Load();
                if (_markers.Remove(key)) Save();
            }
        }

        // 每个日历日第一次调用为 true
        public static bool CheckDaily(string id)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Example: the first call today finds yesterday's date, stores today's and returns
            // true; later calls today return false.
            if (Get("daily_" + id) == today) return false;
            Set("daily_" + id, today);
            return true;
        }

        // 旧版的标记文件 → 标记
        public static void MigrateFromFile(string fileName, string key)
        {
            string path = SaveHelper.GetPath(fileName);
            if (!File.Exists(path)) return;
            // The marker is set before deleting. If deletion fails, the file remains and later
            // runs set the same marker again.
            Set(key, "1");
            try { File.Delete(path); } catch { }
        }
    }
}
