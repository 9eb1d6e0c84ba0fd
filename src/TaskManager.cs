/*
 * Tracks two sets of coin-paying quests: a daily set of three drawn at random from a fixed pool,
 * and a one-time set seeded from a second pool. Load reads an encrypted save and sorts the saved
 * quests into the two lists by the "o_" id prefix. It then adds any missing one-time quests and
 * redraws the dailies when the stored day differs from the current game day. OnAction and
 * OnAffection advance or complete quests, pay coins through ShopManager and save when a quest is
 * claimed. One-time completions also set a MarkerManager marker, and a quest whose marker already
 * exists is not paid. Display prints both lists to the console.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace 猫娘
{
    public static class TaskManager
    {
        static List<Quest> _daily = new List<Quest>();
        static List<Quest> _once = new List<Quest>();
        static readonly Random _rand = new Random();
        /// <summary>
        /// Game day the current dailies were drawn for; Load compares it with Program.days?.day to
        /// decide whether to redraw.
        /// </summary>
        static int _day;

        /// <summary>
        /// A struct, so each method that changes a quest copies it out of its list and must write
        /// it back with list[i] = q, or the change is lost.
        /// </summary>
        private struct Quest
        {
            public string Id;
            public int Goal;
            public int Progress;
            public int Reward;
            public bool Claimed;
            public bool Once;
        }

        /// <summary>
        /// Ids here are matched directly against the actionId passed to OnAction; Goal is the
        /// number of actions needed and Reward is the coin payout.
        /// </summary>
        static readonly (string Id, int Goal, int Reward)[] DailyPool =
        {
            ("pet",    3, 5),
            ("hug",    2, 5),
            ("game",   2, 8),
            ("chat",   3, 5),
            ("use",    1, 3),
            ("travel", 1, 10),
            ("buy",    1, 5),
            ("joke",   2, 3),
            ("sign",   1, 3),
            ("feed",   1, 5),
            ("whine",  1, 3),
        };

        /// <summary>
        /// The "o_" prefix is what Load uses to route saved lines into _once; the o_aff entries are
        /// settled by OnAffection rather than by counting actions.
        /// </summary>
        static readonly (string Id, int Goal, int Reward)[] OncePool =
        {
            ("o_pet",      1, 5),   ("o_hug",     1, 5),
            ("o_game",     1, 8),   ("o_sign",    1, 3),
            ("o_joke",     1, 3),   ("o_chat",    1, 5),
            ("o_travel",   1, 10),  ("o_buy",     1, 5),
            ("o_use",      1, 5),   ("o_feed",    1, 5),
            ("o_game_5",   5, 20),
            ("o_aff_50",   1, 15),  // 好感度到 50
            ("o_aff_100",  1, 30),  // 好感度到 100
        };

        #region 内部方法
        public static void Initialize() { Load(); }

        public static void Load()
        {
            _daily.Clear(); _once.Clear();
            // An empty or missing save starts fresh: all one-time quests, plus a new daily draw
            // that is saved at once.
            string raw = SaveHelper.LoadEncrypted(Constants.TaskFile);
            if (string.IsNullOrEmpty(raw))
            {
                InitOnce();
                RefreshDaily();
                return;
            }
            foreach (string line in raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A failed parse leaves _day at 0, which forces a redraw below.
                if (line.StartsWith("day=")) { int.TryParse(line.Substring(4), out _day); continue; }
                // Line format is Id|Goal|Progress|Reward with an optional trailing "|c";
                // "hug|2|1|5" loads as a daily hug quest at 1/2. Lines with fewer than three
                // fields are skipped, and missing or bad numbers default to goal 1, progress 0 and
                // reward 5.
                string[] p = line.Split('|');
                if (p.Length >= 3)
                {
                    Quest q = new Quest
                    {
                        Id = p[0],
                        Goal = int.TryParse(p[1], out int g) ? g : 1,
                        Progress = int.TryParse(p[2], out int pr) ? pr : 0,
                        Reward = p.Length >= 4 && int.TryParse(p[3], out int rw) ? rw : 5,
                        Claimed = p.Length >= 5 && p[4] == "c",
                        Once = p[0].StartsWith("o_")
                    };
                    if (q.Once) _once.Add(q);
                    else _daily.Add(q);
                }
            }
            InitOnce();
            // When Program.days is null the comparison is against null and is true, so the dailies
            // are redrawn on that load.
            if (_day != Program.days?.day) RefreshDaily();
        }

        private static void InitOnce()
        {
            foreach (var s in OncePool)
            {
                // Matching by Id keeps saved progress and claimed state and adds only pool entries
                // absent from the save.
                if (!_once.Exists(q => q.Id == s.Id))
                    _once.Add(new Quest { Id = s.Id, Goal = s.Goal, Reward = s.Reward, Once = true });
            }
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            // Falls back to _day when no game-day object exists, so the stored day is not lost.
            sb.AppendLine("day=" + (Program.days?.day ?? _day));
            foreach (var q in _daily)
                sb.AppendLine(q.Id + "|" + q.Goal + "|" + q.Progress + "|" + q.Reward + (q.Claimed ? "|c" : ""));
            foreach (var q in _once)
                sb.AppendLine(q.Id + "|" + q.Goal + "|" + q.Progress + "|" + q.Reward + (q.Claimed ? "|c" : ""));
            SaveHelper.SaveEncrypted(Constants.TaskFile, sb.ToString());
        }

        public static void RefreshDaily()
        {
            _daily.Clear();
            _day = Program.days?.day ?? 1;
            var pool = new List<(string Id, int Goal, int Reward)>(DailyPool);
            // Fisher–Yates shuffle on a copy of the pool: j is drawn from 0..i, so every ordering
            // of the 11 entries is equally likely.
            for (int i = pool.Count - 1; i > 0; i--)
            {
                int j = _rand.Next(i + 1);
                var tmp = pool[i]; pool[i] = pool[j]; pool[j] = tmp;
            }
            // The first three shuffled entries become today's quests, each at progress 0 and
            // unclaimed.
            for (int i = 0; i < 3 && i < pool.Count; i++)
                _daily.Add(new Quest { Id = pool[i].Id, Goal = pool[i].Goal, Reward = pool[i].Reward });
            Save();
        }
        #endregion

        #region 公共方法
        public static void OnAction(string actionId)
        {
            // Skill experience is granted for every action, whether or not any quest matches it.
            SkillTree.AddExp(actionId);
            bool changed = false;
            changed |= DoProgress(_daily, actionId);
            // An action such as "pet" advances daily "pet" and one-time "o_pet" in the same call.
            changed |= DoProgress(_once, "o_" + actionId);
            // 特殊：和喵打一次 = 一次性任务
            if (actionId == "game") changed |= DoProgress(_once, "o_game_5");
            // DoProgress reports a change only on a claim, so a bare progress increment is written
            // to disk only by a later save.
            if (changed) Save();
        }

        /// <summary>
        /// value is compared to fixed thresholds: a value of 120 claims both o_aff_50 and o_aff_100
        /// in one call.
        /// </summary>
        public static void OnAffection(int value)
        {
            bool changed = false;
            for (int i = 0; i < _once.Count; i++)
            {
                Quest q = _once[i];
                if (q.Claimed) continue;
                if (q.Id == "o_aff_50" && value >= 50
                    && !MarkerManager.Has("once_aff_50"))
                {
                    q.Claimed = true; changed = true;
                    MarkerManager.Set("once_aff_50", "1");
                }
                if (q.Id == "o_aff_100" && value >= 100
                    && !MarkerManager.Has("once_aff_100"))
                {
                    q.Claimed = true; changed = true;
                    MarkerManager.Set("once_aff_100", "1");
                }
                // Claimed can be true here only if it was set in this pass, because quests already
                // claimed are skipped above.
                if (q.Claimed)
                {
                    ShopManager.AddCoins(q.Reward);
                    ConsoleHelper.WriteSuccess(LocManager.Get("task_complete", LocManager.Get("task_name_" + q.Id), q.Reward));
                    ConsoleHelper.WriteLine();
                }
                _once[i] = q;
            }
            if (changed) Save();
        }

        /// <summary>
        /// Returns true only when a quest was claimed during this call. For one-time quests the
        /// marker is "once_" plus the prefixed id, for example "once_o_pet".
        /// </summary>
        static bool DoProgress(List<Quest> list, string actionId)
        {
            bool changed = false;
            string marker = "once_" + actionId;
            // A reference comparison, so only the _once list itself counts as one-time.
            bool isOnce = list == _once;
            for (int i = 0; i < list.Count; i++)
            {
                Quest q = list[i];
                if (q.Claimed) continue;
                if (q.Id != actionId) continue;
                q.Progress++;
                // With hug at goal 2, the first call prints a 1/2 hint and the second reaches 2/2
                // and pays 5 coins.
                if (q.Progress >= q.Goal && !q.Claimed)
                {
                    // A one-time quest whose marker is already set stays unclaimed and prints
                    // nothing, while its progress keeps rising.
                    if (!isOnce || !MarkerManager.Has(marker))
                    {
                        q.Claimed = true;
                        ShopManager.AddCoins(q.Reward);
                        ConsoleHelper.WriteSuccess(LocManager.Get("task_complete", LocManager.Get("task_name_" + q.Id), q.Reward));
                        ConsoleHelper.WriteLine(); changed = true;
                        if (isOnce) MarkerManager.Set(marker, "1");
                    }
                }
                else
                {
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("task_progress_hint",
                        LocManager.Get("task_name_" + q.Id), q.Progress, q.Goal), ConsoleColor.DarkGray);
                }
                list[i] = q;
            }
            return changed;
        }

        public static void Display()
        {
            // 一次性任务（如果有未完成才显示）
            if (_once.Exists(q => !q.Claimed))
            {
                ConsoleHelper.DrawBox(LocManager.Get("task_title_once"), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
                foreach (var q in _once)
                {
                    if (q.Claimed) continue;
                    PrintQuest(q);
                }
                ConsoleHelper.WriteLine();
            }
            // 每日任务
            ConsoleHelper.DrawBox(LocManager.Get("task_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            if (_daily.Count == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("task_empty"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Counts claimed dailies for the closing "done of total" summary line.
            int done = 0;
            for (int i = 0; i < _daily.Count; i++)
            {
                var q = _daily[i];
                string name = LocManager.Get("task_name_" + q.Id);
                string progress = q.Claimed ? LocManager.Get("task_claimed") : q.Progress + "/" + q.Goal;
                ConsoleColor color = q.Claimed ? ConsoleColor.Green : ConsoleColor.White;
                ConsoleHelper.WriteColored("  " + (i + 1) + ". ", ConsoleColor.DarkGray);
                ConsoleHelper.WriteColored(name + "  ", color);
                ConsoleHelper.WriteColoredLine(progress + "  +" + q.Reward + " " + LocManager.Get("shop_coin_unit"), q.Claimed ? ConsoleColor.Green : ConsoleColor.DarkGray);
                if (q.Claimed) done++;
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("task_progress", done, _daily.Count), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Prints a one-time quest without progress numbers; Display calls it only for unclaimed
        /// quests.
        /// </summary>
        private static void PrintQuest(Quest q)
        {
            string name = LocManager.Get("task_name_" + q.Id);
            ConsoleColor color = q.Claimed ? ConsoleColor.Green : ConsoleColor.White;
            ConsoleHelper.WriteColored("  * ", ConsoleColor.DarkGray);
            ConsoleHelper.WriteColored(name + "  ", color);
            ConsoleHelper.WriteColoredLine("+" + q.Reward + " " + LocManager.Get("shop_coin_unit"), q.Claimed ? ConsoleColor.Green : ConsoleColor.DarkGray);
        }
        #endregion
    }
}
