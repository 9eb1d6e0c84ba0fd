/*
 * Adds three features on top of MarkerManager's key-value store and the shop's coin balance.
 * RoomDecor sells six one-time furniture pieces: a purchase deducts coins through ShopManager,
 * records ownership as a decor_ marker and reports a buy action to TaskManager. The bonus
 * properties and the room art re-read those markers on every access. SkillTree maps action ids
 * onto five skills, caches their level and experience in a static array after the first Load, and
 * writes them back to markers after each gain. CatDiary sometimes appends an entry chosen by
 * affection tier to a diary file and reads entries back by splitting on blank lines.
 */
using System;

namespace 猫娘
{
    // ============================================================================
    // ===== 猫窝家具（进阶）=====
    // ============================================================================
    public static class RoomDecor
    {
        // flag: 1 = owns it
        // Each item: id, description key, cost, action/affection/coin bonus
        private static readonly (string id, string desc, int cost, int actionBonus, int affBonus, int coinBonus)[] _furniture = new[]
        {
            ("scratch",  "decor_scratch",  15,  0, 1, 0),
            ("cushion",  "decor_cushion",  30,  0, 2, 0),
            ("light",    "decor_light",    20,  0, 0, 5),
            ("wall",     "decor_wall",     25,  1, 0, 0),
            ("tower",    "decor_tower",    40,  1, 1, 0),
            ("window",   "decor_window",   50,  1, 0, 10),
        };

        /// <summary>
        /// Ownership is whatever MarkerManager.Has reports for decor_ plus the id; Buy sets that
        /// marker to 1.
        /// </summary>
        private static bool Has(string id) { return MarkerManager.Has("decor_" + id); }

        /// <summary>
        /// Searches linearly for an exact, case-sensitive id. The first match handles the purchase
        /// and returns; an unknown id falls through to the decor_unknown message.
        /// </summary>
        public static void Buy(string decorId)
        {
            foreach (var item in _furniture)
            {
                if (item.id != decorId) continue;

                // Refuses an owned piece before checking coins, so a repeat purchase costs
                // nothing.
                if (Has(item.id))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("decor_owned"));
                    ConsoleHelper.WriteLine();
                    return;
                }

                int coins = ShopManager.GetCoins();
                // For example, with 45 coins the 50-coin window is refused, while the 40-coin
                // tower leaves 5.
                if (coins < item.cost)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin"));
                    ConsoleHelper.WriteLine();
                    return;
                }

                // Deducts the coins before ownership is recorded.
                ShopManager.SetCoins(coins - item.cost);
                MarkerManager.Set("decor_" + item.id, "1");
                ConsoleHelper.WriteSuccess(LocManager.Get("decor_bought", LocManager.Get(item.desc)));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("decor_joy", Program.name));
                // 购买家具 = "buy" 类型任务
                TaskManager.OnAction("buy");
                ConsoleHelper.WriteLine();
                return;
            }

            ConsoleHelper.WriteCat(LocManager.Get("decor_unknown"));
            ConsoleHelper.WriteLine();
        }

        // Accumulated bonuses from owned furniture
        public static int DailyActionBonus
        {
            // Sums the bonus of every owned piece on each read. Owning all six gives 3 extra
            // actions, 4 affection and 15 coins.
            get { int b = 0; foreach (var f in _furniture) if (Has(f.id)) b += f.actionBonus; return b; }
        }

        public static int DailyAffBonus
        {
            get { int b = 0; foreach (var f in _furniture) if (Has(f.id)) b += f.affBonus; return b; }
        }

        public static int DailyCoinBonus
        {
            get { int b = 0; foreach (var f in _furniture) if (Has(f.id)) b += f.coinBonus; return b; }
        }

        public static void DisplayShop()
        {
            ConsoleHelper.DrawBox(LocManager.Get("decor_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();

            // Shows owned pieces in green with the done tag and no effect line. Unowned pieces
            // appear in white, followed by their nonzero bonuses.
            foreach (var item in _furniture)
            {
                bool owned = Has(item.id);
                ConsoleHelper.WriteColoredLine(
                    "  [" + item.id + "] " + LocManager.Get(item.desc) + " — " + item.cost + "c " + (owned ? LocManager.Get("decor_done") : ""),
                    owned ? ConsoleColor.Green : ConsoleColor.White);

                if (!owned)
                {
                    string effects = "";
                    if (item.actionBonus > 0) effects += LocManager.Get("decor_eff_action", item.actionBonus) + " ";
                    if (item.affBonus > 0) effects += LocManager.Get("decor_eff_aff", item.affBonus) + " ";
                    if (item.coinBonus > 0) effects += LocManager.Get("decor_eff_coin", item.coinBonus);
                    ConsoleHelper.WriteColoredLine("      " + effects, ConsoleColor.DarkGray);
                }
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("decor_hint"), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }

        // ASCII art of the cat's room (base + additions)
        public static string[] GetRoomArt()
        {
            bool hasTower = Has("tower"), hasCushion = Has("cushion"), hasLight = Has("light"),
                 hasWall = Has("wall"), hasWindow = Has("window"), hasScratch = Has("scratch");

            // Uses literal Chinese labels rather than LocManager lookups, so the art is the same
            // in every language.
            string wallC = hasWall ? "[画]" : "   ";
            string winC = hasWindow ? "[窗]" : "[ ]";
            string towerC = hasTower ? " [猫爬架]" : "";
            string lightC = hasLight ? "  [☆]" : "  [ ]";
            string cushionC = hasCushion ? "[垫]" : "[ ]";
            string scratchC = hasScratch ? "[抓板]" : "[   ]";

            return new[] {
                "  ┌────" + winC + "──" + wallC + "──┐" + towerC,
                "  │  " + cushionC + "  " + lightC + "  " + scratchC + "  │",
                "  └──────────────┘",
            };
        }
    }

    // ============================================================================
    // ===== 技能树 =====
    // ============================================================================
    public static class SkillTree
    {
        /// <summary>
        /// Skill is a struct, so reading an element of _skills gives a copy. AddExp therefore
        /// writes its modified copy back into the array.
        /// </summary>
        public struct Skill
        {
            public string Id;
            public int Level;
            public int Exp;
            /// <summary>
            /// The experience needed for the next level grows with level: 15 at level 1, 30 at
            /// level 2, 60 at level 4.
            /// </summary>
            public int NextExp { get { return Level * 15; } }
        }

        // XP points per skill
        private static readonly (string action, int points)[] _actionXp = new[]
        {
            ("charm", 1),
            ("sport", 1),
            ("cook", 1),
            ("sense", 1),
            ("luck", 1),
        };

        // 技能等级存 MarkerManager，技能名存 LocManager
        private static int SkillForAction(string actionId)
        {
            // Returns an index into _skills: 0 charm, 1 sport, 2 cook, 3 sense, 4 luck. Any
            // unlisted action, including null, falls through to luck.
            switch (actionId)
            {
                case "pet": case "whine": return 0;   // charm
                case "tease": case "travel": return 1; // sport
                case "use": case "feed": return 2;     // cook
                case "scene": case "chat": return 3;   // sense
                default: return 4;                      // luck
            }
        }

        private static Skill[] _skills;
        private static bool _loaded;

        /// <summary>
        /// Loads at most once per process, on the first call to AddExp, GetAffectionBonus or
        /// Display. Missing markers default to level 1 and 0 experience.
        /// </summary>
        public static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            _skills = new Skill[5];
            string[] ids = { "charm", "sport", "cook", "sense", "luck" };
            for (int i = 0; i < 5; i++)
            {
                _skills[i] = new Skill
                {
                    Id = ids[i],
                    Level = MarkerManager.GetInt("sk_lv_" + ids[i], 1),
                    Exp = MarkerManager.GetInt("sk_xp_" + ids[i], 0),
                };
            }
        }

        public static void AddExp(string actionId)
        {
            Load();
            int idx = SkillForAction(actionId);
            var s = _skills[idx];
            // Level 5 is the cap, and a maxed skill gains no more experience.
            if (s.Level >= 5) return;

            s.Exp++;
            // One point is added per call, so the loop normally runs at most once. For example,
            // level 2 with 29 experience reaches 30, which equals NextExp 30, so experience drops
            // to 0 and the level rises to 3.
            while (s.Exp >= s.NextExp && s.Level < 5)
            {
                s.Exp -= s.NextExp;
                s.Level++;
                ConsoleHelper.WriteSuccess(LocManager.Get("skill_up", LocManager.Get("skill_name_" + s.Id), s.Level));
                ConsoleHelper.WriteLine();
            }

            // Writes the copy back; without this the array would keep the old struct.
            _skills[idx] = s;
            // 写入 MarkerManager
            MarkerManager.Set("sk_lv_" + s.Id, s.Level.ToString());
            // Saves level and experience as decimal strings, which Load reads back through GetInt.
            MarkerManager.Set("sk_xp_" + s.Id, s.Exp.ToString());

            // Check skill achievements
            int maxedCount = 0;
            foreach (var sk in _skills) if (sk.Level >= 5) maxedCount++;
            // Checks achievements after every gain. Unlock is skipped while Program.achievements
            // is null, and skill_max1 is requested again on each gain once any skill is maxed.
            if (maxedCount >= 1) Program.achievements?.Unlock("skill_max1");
            if (maxedCount >= 5) Program.achievements?.Unlock("skill_max5");
        }

        public static int GetAffectionBonus(string actionId)
        {
            Load();
            int idx = SkillForAction(actionId);
            // For example, a pet action with charm at level 4 or 5 returns 1; lower levels return
            // 0.
            return _skills[idx].Level >= 4 ? 1 : 0; // Level 4+: +1 free affection per action
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("skill_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            for (int i = 0; i < 5; i++)
            {
                var s = _skills[i];
                string name = LocManager.Get("skill_name_" + s.Id);
                string desc = LocManager.Get("skill_desc_" + s.Id);
                ConsoleHelper.WriteColored("  " + name + "  ", ConsoleColor.White);
                // The bar fills one block per level, capped at five blocks.
                string bar = new string('█', Math.Min(s.Level, 5)) + new string('░', 5 - Math.Min(s.Level, 5));
                ConsoleHelper.WriteColored("[" + bar + "] Lv" + s.Level + "  ", s.Level >= 5 ? ConsoleColor.Green : ConsoleColor.Yellow);
                // Maxed skills show the skill_max text instead of a progress fraction.
                ConsoleHelper.WriteColoredLine(s.Level < 5 ? s.Exp + "/" + s.NextExp : LocManager.Get("skill_max"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("    " + desc, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
        }
    }

    // ============================================================================
    // ===== 猫娘日记 =====
    // ============================================================================
    public static class CatDiary
    {
        private static Random _rand = new Random();

        /// <summary>
        /// The lock covers only the file append, so concurrent callers cannot interleave entry text
        /// in the file.
        /// </summary>
        private static readonly object _writeLock = new object();

        public static void TryWriteDiary()
        {
            // Writes on about one call in ten: Next(0, 100) yields 0 through 99, and only 0
            // through 9 continue.
            if (_rand.Next(0, 100) >= 10) return;

            // Uses 50 when affection is not loaded, which selects tier2.
            int aff = Program.haogan?.get() ?? 50;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            string entry = GenerateEntry(aff);

            lock (_writeLock)
            {
                string path = SaveHelper.GetPath(Constants.DiaryFile);
                System.IO.Directory.CreateDirectory(Constants.DataDir);
                // Each entry is a bracketed timestamp line, then the text, then a blank line.
                // ReadAll depends on that blank line to separate entries.
                System.IO.File.AppendAllText(path, "[" + date + "]\n" + entry + "\n\n", System.Text.Encoding.UTF8);
            }
            ConsoleHelper.WriteColoredLine(LocManager.Get("diary_writing"), ConsoleColor.DarkGray);
        }

        public static string[] ReadAll()
        {
            string path = SaveHelper.GetPath(Constants.DiaryFile);
            if (!System.IO.File.Exists(path)) return new string[0];
            string content = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
            // Splits on a blank line, so entry text that itself contains a blank line comes back
            // as two entries.
            return content.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Display()
        {
            var entries = ReadAll();
            if (entries.Length == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("diary_empty"));
                ConsoleHelper.WriteLine();
                return;
            }

            ConsoleHelper.DrawBox("[ " + LocManager.Get("diary_of", Program.name) + " ]", ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Show last 5 entries
            int start = Math.Max(0, entries.Length - 5);
            // Prints only the last five entries, oldest first; the count line still reports the
            // full total.
            for (int i = start; i < entries.Length; i++)
            {
                ConsoleHelper.WriteColoredLine(entries[i].Trim(), ConsoleColor.Gray);
                ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteColored(LocManager.Get("diary_count", entries.Length), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }

        private static string GenerateEntry(int affection)
        {
            string key;
            // The tiers are: 20 or less tier0, up to 40 tier1, up to 60 tier2, up to 80 tier3, 81
            // to 99 tier4, 100 to 199 tier5, 200 to 499 tier6, and 500 or more tier7. Above 99
            // these bands differ from GetAffectionColor's.
            if (affection <= 20) key = "diary_tier0";
            else if (affection <= 40) key = "diary_tier1";
            else if (affection <= 60) key = "diary_tier2";
            else if (affection <= 80) key = "diary_tier3";
            else if (affection < 100) key = "diary_tier4";
            else if (affection < 200) key = "diary_tier5";
            else if (affection < 500) key = "diary_tier6";
            else key = "diary_tier7";

            string[] list = LocManager.GetList(key);
            // Picks a random line from the tier's list and replaces every {0} with Program.master.
            return list[_rand.Next(list.Length)].Replace("{0}", Program.master);
        }
    }
}
