/*
 * Works out, on each call, whether today's local date falls in a holiday window, and tracks the
 * cat's growth stage from the day count in Program.days. CheckToday scans a fixed table and writes
 * a per-year marker before calling TriggerHoliday, so each holiday pays out once per calendar
 * year. TriggerHoliday prints greetings, grants coins, affection and items, takes a snapshot and
 * checks seasonal achievements. GrowthStage keeps the last stage it saw in the "growth_stage"
 * marker. CheckTransition compares that stage with the one derived from the current day and, when
 * they differ, plays a transition with one-off rewards.
 */
using System;
using System.Threading;

namespace 猫娘
{
    public static class HolidaySystem
    {
        /// <summary>
        /// Set only by TriggerHoliday and kept in memory alone, so it stays null until a holiday
        /// fires during this run, even if one already fired earlier in the year.
        /// </summary>
        private static string _currentHoliday;
        private static bool _loaded;

        /// <summary>
        /// Duration counts days including the start day, so Duration=1 covers only Month/Day
        /// itself.
        /// </summary>
        private struct Holiday
        {
            public string Id;
            public int Month, Day;
            public int Duration;
            public int Coins;
            public int Affection;
            public int Items;
        }

        /// <summary>
        /// CheckToday scans this table in order, and the first entry whose window holds today
        /// decides the result.
        /// </summary>
        private static readonly Holiday[] Holidays = new Holiday[]
        {
            new Holiday { Id="newyear",    Month=1,  Day=1,  Duration=1,  Coins=10, Affection=5,  Items=2 },
            new Holiday { Id="valentine",  Month=2,  Day=14, Duration=1,  Coins=5,  Affection=10, Items=1 },
            new Holiday { Id="catday",     Month=2,  Day=22, Duration=1,  Coins=22, Affection=5,  Items=3 },
            new Holiday { Id="spring_fest",Month=1,  Day=22, Duration=29, Coins=50, Affection=15, Items=3 },
            new Holiday { Id="tanabata",   Month=7,  Day=7,  Duration=1,  Coins=7,  Affection=7,  Items=1 },
            new Holiday { Id="midautumn",  Month=9,  Day=15, Duration=3,  Coins=30, Affection=8,  Items=2 },
            new Holiday { Id="halloween",  Month=10, Day=31, Duration=1,  Coins=10, Affection=3,  Items=2 },
            new Holiday { Id="christmas",  Month=12, Day=24, Duration=2,  Coins=25, Affection=5,  Items=2 },
        };

        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
        }

        public static string CheckToday()
        {
            Load();
            DateTime now = DateTime.Now;

            // When today's marker already exists, the method returns null at once, so no later
            // entry is tried that day.
            foreach (var h in Holidays)
            {
                // 农历节日特殊处理：春节每年变化
                if (h.Id == "spring_fest")
                {
                    // Limits spring_fest to Jan 22–Feb 19 on any year; that is 10 + 19 = 29 days,
                    // the same span as its Month/Day/Duration.
                    if (!(now.Month == 1 && now.Day >= 22 && now.Day <= 31) &&
                        !(now.Month == 2 && now.Day <= 19))
                        continue;
                }

                DateTime start = new DateTime(now.Year, h.Month, h.Day);
                // Example: christmas starts Dec 24 with Duration 2, so end is Dec 25 and both days
                // match.
                DateTime end = start.AddDays(h.Duration - 1);

                if (now.Date >= start && now.Date <= end)
                {
                    // The year in the key lets the same holiday fire again next year; e.g.
                    // "holiday_halloween_" followed by the current year.
                    string markerId = "holiday_" + h.Id + "_" + now.Year;
                    if (MarkerManager.Has(markerId)) return null;

                    // The marker is written before the rewards are paid, so a repeat call on the
                    // same day finds it and returns null.
                    MarkerManager.Set(markerId, "1");
                    TriggerHoliday(h);
                    return h.Id;
                }
            }
            return null;
        }

        public static string GetCurrentHolidayName()
        {
            if (string.IsNullOrEmpty(_currentHoliday)) return null;
            // Only meaningful after a holiday fired in this process; IsHolidayActive relies on
            // this method returning a non-empty name.
            return LocManager.Get("holiday_name_" + _currentHoliday);
        }

        public static bool IsHolidayActive => !string.IsNullOrEmpty(GetCurrentHolidayName());

        private static void TriggerHoliday(Holiday h)
        {
            _currentHoliday = h.Id;

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);

            ConsoleHelper.WriteColoredLine(
                "  " + LocManager.Get("holiday_name_" + h.Id), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // 多行节日贺词
            string[] lines = LocManager.GetList("holiday_greet_" + h.Id);
            // A list whose first entry starts with the key prefix is treated as having no greeting
            // list, and the default greeting with the holiday name is used instead.
            if (lines.Length != 0 && !lines[0].StartsWith("holiday_greet_"))
            {
                foreach (string line in lines)
                {
                    ConsoleHelper.WriteCat(line);
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(300);
                }
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("holiday_default_greet",
                    LocManager.Get("holiday_name_" + h.Id)));
                ConsoleHelper.WriteLine();
            }

            ConsoleHelper.WriteLine();

            // 奖励
            if (h.Coins > 0)
            {
                ShopManager.AddCoins(h.Coins);
                ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_coins", h.Coins));
                ConsoleHelper.WriteLine();
            }
            if (h.Affection > 0)
            {
                // Affection is saved right after it changes; coins and items are handled by their
                // own managers.
                Program.haogan?.change(h.Affection, true);
                Program.haogan?.save();
                ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_aff", h.Affection));
                ConsoleHelper.WriteLine();
            }
            if (h.Items > 0)
            {
                Program.item?.randomgetitem(h.Items);
                ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_items", h.Items));
                ConsoleHelper.WriteLine();
            }

            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // 节日快照
            PhotoAlbum.Snap("holiday_" + h.Id);

            // 节日成就
            Program.achievements?.Unlock("holiday_first");
            // Runs after this holiday's marker is set, so the holiday that just fired already
            // counts toward its season.
            CheckSeasonalHolidays();
        }

        private static void CheckSeasonalHolidays()
        {
            // Each prefix leaves out the year, so markers from different years can together fill
            // all four seasons.
            bool spring = MarkerManager.HasPrefix("holiday_spring_fest") ||
                          MarkerManager.HasPrefix("holiday_valentine") ||
                          MarkerManager.HasPrefix("holiday_catday");
            bool summer = MarkerManager.HasPrefix("holiday_tanabata");
            bool autumn = MarkerManager.HasPrefix("holiday_midautumn") ||
                          MarkerManager.HasPrefix("holiday_halloween");
            bool winter = MarkerManager.HasPrefix("holiday_christmas") ||
                          MarkerManager.HasPrefix("holiday_newyear");

            // holiday_all4 needs at least one holiday marked in every season group; summer depends
            // on tanabata alone.
            if (spring && summer && autumn && winter)
                Program.achievements?.Unlock("holiday_all4");

            if (MarkerManager.HasPrefix("holiday_catday"))
                Program.achievements?.Unlock("holiday_catday");
        }
    }

    public static class GrowthStage
    {
        /// <summary>
        /// Later stages have higher enum values, which CanCook and CanGarden compare against.
        /// </summary>
        public enum CatStage { Kitten, Growing, Adult, Veteran }

        /// <summary>
        /// Holds the stage before the latest transition so CheckTransition can pass the previous
        /// stage to the animation; CurrentStage reads the day count instead.
        /// </summary>
        private static CatStage _currentStage;
        /// <summary>
        /// Last stage seen, persisted as "growth_stage"; CheckTransition fires only when the
        /// computed stage differs from it.
        /// </summary>
        private static CatStage _lastChecked;
        private static bool _loaded;

        public static CatStage CurrentStage
        {
            // Recomputed from the day count on every read, defaulting to day 1 (Kitten) when
            // Program.days is null.
            get { Load(); return StageForDay(Program.days?.day ?? 1); }
        }

        public static string StageEmoji
        {
            get
            {
                switch (CurrentStage)
                {
                    case CatStage.Kitten:  return "🐱";
                    case CatStage.Growing: return "😺";
                    case CatStage.Adult:   return "😸";
                    case CatStage.Veteran: return "🌟";
                    default: return "😺";
                }
            }
        }

        public static string StageName
        {
            get { return LocManager.Get("stage_name_" + CurrentStage.ToString().ToLower()); }
        }

        private static CatStage StageForDay(int day)
        {
            // Ranges: up to 30 Kitten, 31–100 Growing, 101–365 Adult, 366 and above Veteran; zero
            // or negative days also give Kitten.
            if (day <= 30) return CatStage.Kitten;
            if (day <= 100) return CatStage.Growing;
            if (day <= 365) return CatStage.Adult;
            return CatStage.Veteran;
        }

        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;

            string s = MarkerManager.Get("growth_stage");
            CatStage loaded;
            // A stored stage wins over the day count, so a day that moved past a boundary while
            // the program was closed still produces a transition.
            if (!string.IsNullOrEmpty(s) && Enum.TryParse(s, out loaded))
            {
                _currentStage = loaded;
                _lastChecked = loaded;
            }
            else
            {
                // With no stored stage, the current stage is saved as the baseline, so the first
                // run never plays a transition.
                _currentStage = StageForDay(Program.days?.day ?? 1);
                _lastChecked = _currentStage;
                MarkerManager.Set("growth_stage", _currentStage.ToString());
            }
        }

        public static bool CheckTransition()
        {
            Load();
            CatStage stage = StageForDay(Program.days?.day ?? 1);
            // Example: stored Kitten and day 31 gives Growing, a mismatch, so the transition runs
            // and this returns true.
            if (stage == _lastChecked) return false;

            _lastChecked = stage;
            CatStage prev = _currentStage;
            _currentStage = stage;
            // Saving the new stage before the animation and rewards stops a second call from
            // paying out again.
            MarkerManager.Set("growth_stage", stage.ToString());

            PhotoAlbum.Snap("stage_" + stage.ToString().ToLower());

            // Only the reached stage is rewarded: jumping from Kitten straight to day 400 unlocks
            // stage_veteran and stage_all but not stage_growing or stage_adult.
            switch (stage)
            {
                case CatStage.Growing:  Program.achievements?.Unlock("stage_growing"); break;
                case CatStage.Adult:    Program.achievements?.Unlock("stage_adult"); break;
                case CatStage.Veteran:  Program.achievements?.Unlock("stage_veteran"); break;
            }

            if (stage == CatStage.Veteran)
                Program.achievements?.Unlock("stage_all");

            PlayTransitionAnimation(prev, stage);
            return true;
        }

        private static void PlayTransitionAnimation(CatStage from, CatStage to)
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine(LocManager.Get("stage_transition_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Unlike the holiday greeting, an empty list here simply skips the lines and no
            // fallback text is shown.
            string[] lines = LocManager.GetList("stage_transition_" + to.ToString().ToLower());
            if (lines.Length > 0)
            {
                foreach (string line in lines)
                {
                    ConsoleHelper.WriteCat(line);
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(400);
                }
            }

            ConsoleHelper.WriteLine();
            // StageEmoji reads CurrentStage from the same day count, so it matches the stage just
            // reached.
            ConsoleHelper.WriteSuccess(LocManager.Get("stage_transition_done",
                LocManager.Get("stage_name_" + to.ToString().ToLower()), StageEmoji));
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Rewards rise with the stage: Growing 5 affection and 30 coins, Adult 10 and 100 plus
            // 2 items, Veteran 20 and 365 plus 5 items; only the Veteran branch calls save.
            switch (to)
            {
                case CatStage.Growing:
                    Program.haogan.change(5, true);
                    ShopManager.AddCoins(30);
                    break;
                case CatStage.Adult:
                    Program.haogan.change(10, true);
                    ShopManager.AddCoins(100);
                    Program.item?.randomgetitem(2);
                    break;
                case CatStage.Veteran:
                    Program.haogan.change(20, true);
                    Program.haogan.save();
                    ShopManager.AddCoins(365);
                    Program.item?.randomgetitem(5);
                    break;
            }
        }

        public static int GetAffectionBonus(string actionId)
        {
            // Example: a Kitten gets +1 for "pet" or "hug" and 0 for anything else, while a
            // Veteran gets +1 for any action.
            if (CurrentStage == CatStage.Kitten)
            {
                if (actionId == "pet" || actionId == "hug")
                    return 1;
            }
            if (CurrentStage == CatStage.Veteran) return 1;
            return 0;
        }

        /// <summary>
        /// Uses enum order: cooking opens at Growing (day 31) and gardening at Adult (day 101).
        /// </summary>
        public static bool CanCook => CurrentStage >= CatStage.Growing;
        public static bool CanGarden => CurrentStage >= CatStage.Adult;

        public static string GetCatArtKey()
        {
            switch (CurrentStage)
            {
                case CatStage.Kitten:  return "cat_art_kitten";
                case CatStage.Growing: return "cat_art_growing";
                case CatStage.Adult:   return "cat_art_adult";
                case CatStage.Veteran: return "cat_art_veteran";
                // Every defined stage has its own case, so this branch only serves values outside
                // the enum.
                default: return "cat_art_adult";
            }
        }
    }
}
