/*
 * Small day-to-day systems for the cat, each keeping its state in MarkerManager markers: a 0–4
 * mood that rises on varied interactions and falls on repeats, the season from the current month,
 * a photo album of first-time moments, random and daily events, text-triggered easter eggs, and a
 * yearly birthday. Most display text comes from LocManager keys, with {0} replaced by
 * Program.master. Several checks use MarkerManager.CheckDaily so they fire at most once per
 * calendar day.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    public enum Season { Spring, Summer, Autumn, Winter }

    public enum CatMood { Strange, Normal, Happy, Suki, Love }

    /// <summary>
    /// 心情：0 生闷气 .. 4 最开心，存在标记 mood；同一互动连做三次会腻。
    /// </summary>
    public static class MoodSystem
    {
        private static readonly string[] Emojis = { "😾", "😒", "😺", "😸", "😻" };
        private static readonly string[] Names = { "sulk", "bored", "normal", "happy", "best" };

        /// <summary>
        /// Mood defaults to 2 when the marker is missing or not a number, and it is clamped. An
        /// out-of-range stored value therefore still maps to a valid index into Emojis and Names.
        /// </summary>
        private static int Level => Math.Max(0, Math.Min(4, MarkerManager.GetInt("mood", 2)));

        public static string Emoji => Emojis[Level];
        public static string MoodName => LocManager.Get("mood_" + Names[Level]);

        // 原因：标记 mood_reason 存键，mood_action 存互动
        public static string Reason
        {
            get
            {
                string key = MarkerManager.Get("mood_reason");
                if (string.IsNullOrEmpty(key)) return "";
                // The reason text is formatted with the localized name of the last interaction,
                // looked up as cmd_<action>.
                return LocManager.Get(key, LocManager.Get("cmd_" + MarkerManager.Get("mood_action")));
            }
        }

        public static int GetAffectionModifier()
        {
            // Level 3 or 4, or a good mood reported by Program, gives +1. Only level 0 gives -1;
            // levels 1 and 2 give 0.
            if (Level >= 3 || Program.IsGoodMood()) return 1;
            if (Level == 0) return -1;
            return 0;
        }

        public static void OnInteraction(string action) { OnInteraction(action, false); }

        // comfort（暖心汤）直接最开心
        public static void OnInteraction(string action, bool comfort)
        {
            // Counts consecutive repeats of the same action; a different action resets the count
            // to 1.
            int repeat = MarkerManager.Get("mood_action") == action ? MarkerManager.GetInt("mood_repeat") + 1 : 1;
            MarkerManager.Set("mood_action", action);
            MarkerManager.Set("mood_repeat", repeat.ToString());
            // Comfort still updates the repeat counters above, so a comfort action counts toward
            // the next repeat check.
            if (comfort) { Set(4, "mood_reason_comfort"); return; }
            // Example from level 2: pet, pet raises the mood to 3 then 4. A third pet in a row
            // lowers it to 3, and each further pet keeps lowering it until it is clamped at 0.
            if (repeat >= 3) Set(Level - 1, "mood_reason_bored");
            else Set(Level + 1, "mood_reason_happy");
        }

        private static void Set(int level, string reason)
        {
            // Clamping here lets callers pass Level ± 1 without their own bounds checks.
            MarkerManager.Set("mood", Math.Max(0, Math.Min(4, level)).ToString());
            MarkerManager.Set("mood_reason", reason);
        }
    }

    /// <summary>
    /// The month is shifted so that March becomes 0: (3+9)%12/3 = 0 Spring, (12+9)%12/3 = 3 Winter,
    /// (2+9)%12/3 = 3 Winter. The enum must keep the order Spring, Summer, Autumn, Winter for this
    /// cast.
    /// </summary>
    public static class SeasonSystem
    {
        // 3-5 春，6-8 夏，9-11 秋，12-2 冬
        public static Season CurrentSeason => (Season)((DateTime.Now.Month + 9) % 12 / 3);

        public static void Display()
        {
            ConsoleHelper.WriteColored(LocManager.Get("status_season"), ConsoleColor.White);
            // The key is season_ plus the lower-cased enum name, e.g. season_winter.
            ConsoleHelper.WriteColoredLine(LocManager.Get("season_" + CurrentSeason.ToString().ToLower()), ConsoleColor.Green);
        }
    }

    /// <summary>
    /// 相册：每个瞬间第一次的日期存在标记 photo_&lt;id&gt;。
    /// </summary>
    public static class PhotoAlbum
    {
        private static readonly string[] Ids =
        {
            "first_run", "first_pet", "first_hug", "first_chat", "first_joke", "first_game", "first_sign",
            "first_travel", "all_places", "first_visitor",
            "holiday_newyear", "holiday_valentine", "holiday_catday", "holiday_spring_fest",
            "holiday_tanabata", "holiday_midautumn", "holiday_halloween", "holiday_christmas",
            "stage_growing", "stage_adult", "stage_veteran",
        };

        public static void Snap(string id)
        {
            // Only the first occurrence is recorded; later calls keep the original date and print
            // nothing.
            if (MarkerManager.Has("photo_" + id)) return;
            MarkerManager.Set("photo_" + id, DateTime.Now.ToString("yyyy-MM-dd"));
            ConsoleHelper.WriteSuccess(LocManager.Get("photo_snap", LocManager.Get("photo_" + id)));
        }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("photo_title"), ConsoleColor.Magenta);
            int n = 0;
            foreach (string id in Ids)
            {
                string date = MarkerManager.Get("photo_" + id);
                // Moments not yet snapped have no marker and are skipped. Markers for ids not in
                // Ids are never shown or counted.
                if (date == null) continue;
                n++;
                ConsoleHelper.WriteColoredLine("  📷 " + date + "  " + LocManager.Get("photo_" + id), ConsoleColor.White);
            }
            if (n == 0) ConsoleHelper.WriteSystem(LocManager.Get("photo_empty"));
            // The total counts only the ids listed in Ids.
            ConsoleHelper.WriteSystem(LocManager.Get("photo_count", n, Ids.Length));
            ConsoleHelper.WriteLine();
        }
    }

    public static class RandomEvents
    {
        private static readonly string[] Types = { "hungry", "play", "approach", "lap", "gift", "future", "draw", "sing", "dance", "clean", "magic", "story" };
        private static readonly List<string> _pool = new List<string>();
        private static readonly Random _rand = new Random();

        // 互动事件池 "type|message"
        public static void Initialize()
        {
            _pool.Clear();
            // Messages are fetched from LocManager at this moment, so the pool holds the texts of
            // the language loaded when Initialize ran.
            foreach (string t in Types) _pool.Add(t + "|" + LocManager.Get("event_" + t + "_msg"));
        }

        // 计时线程取一个事件
        internal static string Next()
        {
            // The lock on _rand serializes the timer thread's use of the shared Random and the
            // lazy pool fill.
            lock (_rand)
            {
                if (_pool.Count == 0) Initialize();
                // Returns the whole "type|message" entry with the master's name filled in.
                return _pool[_rand.Next(_pool.Count)].Replace("{0}", Program.master);
            }
        }

        // 每个日历日一次：金币、道具、流浪商人或什么都没有
        public static void TriggerDailyEvent()
        {
            // The daily mark is set before the roll, so a day whose roll yields nothing still
            // counts as used.
            if (!MarkerManager.CheckDaily("random_event")) return;
            // A roll of 0–29 gives coins, 30–54 an item, and 55–64 the merchant if none is
            // present. Everything else gives nothing, including 55–64 while the merchant stays.
            int roll = _rand.Next(100);
            if (roll < 30)
            {
                // The upper bound of Random.Next is exclusive, so coins range from 5 to 20.
                int coins = _rand.Next(5, 21);
                ShopManager.AddCoins(coins);
                ConsoleHelper.WriteCat(LocManager.Get("daily_event_coins", coins));
            }
            else if (roll < 55)
            {
                ConsoleHelper.WriteCat(LocManager.Get("daily_event_item"));
                Program.item.randomgetitem(1);
            }
            else if (roll < 65 && !MarkerManager.Has("merchant_stay"))
            {
                // 商人类读取 merchant_stay（剩余购买次数）
                MarkerManager.Set("merchant_stay", "3");
                ConsoleHelper.WriteSystem(LocManager.Get("daily_event_merchant"));
            }
            else return;
            // Only reached when something happened, so an empty day prints no blank line.
            ConsoleHelper.WriteLine();
        }

        // 零点到天亮之间，每晚提醒一次去睡觉
        public static void CheckLateNight()
        {
            // The hour test runs first, so outside 0:00–4:59 the late_night daily mark is not
            // consumed. A check at 23:00 leaves the reminder free to fire after midnight.
            if (DateTime.Now.Hour >= 5 || !MarkerManager.CheckDaily("late_night")) return;
            string[] lines = LocManager.GetList("late_night_lines");
            ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)].Replace("{0}", Program.master));
            ConsoleHelper.WriteLine();
        }
    }

    public static class EasterEggs
    {
        // 暗号 → 回答的键
        private static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            ["上上下下左右左右ba"] = "egg_konami",
            ["xyzzy"] = "egg_xyzzy",
            ["猫猫最可爱"] = "egg_cute",
        };

        public static bool TryTrigger(string input)
        {
            string key;
            // Input is trimmed and lower-cased with the invariant culture, so keys in Words must
            // be lower-case to match. For example, " XYZZY " triggers egg_xyzzy.
            if (input == null || !Words.TryGetValue(input.Trim().ToLowerInvariant(), out key)) return false;
            ConsoleHelper.WriteCat(LocManager.Get(key, Program.master));
            ConsoleHelper.WriteLine();
            return true;
        }

        // 特别的日子（表里有 egg_date_MMdd 的）说一句，当天一次
        public static void CheckDateEasterEgg() { CheckDate(DateTime.Now); }

        private static void CheckDate(DateTime d)
        {
            string key = "egg_date_" + d.ToString("MMdd");
            string text = LocManager.Get(key);
            // LocManager.Get returns the key itself when no text exists, which marks an ordinary
            // date. Checking that first keeps the date_egg daily mark unused on such days.
            if (text == key || !MarkerManager.CheckDaily("date_egg")) return;
            ConsoleHelper.WriteCat(text.Replace("{0}", Program.master));
            ConsoleHelper.WriteLine();
        }
    }

    /// <summary>
    /// 猫娘的生日 = 第一次启动的日期（标记 cat_birthday），每年那天庆祝一次。
    /// </summary>
    public static class BirthdaySystem
    {
        public static void Trigger()
        {
            DateTime now = DateTime.Now, born;
            // A missing or unparsable marker means first launch: today is stored as the birthday
            // and nothing is celebrated.
            if (!DateTime.TryParse(MarkerManager.Get("cat_birthday"), out born))
            {
                MarkerManager.Set("cat_birthday", now.ToString("yyyy-MM-dd"));
                return;
            }
            // Celebrates only on the same month and day in a year later than the birth year, so
            // the first-launch day itself never counts.
            if (born.Month != now.Month || born.Day != now.Day || born.Year >= now.Year) return;
            string mark = "cat_bday_" + now.Year;
            // The per-year mark cat_bday_<year> makes the celebration happen once even across
            // several launches that day.
            if (MarkerManager.Has(mark)) return;
            MarkerManager.Set(mark, "1");

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            // Age is the difference in years; a cat first launched two years earlier is shown as
            // 2.
            ConsoleHelper.WriteColoredLine(LocManager.Get("bday_title", Program.name, now.Year - born.Year), ConsoleColor.Magenta);
            foreach (string line in LocManager.GetList("bday_lines"))
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.master));
            // Gifts: 5 affection saved at once, 20 coins matching the number in the bday_gift
            // message, and one random item.
            Program.haogan.change(5, true);
            Program.haogan.save();
            ShopManager.AddCoins(20);
            ConsoleHelper.WriteSuccess(LocManager.Get("bday_gift", 20));
            Program.item.randomgetitem(1);
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
        }
    }
}
