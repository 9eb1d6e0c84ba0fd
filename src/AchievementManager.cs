/*
 * Tracks which achievements from a fixed id list are unlocked, keeping them in a set that is read
 * from and written back to an encrypted file as newline-separated ids. Load must run first to
 * restore the set. Unlock adds an id, saves at once and announces it only the first time, and the
 * sign-in milestones go through Unlock. DisplayAll walks the full list in its fixed order and
 * marks each entry as unlocked or locked.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    /// <summary>
    /// 成就：已解锁的 id 存在 Constants.AchievementFile（加密），一行一个；名称与描述来自语言表。
    /// </summary>
    public class AchievementManager
    {
        // 代码里解锁的全部成就，以及签到里程碑
        private static readonly string[] All =
        {
            "sign_1", "sign_7", "sign_30", "sign_100", "streak_7",
            "launch_10", "launch_50", "launch_100", "launch_500",
            "chat_20", "whine_5", "gacha_5", "feast_3", "mute_cycle",
            "travel_20", "travel_50", "travel_all", "travel_allx3",
            "garden_first", "garden_10", "garden_all", "cook_first", "cook_10", "cook_all",
            "visitor_first", "visitor_friend", "visitor_all", "skill_max1", "skill_max5",
            "stage_growing", "stage_adult", "stage_veteran", "stage_all",
            "holiday_first", "holiday_all4", "holiday_catday",
        };
        /// <summary>
        /// Each milestone m maps to the id sign_m, so these values must match the sign_ ids in All.
        /// </summary>
        private static readonly int[] SignMilestones = { 1, 7, 30, 100 };
        private readonly HashSet<string> _unlocked = new HashSet<string>();

        public int UnlockedCount => _unlocked.Count;
        public int TotalCount => All.Length;

        public void Load()
        {
            _unlocked.Clear();
            string raw = SaveHelper.LoadEncrypted(Constants.AchievementFile);
            if (raw == null) return;
            // Ids not in All are dropped, so stale or hand-edited entries never count toward
            // UnlockedCount.
            foreach (string id in raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (Array.IndexOf(All, id) >= 0) _unlocked.Add(id);
        }

        public void Save() { SaveHelper.SaveEncrypted(Constants.AchievementFile, string.Join("\n", _unlocked)); }

        // 只在第一次解锁时提示并保存
        public void Unlock(string id)
        {
            // Unknown ids stop here, and so do ids already in the set, because HashSet.Add returns
            // false for them. Repeats therefore cause no save and no message.
            if (Array.IndexOf(All, id) < 0 || !_unlocked.Add(id)) return;
            Save();
            ConsoleHelper.WriteHighlight(LocManager.Get("ach_unlock", LocManager.Get("ach_name_" + id), LocManager.Get("ach_desc_" + id)));
            ConsoleHelper.WriteLine();
        }

        public void CheckRegisterAchievements(int total)
        {
            // Every reached milestone is tried on each call. For example, total 30 tries sign_1,
            // sign_7 and sign_30, and only the ones not yet unlocked are announced.
            foreach (int m in SignMilestones) if (total >= m) Unlock("sign_" + m);
        }

        public void DisplayAll()
        {
            ConsoleHelper.DrawBox(LocManager.Get("ach_title", UnlockedCount, TotalCount), ConsoleColor.Magenta);
            foreach (string id in All)
            {
                bool done = _unlocked.Contains(id);
                ConsoleHelper.WriteColored(done ? "  ★ " : "  ☆ ", done ? ConsoleColor.Yellow : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColored(LocManager.Get("ach_name_" + id), done ? ConsoleColor.White : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("  " + LocManager.Get("ach_desc_" + id), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
        }
    }
}
