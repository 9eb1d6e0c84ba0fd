/*
 * Handles three visiting characters whose id, affection threshold and saved record share one index
 * in NpcIds, NpcMinAff and _npcs. CheckAppear may start a visit, choosing among characters away at
 * least five days whose threshold is met. ConsumeStay counts the stay down from three until the
 * visitor leaves. Friendship, visit count and last visit day persist in an encrypted file, while
 * the current visitor and remaining stay are kept in MarkerManager markers. Display shows either
 * the current visitor or the history of past visits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// NPC visitor — 3 visiting characters with personalities & dialogue
    /// </summary>
    public static class NpcVisitor
    {
        /// <summary>
        /// Null or empty means nobody is visiting, which is exactly what IsVisiting tests.
        /// </summary>
        private static string _currentVisitor;
        /// <summary>
        /// Remaining stay count, set to 3 on arrival and lowered by ConsumeStay.
        /// </summary>
        private static int _visitorStays;
        private static bool _loaded;
        private static readonly string[] NpcIds = new[] { "tora", "mike", "shiro" };
        private struct NpcData
        {
            public int Friendship;
            public int VisitCount;
            public int LastVisitDay;
        }
        /// <summary>
        /// Three entries in the same order as NpcIds.
        /// </summary>
        private static NpcData[] _npcs = new NpcData[3];
        private static readonly Random _rand = new Random();

        public static string CurrentVisitor { get { return _currentVisitor; } }

        public static bool IsVisiting { get { return !string.IsNullOrEmpty(_currentVisitor); } }

        /// <summary>
        /// Resets all three records, then reads lines of the form
        /// idx|Friendship|VisitCount|LastVisitDay. Lines with fewer than four fields, or an index
        /// outside 0–2, are skipped, and bad numbers become 0.
        /// </summary>
        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            string data = SaveHelper.LoadEncrypted(Constants.NpcFile);
            for (int i = 0; i < 3; i++)
                _npcs[i] = new NpcData();
            if (string.IsNullOrEmpty(data)) return;
            string[] lines = data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] p = line.Split('|');
                if (p.Length < 4) continue;
                int idx;
                if (!int.TryParse(p[0], out idx) || idx < 0 || idx >= 3) continue;
                int f, vc, ld;
                _npcs[idx] = new NpcData
                {
                    Friendship = int.TryParse(p[1], out f) ? f : 0,
                    VisitCount = int.TryParse(p[2], out vc) ? vc : 0,
                    LastVisitDay = int.TryParse(p[3], out ld) ? ld : 0
                };
            }
            // Reached only when the file had data, since an empty save returns before the visitor
            // markers are read.
            _currentVisitor = MarkerManager.Get("npc_visiting");
            _visitorStays = MarkerManager.GetInt("npc_stays", 0);
        }

        private static void Save()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < 3; i++)
            {
                sb.AppendLine(i + "|" + _npcs[i].Friendship + "|" + _npcs[i].VisitCount + "|" + _npcs[i].LastVisitDay);
            }
            SaveHelper.SaveEncrypted(Constants.NpcFile, sb.ToString());
        }

        // Chance for an NPC to visit on the given day
        public static void CheckAppear(int day)
        {
            Load();
            // Only one visitor at a time.
            if (IsVisiting) return;
            // Next(100) returns 0–99, so values 0–7 start a visit: an 8 in 100 chance per call.
            if (_rand.Next(100) < 8)
            {
                int aff = Program.haogan?.get() ?? 0;
                var candidates = new List<int>();
                for (int i = 0; i < 3; i++)
                {
                    // Records start with LastVisitDay 0, so anyone can qualify from day 5. With
                    // affection 40 on day 12, mike and tora qualify unless they visited on day 8
                    // or later, while shiro needs 50.
                    if (day - _npcs[i].LastVisitDay >= 5 && aff >= NpcMinAff[i])
                        candidates.Add(i);
                }
                if (candidates.Count == 0) return;
                int idx = candidates[_rand.Next(candidates.Count)];
                _currentVisitor = NpcIds[idx];
                _visitorStays = 3;
                _npcs[idx].VisitCount++;
                _npcs[idx].LastVisitDay = day;
                // Stored as markers so the visit and its remaining stay outlive this process.
                MarkerManager.Set("npc_visiting", _currentVisitor);
                MarkerManager.Set("npc_stays", _visitorStays.ToString());
                Save();
                string name = GetNpcName(idx);
                ConsoleHelper.WriteLine();
                ConsoleHelper.DrawSeparator('~', 36, ConsoleColor.Magenta);
                ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_arrived", name), ConsoleColor.Magenta); ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("npc_greet_" + NpcIds[idx])); ConsoleHelper.WriteLine();
                ConsoleHelper.DrawSeparator('~', 36, ConsoleColor.Magenta);
                ConsoleHelper.WriteLine();
                PhotoAlbum.Snap("first_visitor");
                Program.achievements?.Unlock("visitor_first");
                CheckAllVisitors();
                // This is the only place this class raises friendship: one per arrival, capped at
                // 100. Reaching visitor_friend at 50 therefore takes fifty arrivals of the same
                // character.
                _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + 1);
                if (_npcs[idx].Friendship >= 50)
                {
                    Program.achievements?.Unlock("visitor_friend");
                }
                // The second save stores the friendship change made after the first.
                Save();
            }
        }

        /// <summary>Counts down the visitor's stay; the NPC leaves when it runs out</summary>
        public static void ConsumeStay()
        {
            Load();
            if (!IsVisiting) return;
            _visitorStays--;
            MarkerManager.Set("npc_stays", _visitorStays.ToString());
            // After three calls from arrival the count reaches 0 and the visitor leaves. The
            // markers are removed, not zeroed, so a reload sees no visitor.
            if (_visitorStays <= 0)
            {
                string name = GetNpcName(GetNpcIndex(_currentVisitor));
                ConsoleHelper.WriteColoredLine("  [" + name + "] " + LocManager.Get("visitor_left", name), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
                _currentVisitor = null;
                MarkerManager.Remove("npc_visiting");
                MarkerManager.Remove("npc_stays");
            }
        }

        public static void Display()
        {
            Load();
            if (!IsVisiting)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("visitor_none")); ConsoleHelper.WriteLine();
                bool hasHistory = false;
                for (int i = 0; i < 3; i++)
                {
                    if (_npcs[i].VisitCount > 0)
                    {
                        if (!hasHistory) { ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_history"), ConsoleColor.DarkGray); hasHistory = true; }
                        // Friendship / 20 gives levels 0–5; 45 gives 2, and 100 gives 5, which
                        // Math.Min caps at 4.
                        int lv = _npcs[i].Friendship / 20;
                        string lvStr = LocManager.Get("friend_lv_" + Math.Min(lv, 4));
                        ConsoleHelper.WriteColoredLine("  " + GetNpcName(i) + " — " + lvStr + " (" + LocManager.Get("visitor_visits", _npcs[i].VisitCount) + ")", ConsoleColor.DarkGray);
                    }
                }
                ConsoleHelper.WriteLine();
                return;
            }
            int idx = GetNpcIndex(_currentVisitor);
            string name = GetNpcName(idx);
            string personality = LocManager.Get("npc_personality_" + NpcIds[idx]);
            ConsoleHelper.DrawBox(name, ConsoleColor.Magenta); ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + personality, ConsoleColor.DarkGray);
            ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_stays", _visitorStays), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_hint"), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Any index outside the table, including -1 from GetNpcIndex, gives "???".
        /// </summary>
        private static string GetNpcName(int idx)
        {
            if (idx < 0 || idx >= NpcIds.Length) return "???";
            return LocManager.Get("npc_name_" + NpcIds[idx]);
        }

        /// <summary>
        /// Returns -1 for an id not in NpcIds.
        /// </summary>
        private static int GetNpcIndex(string id)
        {
            for (int i = 0; i < NpcIds.Length; i++)
                if (NpcIds[i] == id) return i;
            return -1;
        }

        private static readonly int[] NpcMinAff = { 30, 0, 50 }; // tora:30, mike:0, shiro:50

        /// <summary>
        /// Unlocks visitor_all once all three have visited at least once, stopping at the first
        /// with no visits.
        /// </summary>
        private static void CheckAllVisitors()
        {
            for (int i = 0; i < 3; i++)
            {
                if (_npcs[i].VisitCount == 0) return;
            }
            Program.achievements?.Unlock("visitor_all");
        }

    }
}
