/*
 * Tests the world around the cat: the map and travel, scene events and item drops, the garden and
 * cooking by growth stage, visitors, the diary, skills, room decoration and stage transitions. The
 * constructor starts a fresh day with 40 bag slots, no pending event and affection 200, then pays
 * out the affection quests so later affection checks start from that value. EndDay and OnDay move
 * the calendar. Low replaces the private _rand of MapManager or CatDiary so every roll takes its
 * lowest value, and each such test restores the old generator in a finally block. Set writes
 * private static fields so that state is reloaded as after a restart.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace 猫娘.Tests
{
    public class WorldTests
    {
        const BindingFlags S = BindingFlags.NonPublic | BindingFlags.Static;

        // Next always gives its lowest value: every roll "hits"
        class Low : Random
        {
            public override int Next(int max) { return 0; }
            public override int Next(int min, int max) { return min; }
        }

        public WorldTests()
        {
            Game.FreshDay();
            MarkerManager.Set("bag_slots", "40"); // room for every kind the drops bring
            haogan.PendingEvent = null;
            Program.haogan.value(200);
            Game.Capture(() => Program.haogan.change(0, true)); // pays the affection quests now
        }

        static string L(string key, params object[] a) { return LocManager.Get(key, a); }
        static void Set(Type t, string f, object v) { t.GetField(f, S).SetValue(null, v); }

        // spends the day's actions and lets Days end it, as the main loop does
        static string EndDay()
        {
            // Spending every remaining action lets CheckDayEnd close the day; FreshDay then starts
            // the next one, and the day-end output is returned.
            Program.days.change_action(Program.days.get_available_action());
            string o = Game.Capture(() => Program.days.CheckDayEnd());
            Game.FreshDay();
            return o;
        }

        // puts the game on a day without replaying a stage transition
        static void OnDay(int day)
        {
            Program.days.day = day;
            // The transition output is discarded; only the stage it records matters to later
            // steps.
            Game.Capture(() => GrowthStage.CheckTransition());
        }

        static string Go(string place, string stdin = "") { return Game.Run(L("cmd_go") + " " + place, stdin); }

        [Fact]
        public void MapListsPlacesAndLocksFarOnes()
        {
            // At affection 0, far places are listed as locked with their 80 requirement, and nya
            // go with no place also shows the map.
            Program.haogan.value(0);
            string o = Game.Run(L("cmd_travel"));
            Assert.Contains(L("map_title"), o);
            Assert.Contains(L("loc_park_name"), o);
            Assert.Contains(L("map_locked", 80), o);
            Assert.Contains(L("map_title"), Game.Run("nya go"));
        }

        [Fact]
        public void TravelByNameRecordsTheTrip()
        {
            // Starts at home so the park trip is a real move; it costs one action and appends
            // park|day to the encrypted memory file.
            Go(L("loc_home_name"));
            int act = Program.days.get_available_action();
            string o = Go(L("loc_park_name"));
            Assert.Contains(L("map_arrive", L("loc_park_name")), o);
            Assert.Equal("park", MapManager.CurrentLocation);
            Assert.Equal(act - 1, Program.days.get_available_action());
            Assert.Contains("park|" + Program.days.day, SaveHelper.LoadEncrypted(Constants.MemoryFile));
            // already there: no action spent
            Assert.Contains(L("map_already_there"), Go("park"));
            Assert.Equal(act - 1, Program.days.get_available_action());
        }

        [Fact]
        public void TravelByPartAmbiguousUnknownAndLocked()
        {
            // A part of a name that fits one place moves there (商店 gives street). A part that fits
            // two places asks which one: x cancels and 2 picks the second.
            Go(L("loc_home_name"));
            Go("商店");
            Assert.Equal("street", MapManager.CurrentLocation);
            // 园: park and amusement park
            string o = Go("园", "x");
            Assert.Contains(L("map_ambiguous"), o);
            Assert.Contains(L("map_ambiguous_cancel"), o);
            Assert.Equal("street", MapManager.CurrentLocation);
            Go("园", "2");
            Assert.Equal("amusement", MapManager.CurrentLocation);
            Assert.Contains(L("map_unknown"), Go("火星"));
            Program.haogan.value(10);
            // At affection 10, the hot spring is refused with its 80 requirement and the location
            // stays the same.
            Assert.Contains(L("map_need_affection", 80), Go(L("loc_hotspring_name")));
            Assert.Equal("amusement", MapManager.CurrentLocation);
        }

        [Fact]
        public void SceneEventsDropsAndGoingHome()
        {
            var rand = typeof(MapManager).GetField("_rand", S);
            object old = rand.GetValue(null);
            rand.SetValue(null, new Low());
            try
            {
                Go(L("loc_home_name"));
                // every roll hits: an interactive event is queued
                haogan.PendingEvent = null;
                // With every roll hitting, arriving at the park queues the butterfly event; answer
                // 1 gives its positive line and three more affection.
                Game.Run(L("cmd_go") + " park");
                Assert.StartsWith("park_butterfly|", haogan.PendingEvent);
                int aff = Program.haogan.get();
                string ev = Game.Capture(() => Game.Call("HandleInteractiveEvent"), "1");
                Assert.Contains(L("event_park_butterfly_pos", Program.name), ev);
                Assert.Equal(aff + 3, Program.haogan.get());
                // with an event pending: the scenery line, and the trip's drop
                haogan.PendingEvent = "x|y";
                int fish = item.quantity[0];
                string o = Go(L("loc_street_name"));
                Assert.Contains(L("map_found_item", L("item_name_0")), o);
                Assert.Equal(fish + 1, item.quantity[0]);
                o = Game.Run(L("cmd_scene"));
                Assert.Contains(L("ui_now_where", L("loc_street_name")), o);
                Assert.Contains(LocManager.GetList("loc_street_events")[0], o);
                haogan.PendingEvent = null;
                Assert.Contains(L("map_home_msg"), Game.Run(L("cmd_gohome")));
                Assert.Equal("home", MapManager.CurrentLocation);
                // Going home with no event pending queues the home window event.
                Assert.StartsWith("home_window|", haogan.PendingEvent);
            }
            finally { rand.SetValue(null, old); haogan.PendingEvent = null; }
        }

        [Fact]
        public void GardenBeforeAndAfterAdult()
        {
            OnDay(50);
            Assert.Contains(L("garden_locked"), Game.Run("花园"));
            Assert.Contains(L("garden_locked"), Game.Run("种植 0"));
            OnDay(200);
            Assert.Contains(L("garden_hint").Split('\n')[0], Game.Run("garden"));
            Assert.Contains(L("garden_bad_seed"), Game.Run("plant 9"));
            Assert.Contains(L("garden_nothing"), Game.Run("收获 9"));
            // the seed whose bonus season is now
            int seed = new[] { 0, 1, 3, 6 }[(int)SeasonSystem.CurrentSeason];
            // Indexed by the current season like the seed: the grow days, the drop's item slot and
            // its quantity q. A harvest gives 2 * q, so at index 1 it gives 6 of item 0.
            int grow = new[] { 2, 3, 5, 4 }[(int)SeasonSystem.CurrentSeason];
            int drop = new[] { 6, 0, 10, 7 }[(int)SeasonSystem.CurrentSeason];
            int q = new[] { 1, 3, 1, 1 }[(int)SeasonSystem.CurrentSeason];
            string o = Game.Run("种植 " + seed);
            // The plot number is read from the single digit in the planting message's 第 N 块地 text.
            int plot = int.Parse(Regex.Match(o, "第 (\\d) 块地").Groups[1].Value);
            Assert.Contains(L("garden_not_ready", grow), Game.Run("收获 " + plot));
            for (int d = 0; d < grow; d++)
            {
                // Waters and ends a day once for each grow day; only the first two characters of
                // the watered message are matched.
                Assert.Contains(L("garden_watered", 1).Substring(0, 2), Game.Run("浇水"));
                EndDay();
            }
            int had = item.quantity[drop];
            o = Game.Run("harvest " + plot);
            Assert.Equal(had + 2 * q, item.quantity[drop]);
            Assert.Contains(L("garden_empty"), Game.Run("花园"));
        }

        [Fact]
        public void CookingBeforeAndAfterGrowing()
        {
            OnDay(10);
            Assert.Contains(L("cook_locked"), Game.Run("烹饪"));
            OnDay(50);
            Assert.Contains(L("recipe_name_grilled_fish"), Game.Run("cook"));
            Assert.Contains(L("cook_unknown"), Game.Run("cook pizza"));
            Assert.Contains(L("cook_not_discovered"), Game.Run("cook golden_treat"));
            // grilled_fish needs two of item 0. With one, it reports the shortage; with two, it
            // uses both and adds at least 8 affection.
            Program.item.setitemquantity(0, 1);
            Assert.Contains(L("cook_no_ingredients", L("item_name_0"), 2), Game.Run("cook grilled_fish"));
            Program.item.setitemquantity(0, 2);
            int aff = Program.haogan.get();
            string o = Game.Run("烹饪 grilled_fish");
            Assert.Contains(L("cook_success", L("recipe_name_grilled_fish")), o);
            Assert.Equal(0, item.quantity[0]);
            Assert.True(Program.haogan.get() >= aff + 8);
        }

        [Fact]
        public void VisitorArrivesAtDayEnd()
        {
            OnDay(1000);
            while (NpcVisitor.IsVisiting) EndDay();
            string o = "";
            for (int i = 0; i < 400 && !NpcVisitor.IsVisiting; i++) o = EndDay();
            // The visitor's name is taken from the arrival line by filling the message's
            // placeholder with a capture of non-space characters.
            string name = Regex.Match(o, L("visitor_arrived", "(\\S+)")).Groups[1].Value;
            Assert.True(NpcVisitor.IsVisiting);
            o = Game.Run("访客");
            Assert.Contains(name, o);
            Assert.Contains(L("visitor_stays", 3), o);
            while (NpcVisitor.IsVisiting) EndDay();
            o = Game.Run("visitor");
            Assert.Contains(L("visitor_none"), o);
            // Once the visit ends, the visitor list shows the past visitor's name followed by a
            // dash.
            Assert.Contains(name + " — ", o);
        }

        [Fact]
        public void VisitorStayCountsAfterARestart()
        {
            // Clearing _loaded and _currentVisitor makes the state load again from the
            // npc_visiting and npc_stays markers. Each ConsumeStay takes one stay: 2 becomes 1,
            // and the next call ends the visit.
            Set(typeof(NpcVisitor), "_loaded", false);
            Set(typeof(NpcVisitor), "_currentVisitor", null);
            MarkerManager.Set("npc_visiting", "mike");
            MarkerManager.Set("npc_stays", "2");
            NpcVisitor.ConsumeStay();
            Assert.Equal(1, MarkerManager.GetInt("npc_stays", 0));
            Game.Capture(() => NpcVisitor.ConsumeStay());
            Assert.False(NpcVisitor.IsVisiting);
        }

        [Fact]
        public void DiaryEmptyThenWrittenAtDayEnd()
        {
            // With no diary file the diary is empty; with Low the day end writes an entry, and the
            // diary then shows a count of 1.
            File.Delete(SaveHelper.GetPath("diary.txt"));
            Assert.Contains(L("diary_empty"), Game.Run(L("cmd_diary")));
            var rand = typeof(CatDiary).GetField("_rand", S);
            object old = rand.GetValue(null);
            rand.SetValue(null, new Low());
            try { Assert.Contains(L("diary_writing"), EndDay()); }
            finally { rand.SetValue(null, old); }
            string o = Game.Run(L("cmd_diary"));
            Assert.Contains(L("diary_of", Program.name), o);
            Assert.Contains(LocManager.GetList("diary_tier6")[0].Replace("{0}", Program.master), o);
            Assert.Contains(L("diary_count", 1), o);
        }

        [Fact]
        public void SkillsGrowWithActions()
        {
            // Petting adds charm experience, or a level if it fills one; unset experience counts
            // as 0 and an unset level as 1.
            int xp = MarkerManager.GetInt("sk_xp_charm", 0), lv = MarkerManager.GetInt("sk_lv_charm", 1);
            Game.Run(L("cmd_pet"));
            Assert.True(MarkerManager.GetInt("sk_xp_charm", 0) > xp || MarkerManager.GetInt("sk_lv_charm", 1) > lv);
            Assert.Contains(L("skill_name_charm"), Game.Run("技能"));
            Assert.Contains(L("skill_desc_luck"), Game.Run("skills"));
        }

        [Fact]
        public void DecorShopBuyAndDailyBonus()
        {
            MarkerManager.Remove("decor_light");
            Assert.Contains(L("decor_light"), Game.Run("装修"));
            // Five coins are too few for the light and 30 are enough, and buying it again reports
            // that it is owned.
            ShopManager.SetCoins(5);
            Assert.Contains(L("shop_no_coin"), Game.Run(L("cmd_buy") + " light"));
            ShopManager.SetCoins(30);
            Assert.Contains(L("decor_bought", L("decor_light")), Game.Run(L("cmd_buy") + " light"));
            Assert.True(MarkerManager.Has("decor_light"));
            Assert.Contains(L("decor_owned"), Game.Run(L("cmd_buy") + " light"));
            Assert.Contains(L("decor_unknown"), Game.Run(L("cmd_buy") + " sofa"));
            OnDay(1000);
            // The expected bonus is read from RoomDecor, and the day end must pay exactly that
            // many coins.
            int bonus = RoomDecor.DailyCoinBonus, coins = ShopManager.GetCoins();
            string o = EndDay();
            Assert.Contains(L("day_decor_bonus", bonus, RoomDecor.DailyAffBonus), o);
            Assert.Equal(coins + bonus, ShopManager.GetCoins());
        }

        [Fact]
        public void GrowthStageChangesAtItsDay()
        {
            // Ending day 30 moves into the growing stage: the output shows the transition, and the
            // coins rise by 30 plus the decor bonus.
            OnDay(30);
            int coins = ShopManager.GetCoins();
            string o = EndDay();
            Assert.Contains(L("stage_transition_done", L("stage_name_growing"), GrowthStage.StageEmoji), o);
            Assert.Contains(LocManager.GetList("stage_transition_growing")[0], o);
            Assert.Equal(coins + 30 + RoomDecor.DailyCoinBonus, ShopManager.GetCoins());
        }

        [Fact]
        public void StageSeenAfterARestartIsNotReplayed()
        {
            OnDay(150);
            // Clearing _loaded and setting _lastChecked to Kitten make the stage load again. The
            // stage already seen on day 150 is not replayed, so CheckTransition returns false.
            Set(typeof(GrowthStage), "_loaded", false);
            Set(typeof(GrowthStage), "_lastChecked", GrowthStage.CatStage.Kitten);
            Assert.False(GrowthStage.CheckTransition());
        }
    }
}
