/*
 * xUnit tests that drive the whole program through the Game helper, typing commands and asserting
 * on captured console text and on the state they leave in memory and on disk. Expected texts are
 * built from the same localisation keys the program uses, so the checks follow the table's
 * wording. The tests share one started game and its save folder, so each test sets the values it
 * depends on first. The last test scans the source folder for literal keys missing from the
 * Chinese table.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace 猫娘.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts with actions topped up and 40
        /// bag slots, which keeps bag limits out of the way.
        /// </summary>
        public CoreTests() { Game.FreshDay(); MarkerManager.Set("bag_slots", "40"); }

        /// <summary>
        /// Formats a localised text with arguments, the way the program itself would.
        /// </summary>
        static string L(string key, params object[] args) { return LocManager.Get(key, args); }

        [Fact]
        public void StartShowsBannerReminderAndTheFortuneOnceADay()
        {
            // ShowWelcome is called by name through reflection; its first three output lines must
            // form a box.
            string o = Game.Capture(() => Game.Call("ShowWelcome"));
            string[] lines = o.Split('\n');
            Assert.StartsWith("╔", lines[0]);
            Assert.StartsWith("║", lines[1]);
            Assert.StartsWith("╚", lines[2]);
            Assert.Contains(L("cmd_sign"), o);
            // Removing the once-a-day marker makes the first call show the fortune; the second
            // call the same day must print nothing.
            MarkerManager.Remove("daily_daily_fortune");
            Assert.Contains(L("fortune_title"), Game.Capture(() => Game.Call("ShowDailyFortune")));
            Assert.Equal("", Game.Capture(() => Game.Call("ShowDailyFortune")));
        }

        [Fact]
        public void SignInCountsStreaksAndRefusesASecondTimeToday()
        {
            // Setup: 5 sign-ins, the last one yesterday, and a streak of 6. Signing in must give a
            // streak of 7 and a count of 6, and unlock the seven-day achievement.
            SaveHelper.WriteAllText(Constants.RegisterFile, "5");
            SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.AddDays(-1).ToString());
            SaveHelper.WriteAllText(Constants.StreakFile, "6");
            string o = Game.Run(L("cmd_sign"));
            Assert.Contains(L("sign_streak7", 7), o);
            Assert.Equal("6", SaveHelper.ReadFirstLine(Constants.RegisterFile));
            Assert.Contains(L("ach_name_streak_7"), o);
            // A second sign-in on the same day is refused, naming the default caller.
            Assert.Contains(L("sign_fail", L("sys_nya_default_caller")), Game.Run(L("cmd_sign")));
            // The nya reg command reports the stored count of 6.
            Assert.Contains("6", Game.Run("nya reg"));
            // a two-day gap starts the streak again
            SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.AddDays(-2).ToString());
            // Last sign-in two days ago, so this sign-in must reset the streak to 1.
            Game.Run(L("cmd_sign"));
            Assert.Equal("1", SaveHelper.ReadFirstLine(Constants.StreakFile));
        }

        [Fact]
        public void InteractionsRaiseAffectionAndSpendActions()
        {
            // Starts from a known affection of 100.
            Program.haogan.value(100);
            foreach (string cmd in new[] { "cmd_pet", "cmd_hug", "cmd_joke", "cmd_chat", "cmd_whine" })
            {
                // Each interaction must print something, raise affection and spend exactly one
                // action.
                int aff = Program.haogan.get(), act = Program.days.get_available_action();
                Assert.NotEqual("", Game.Run(L(cmd)));
                Assert.True(Program.haogan.get() > aff, cmd);
                Assert.Equal(act - 1, Program.days.get_available_action());
            }
            // Teasing costs 5: with 5 coins the first tease leaves 0, and the second is refused
            // with a need-5 message.
            ShopManager.SetCoins(5);
            Game.Run(L("cmd_tease"));
            Assert.Equal(0, ShopManager.GetCoins());
            Assert.Contains(L("coin_need", 5), Game.Run(L("cmd_tease")));
        }

        [Fact]
        public void ItemsAreListedUsedFedAndChecked()
        {
            Program.haogan.value(100);
            // Sets two of item 1 in memory without saving.
            Program.item.setitemquantity(1, 2);
            Assert.Contains("[1] " + L("item_name_1"), Game.Run(L("cmd_itemlist")));
            int aff = Program.haogan.get();
            // Using item 1 once must add 5 affection.
            Game.Run(L("cmd_useitem") + " 1");
            Assert.Equal(aff + 5, Program.haogan.get());
            // Feeding with no id asks for one, answered by 1 on stdin, which uses the second unit.
            Game.Run(L("cmd_feed"), "1\n");
            Assert.Equal(0, item.quantity[1]);
            Assert.Contains(L("item_not_enough", L("item_name_1"), 0), Game.Run(L("cmd_feed") + " 1"));
            Assert.Contains(L("item_bad_id", 99), Game.Run(L("cmd_useitem") + " 99"));
            // A non-numeric answer to the prompt gives the use-failed message with the master's
            // name.
            Assert.Contains(L("ui_use_fail", Program.master), Game.Run(L("cmd_useitem"), "abc\n"));
            // 17 gives two actions back; 19 three, and lowers affection by 5
            Program.item.getitem(19, 1);
            // Item 19 must return 3 actions and lower affection by 5, floored at 0 by the Math.Max
            // below.
            int act = Program.days.get_available_action();
            aff = Program.haogan.get();
            Game.Run(L("cmd_useitem") + " 19");
            Assert.Equal(act + 3, Program.days.get_available_action());
            Assert.Equal(Math.Max(0, aff - 5), Program.haogan.get());
        }

        [Fact]
        public void ShopSellsOnlyWithEnoughCoinsAndAValidOrder()
        {
            // The shop listing must reach the last priced item, id 19.
            Assert.Contains(L("item_name_19"), Game.Run(L("cmd_shop")));
            // With 12 coins, two of item 0 at 5 each cost 10 and add 2 to its count.
            ShopManager.SetCoins(12);
            int had = item.quantity[0];
            Assert.Contains(L("shop_buy_ok", L("item_name_0") + " x2", 10), Game.Run(L("cmd_buy") + " 0 2"));
            Assert.Equal(had + 2, item.quantity[0]);
            // With 2 coins, one item 0 at 5 is refused.
            ShopManager.SetCoins(2);
            Assert.Contains(L("shop_no_coin"), Game.Run(L("cmd_buy") + " 0 1"));
            // Id 20 is one past the 20-entry price table; a quantity of 0 is rejected as well.
            Assert.Contains(L("sys_bad_item_id"), Game.Run(L("cmd_buy") + " 20"));
            Assert.Contains(L("shop_bad_qty"), Game.Run(L("cmd_buy") + " 0 0"));
            // A failed SpendCoins leaves the balance at 2.
            Assert.False(ShopManager.SpendCoins(3));
            Assert.Equal(2, ShopManager.GetCoins());
        }

        [Fact]
        public void SmallCommandsAnswer()
        {
            // Smoke checks that each small command answers with its expected text.
            Assert.Contains(L("ui_hello"), Game.Run(L("cmd_imback")));
            Assert.Contains(L("ui_bye"), Game.Run(L("cmd_bye")));
            Assert.Contains(L("task_title"), Game.Run(L("cmd_task")));
            Assert.Contains(L("status_achieve"), Game.Run(L("cmd_status")));
            Assert.Contains(L("ach_title", Program.achievements.UnlockedCount, Program.achievements.TotalCount), Game.Run(L("cmd_achievement")));
            Assert.Contains("1.0.0.0", Game.Run(L("cmd_version")));
            Assert.Contains(L("ui_unknown_cmd"), Game.Run("喵呜呜"));
            Assert.Contains(L("ui_unknown_cmd"), Game.Run("nya what"));
            // Echo with a repeat of 2 is accepted; 11 exceeds the limit.
            Assert.Contains("hi" + L("sys_nya_echo_suffix"), Game.Run("nya echo hi -r 2"));
            Assert.Contains(L("sys_nya_echo_limit"), Game.Run("nya echo hi -r 11"));
            Assert.Contains(L("nya_bad_number"), Game.Run("nya value x"));
            // An affection of 1200 is clamped to Constants.MaxAffection.
            Game.Run("nya value 1200");
            Assert.Equal(Constants.MaxAffection, Program.haogan.get());
            Assert.Contains(L("ui_save_ok"), Game.Run("nya save"));
            // After nya call, nya nya must use the new form of address.
            Game.Run("nya call 小明");
            Assert.Contains(L("ui_nya_nya_call", "小明"), Game.Run("nya nya"));
            Game.Run("nya name 小花");
            Assert.Equal("小花", Program.name);
            Game.Run(L("cmd_clear"));
        }

        [Fact]
        public void ANewStartFindsEverythingAsItWasLeft()
        {
            // Stores affection, coins, an item and the day, then reruns InitData to check
            // everything reloads and the launch counter rises by one.
            Game.Run("nya value 321");
            ShopManager.SetCoins(77);
            Program.item.getitem(6, 1);
            Program.item.saveitemquantity();
            Program.days.save();
            int six = item.quantity[6], day = Program.days.day, act = Program.days.get_available_action();
            int launches = MarkerManager.GetInt("cnt_launch");
            // As in Game.Start, win7 is set around InitData so the updater is not fetched.
            Game.SetField("win7", true);
            Game.Capture(() => Game.Call("InitData"));
            Game.SetField("win7", false);
            // Mutes the chatter timer again after the reload.
            Program.haogan.speak(false);
            Assert.Equal(321, Program.haogan.get());
            Assert.Equal(77, ShopManager.GetCoins());
            Assert.Equal(six, item.quantity[6]);
            Assert.Equal(day, Program.days.day);
            Assert.Equal(act, Program.days.get_available_action());
            Assert.Equal(launches + 1, MarkerManager.GetInt("cnt_launch"));
        }

        [Fact]
        public void TheDayEndsWhenItsActionsAreSpent()
        {
            int day = Program.days.day;
            // Leaves one action, which the pet command spends.
            Program.days.change_action(Program.days.get_available_action() - 1);
            Game.Run(L("cmd_pet"));
            // The day must advance by one and refill to MaxAction plus the decor bonus.
            Program.days.CheckDayEnd();
            Assert.Equal(day, Program.days.day - 1);
            Assert.Equal(Constants.MaxAction + RoomDecor.DailyActionBonus, Program.days.get_available_action());
        }

        [Fact]
        public void EncryptedSavesRoundTripAndBadDataLoadsAsNull()
        {
            // Text must survive an encrypted round trip without appearing in plain form in the
            // file.
            SaveHelper.SaveEncrypted("save/t.nyasave", "喵 1|2");
            Assert.Equal("喵 1|2", SaveHelper.LoadEncrypted("save/t.nyasave"));
            Assert.DoesNotContain("喵", SaveHelper.ReadAllText("save/t.nyasave"));
            // A plain-text file must load as null.
            SaveHelper.WriteAllText("save/t.nyasave", "not a save");
            Assert.Null(SaveHelper.LoadEncrypted("save/t.nyasave"));
            // A string that is not valid ciphertext makes Decrypt throw CryptoHelpException, and a
            // missing file loads as null.
            Assert.Throws<CryptoHelpException>(() => SaveHelper.Decrypt("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="));
            Assert.Null(SaveHelper.LoadEncrypted("save/none.nyasave"));
        }

        [Fact]
        public void EveryLiteralKeyOfSrcIsInTheZhTable()
        {
            // Walks up from the test binary folder to the first folder that holds src/Program.cs.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Program.cs"))) dir = Path.GetDirectoryName(dir);
            var zh = File.ReadAllText(Path.Combine(dir, "src", "lang", "zh.csv"));
            // Collects the first string-literal argument of every LocManager.Get, GetList or lm
            // call. A key ending in an underscore is a prefix completed at runtime, as with
            // "item_name_" + i, and is skipped. Every other key must start a line of zh.csv,
            // followed by a comma.
            foreach (string f in Directory.GetFiles(Path.Combine(dir, "src"), "*.cs"))
                foreach (Match m in Regex.Matches(File.ReadAllText(f), "(?:LocManager\\.Get(?:List)?|lm)\\(\"([A-Za-z0-9_]+)\""))
                    if (!m.Groups[1].Value.EndsWith("_"))
                        Assert.True(Regex.IsMatch(zh, "(?m)^" + m.Groups[1].Value + ","), m.Groups[1].Value + " in " + Path.GetFileName(f));
        }
    }
}
