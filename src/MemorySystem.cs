/*
 * Keeps a travel log as newline-terminated "location|day" lines in a buffer loaded once from an
 * encrypted file. Each RecordTravel appends one line and rewrites the whole encrypted log.
 */
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 回忆：每次出行一行 "地点|天数"，加密存在 Constants.MemoryFile。
    /// </summary>
    public static class MemorySystem
    {
        private static bool _loaded;
        private static readonly StringBuilder _trips = new StringBuilder();

        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            string data = SaveHelper.LoadEncrypted(Constants.MemoryFile);
            if (string.IsNullOrEmpty(data)) return;
            _trips.Append(data);
            // Ensures the next appended trip starts on its own line.
            if (!data.EndsWith("\n")) _trips.Append('\n');
        }

        public static void RecordTravel(string locationId)
        {
            Load();
            // Day 1 is used when Program.days is not set yet. For example, a trip to park on day 3
            // appends park|3.
            _trips.Append(locationId + "|" + (Program.days?.day ?? 1) + "\n");
            SaveHelper.SaveEncrypted(Constants.MemoryFile, _trips.ToString());
        }
    }
}
