/*
 * xUnit tests for the mini-games, coin-paid activities, the wandering merchant and the bag, run
 * through Game.Run with scripted console answers. Because game outcomes are random, PlayBoth
 * replays one game until it has seen both a win and a loss. It checks the reward on the win and
 * checks that nothing changed on the loss. The constructor resets the fortune and clears the bag
 * and merchant markers before each test, and tops up actions so no test ends the day.
 */
using System;
using Xunit;

namespace 猫娘.Tests
{
    public class GamesTests
    {
        public GamesTests()
        {
            Game.FreshDay();
            // The fortune is reset to -1 before each test, so the reward checks below start from
            // an unset day fortune.
            Program.SetFortune(-1);
            MarkerManager.Remove("bag_slots");
            MarkerManager.Remove("merchant_stay");
            // once: lets the "game" quests pay out, so their coins don't mix in below
            if (!_warm) for (int i = 0; i < 10; i++) Game.Run(LocManager.Get("cmd_game"), "9\n");
            _warm = true;
            Game.FreshDay();
        }
        /// <summary>
        /// Static, so the warm-up happens once for the whole test run.
        /// </summary>
        static bool _warm;

        /// <summary>
        /// Fails the test when the lookup returns the key itself unchanged, so the key must exist
        /// in the table.
        /// </summary>
        static string L(string key, params object[] a) { string s = LocManager.Get(key, a); Assert.NotEqual(key, s); return s; }
        /// <summary>
        /// These read live values, so each use sees the current state.
        /// </summary>
        static int Act => Program.days.get_available_action();
        static int Aff => Program.haogan.get();
        static int Coins => ShopManager.GetCoins();
        static int Q(int id) => item.quantity[id];

        // plays until both the win and the lose line were seen
        static void PlayBoth(string stdin, string win, string lose, Action<int> onWin)
        {
            bool w = false, l = false;
            // Up to 300 plays, each after a refill; every play must cost exactly one action.
            for (int i = 0; i < 300 && !(w && l); i++)
            {
                Game.FreshDay();
                int aff = Aff, coins = Coins, act = Act;
                string o = Game.Run(LocManager.Get("cmd_game"), stdin);
                Assert.Equal(act - 1, Act);
                // A game pays either affection or coins, so their summed change is the reward.
                if (o.Contains(win)) { w = true; onWin(Aff - aff + Coins - coins); }
                else if (o.Contains(lose)) { l = true; Assert.Equal(aff, Aff); Assert.Equal(coins, Coins); }
            }
            // Fails if 300 plays never produced both outcomes.
            Assert.True(w && l);
        }

        [Fact]
        public void GuessGameWonAndLost()
        {
            Program.haogan.value(0);
            // Picks guessing, then guesses 1, 2 and 3. This wins when the secret is one of those
            // and loses otherwise, for a reward of 3. The lose text is matched with an empty
            // secret and the exclamation mark trimmed, so any secret fits.
            PlayBoth("1\n1\n2\n3\n", L("game_win_aff", 3), L("guess_lose", "").Trim('！'), d => Assert.Equal(3, d));
        }

        [Fact]
        public void RockPaperScissorsWonAndLostWithTheCatsHandShown()
        {
            // Picks rock-paper-scissors and plays rock; a win pays 5 coins.
            PlayBoth("2\n1\n", L("game_win_coin", 5), L("rps_lose"), d => Assert.Equal(5, d));
            // Every play must show the cat's hand.
            Assert.Contains(L("rps_cat", "").TrimEnd('！'), Game.Run(LocManager.Get("cmd_game"), "2\n1\n"));
        }

        [Fact]
        public void LuckyDayDoublesTheReward()
        {
            // With fortune 8 set, a win must pay 10 coins instead of 5.
            Program.SetFortune(8);
            PlayBoth("2\n1\n", L("game_win_coin", 10), L("rps_lose"), d => Assert.Equal(10, d));
        }

        [Fact]
        public void BadChoiceOrAnswerIsToldAndCostsNothingMore()
        {
            // Three bad inputs each cost one action, but change nothing else.
            int aff = Aff, coins = Coins, act = Act;
            Assert.Contains(L("game_bad_choice"), Game.Run(LocManager.Get("cmd_game"), "9\n"));
            Assert.Contains(L("game_bad_answer"), Game.Run(LocManager.Get("cmd_game"), "2\nx\n"));
            // 11 is outside the guessing range of 1..10.
            Assert.Contains(L("game_bad_answer"), Game.Run(LocManager.Get("cmd_game"), "1\n11\n"));
            Assert.Equal(act - 3, Act);
            Assert.Equal(aff, Aff); Assert.Equal(coins, Coins);
        }

        [Fact]
        public void FishingByCommandAndOnAFishDay()
        {
            // 30 slots so neither fish kind is refused.
            MarkerManager.Set("bag_slots", "30");
            int f = Q(0) + Q(10), act = Act;
            // The Chinese and English fishing commands both work. An ordinary day catches one
            // fish, item 0 or 10, for one action.
            string o = Game.Run("钓鱼");
            Assert.Equal(f + 1, Q(0) + Q(10));
            Assert.Equal(act - 1, Act);
            Assert.Contains(L("fish_cast"), o);
            // With fortune 6 the fishing-day line appears and the catch is 2, taking the total to
            // f + 3.
            Program.SetFortune(6);
            o = Game.Run("fishing");
            Assert.Equal(f + 3, Q(0) + Q(10));
            Assert.Contains(L("fish_day"), o);
            // Menu choice 3 fishes too, still on the fishing day, so the total reaches f + 5.
            Assert.Contains(L("game_menu").Substring(0, 8), Game.Run(LocManager.Get("cmd_game"), "3\n"));
            Assert.Equal(f + 5, Q(0) + Q(10));
        }

        [Fact]
        public void JueTwiceCountGrowsAndIsKept()
        {
            // Two pranks from 50 affection end at 46, so each costs 2 affection and one action.
            Program.haogan.value(50);
            int act = Act;
            string a = Game.Run(LocManager.Get("cmd_jue"));
            // The count after the first prank is read from the save; the second must show and
            // store one more.
            int n = int.Parse(SaveHelper.LoadEncrypted(Constants.PrankCountFile));
            Assert.Contains(L("jue_count", n, 2), a);
            string b = Game.Run(LocManager.Get("cmd_jue"));
            Assert.Contains(L("jue_count", n + 1, 2), b);
            Assert.Equal("" + (n + 1), SaveHelper.LoadEncrypted(Constants.PrankCountFile));
            Assert.Equal(46, Aff);
            Assert.Equal(act - 2, Act);
        }

        [Theory]
        [InlineData("cmd_gacha", "gacha_nocoin", 10)]
        [InlineData("cmd_feast", "feast_nocoin", 30)]
        [InlineData("cmd_wish", "wish_nocoin", 5)]
        [InlineData("cmd_tease", "coin_need", 5)]
        [InlineData("cmd_theater", "coin_need", 20)]
        [InlineData("cmd_treasure", "coin_need", 15)]
        public void CoinActivitiesWithAndWithoutCoins(string cmd, string noCoin, int price)
        {
            // One coin short: the refusal names the price, and coins and actions are left
            // unchanged.
            ShopManager.SetCoins(price - 1);
            int act = Act;
            Assert.Contains(L(noCoin, price), Game.Run(LocManager.Get(cmd)));
            Assert.Equal(price - 1, Coins); Assert.Equal(act, Act);
            // With exactly the price, the activity runs and spends at least one action.
            ShopManager.SetCoins(price);
            string o = Game.Run(LocManager.Get(cmd));
            Assert.DoesNotContain(L(noCoin, price), o);
            Assert.True(Act < act);
            // Guards against list key names appearing in the output.
            Assert.DoesNotContain("_lines", o); Assert.DoesNotContain("_scenes", o);
        }

        [Fact]
        public void MerchantAbsentPresentBuysAndLeaves()
        {
            // No stay marker, so the merchant is away.
            Assert.Contains(L("merchant_away"), Game.Run("商人"));
            // A stay of 6 lists all five goods.
            MarkerManager.Set("merchant_stay", "6");
            MarkerManager.Set("bag_slots", "30");
            string o = Game.Run("merchant");
            for (int i = 1; i <= 5; i++) Assert.Contains(L("merchant_good_" + i), o);
            string buy = LocManager.Get("cmd_buy") + " ";
            ShopManager.SetCoins(10);
            // With 10 coins, buying good 1 changes nothing: coins stay at 10 and the stay at 6.
            Game.Run(buy + "1");
            Assert.Equal(10, Coins); Assert.Equal(6, MarkerManager.GetInt("merchant_stay"));

            Program.haogan.value(100);
            Program.haogan.change(0, true); // pays the affection quests now, not amid the buys
            ShopManager.SetCoins(1000);
            // The 10 is the default when the bag_slots marker is absent.
            int salmon = Q(10), act = Act, slots = MarkerManager.GetInt("bag_slots", 10);
            // Each good has its own effect: 2 salmon, 3 actions, affection from 100 to 110, a
            // lucky day, and 3 more slots.
            Game.Run(buy + "1"); Assert.Equal(salmon + 2, Q(10));
            Game.Run(buy + "2"); Assert.Equal(act + 3, Act);
            Game.Run(buy + "3"); Assert.Equal(110, Aff);
            Game.Run(buy + "4"); Assert.True(Program.IsLuckyDay());
            Game.Run(buy + "5"); Assert.Equal(slots + 3, MarkerManager.GetInt("bag_slots"));
            // The five goods together cost 165. Each purchase cuts the stay by one, from 6 down to
            // 1.
            Assert.Equal(1000 - 165, Coins);
            Assert.Equal(1, MarkerManager.GetInt("merchant_stay"));

            // beyond 5: the regular shop's item
            int q6 = Q(6);
            // A number above 5 buys the regular shop's item 6, and the merchant stays.
            Game.Run(buy + "6");
            Assert.Equal(q6 + 1, Q(6)); Assert.True(WanderingMerchant.IsHere);

            // The next merchant purchase at a stay of 1 makes it leave and removes the marker.
            Assert.Contains(L("merchant_leave"), Game.Run(buy + "2"));
            Assert.False(MarkerManager.Has("merchant_stay"));
            Assert.Contains(L("merchant_away"), Game.Run("商人"));
        }

        [Fact]
        public void BagShowsSlotsAndUpgrades()
        {
            // Without the marker the bag shows 10 slots.
            Assert.Contains("/10", Game.Run("背包"));
            // The upgrade costs 50, so 49 is refused, showing both numbers, and kept.
            ShopManager.SetCoins(49);
            Assert.Contains(L("bag_no_coin", 50, 49), Game.Run(LocManager.Get("cmd_buy") + " bag"));
            Assert.Equal(49, Coins);
            // The two upgrades together spend exactly 130 and take the bag from 10 to 25 slots.
            ShopManager.SetCoins(130);
            Game.Run(LocManager.Get("cmd_buy") + " bag");
            Game.Run(LocManager.Get("cmd_buy") + " case");
            Assert.Equal(25, MarkerManager.GetInt("bag_slots"));
            Assert.Equal(0, Coins);
            Assert.Contains("/25", Game.Run("bag"));
        }

        [Fact]
        public void FullBagRefusesANewKindAndKeepsTheCoins()
        {
            string buy = LocManager.Get("cmd_buy") + " ";
            ShopManager.SetCoins(1000);
            MarkerManager.Set("bag_slots", "30");
            // Buys item 1 first, so it is a kind already held.
            Game.Run(buy + "1");
            // Zeroed so that item 15 is a new kind.
            item.quantity[15] = 0;
            int used = 0, q1 = Q(1), coins = Coins;
            // Slots are set to the number of kinds held, so the bag is exactly full.
            foreach (int q in item.quantity) if (q > 0) used++;
            MarkerManager.Set("bag_slots", used.ToString());
            // The new kind is refused, and the coins taken for it are refunded.
            Assert.Contains(L("bag_full", item.name[15]), Game.Run(buy + "15"));
            Assert.Equal(0, Q(15)); Assert.Equal(coins, Coins);
            // A kind already held is still accepted in a full bag.
            Game.Run(buy + "1");
            Assert.Equal(q1 + 1, Q(1));
        }
    }
}
