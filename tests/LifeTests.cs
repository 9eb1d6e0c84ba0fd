/*
 * Covers the cat's daily life: the idle timer and its queued interactive events, muting, mood and
 * its effect on affection, and the season in status. It also covers the photo album, secret words
 * and date eggs, the cat's and the master's birthdays, holidays and the once-a-day random event.
 * Each test starts from Game.FreshDay and SetFortune(-1). Many remove a MarkerManager marker
 * first, because these features record in markers that something already happened; the test then
 * checks that a second trigger stays silent. Two random outcomes are reached by looping, up to 300
 * tries, until the wanted state appears.
 */
using System;
using System.Reflection;
using Xunit;

namespace 猫娘.Tests
{
    public class LifeTests
    {
        public LifeTests() { Game.FreshDay(); Program.SetFortune(-1); }

        static string L(string key, params object[] a) { return LocManager.Get(key, a); }

        // Ticks until the timer queues an event (one tick in five does)
        static string QueueEvent()
        {
            // Clearing first makes the loop wait for a new event instead of returning a leftover
            // one; with one tick in five queuing, 300 ticks almost surely yield one.
            haogan.PendingEvent = null;
            for (int i = 0; i < 300 && haogan.PendingEvent == null; i++)
                Game.Capture(() => Program.haogan.Timer_Elapsed(null, null));
            return haogan.PendingEvent;
        }

        [Fact]
        public void IdleLineFollowsAffection()
        {
            int aff = Program.haogan.get();
            haogan.PendingEvent = "hungry|x";   // pending: the tick always talks
            // Affection is set to 500 for this single tick and restored right after, so the other
            // tests keep their value.
            Program.haogan.value(500);
            string o = Game.Capture(() => Program.haogan.Timer_Elapsed(null, null));
            Program.haogan.value(aff); haogan.PendingEvent = null;
            // Takes the text two characters past the first ']' (the bracket and the space after
            // it). That text must appear in idle_lines_3 with the master's name filled in.
            Assert.Contains(o.Trim().Substring(o.Trim().IndexOf(']') + 2), L("idle_lines_3").Replace("{0}", Program.master));
        }

        [Fact]
        public void TickRearmsOnlyWhileSpeaking()
        {
            // speak with two bounds turns talking on, and a tick then re-arms the timer with an
            // interval between them. After speak(false) a tick leaves the timer disabled.
            haogan.PendingEvent = "x|y";
            Program.haogan.speak(30000, 300000);
            Game.Capture(() => Program.haogan.Timer_Elapsed(null, null));
            Assert.True(haogan.timer.Enabled);
            Assert.InRange(haogan.timer.Interval, 30000, 300000);
            Program.haogan.speak(false);
            Game.Capture(() => Program.haogan.Timer_Elapsed(null, null));
            Assert.False(haogan.timer.Enabled);
            haogan.PendingEvent = null;
        }

        [Fact]
        public void QueuedEventAnsweredWithOtherGivesNeutral()
        {
            // Events are stored as type|message, and the message must already be localized text
            // rather than a raw event_ key.
            string ev = QueueEvent();
            string type = ev.Split('|')[0];
            Assert.Contains(type, new[] { "hungry", "play", "approach", "lap", "gift", "future", "draw", "sing", "dance", "clean", "magic", "story" });
            Assert.DoesNotContain("event_", ev);
            // Answer 2 is not the event's action: it costs one action, adds one affection (100
            // becomes 101) and clears the pending event.
            Program.haogan.value(100);
            int aff = Program.haogan.get(), act = Program.days.get_available_action();
            string o = Game.Capture(() => Game.Call("HandleInteractiveEvent"), "2\n");
            Assert.Contains(ev.Substring(type.Length + 1), o);
            Assert.DoesNotContain("event_", o);
            Assert.Equal(aff + 1, Program.haogan.get());
            Assert.Equal(act - 1, Program.days.get_available_action());
            Assert.Null(haogan.PendingEvent);
        }

        [Fact]
        public void HungryEventAnsweredWithOneEatsAFish()
        {
            // Two fish in slot 0, so eating one leaves 1; answering 1 raises affection from 100 to
            // 103.
            item.quantity[0] = 2;
            Program.haogan.value(100);
            haogan.PendingEvent = "hungry|" + L("event_hungry_msg");
            string o = Game.Capture(() => Game.Call("HandleInteractiveEvent"), "1\n");
            Assert.Contains(L("event_hungry_fish_pos", Program.name), o);
            Assert.Equal(1, item.quantity[0]);
            Assert.Equal(103, Program.haogan.get());
        }

        [Fact]
        public void MuteAndUnmuteTwice()
        {
            try
            {
                // Starts unmuted, and each command is issued twice to reach both its change
                // message and its already-in-that-state message. The speak file's first line holds
                // true while muted and false after unmuting.
                Game.SetField("jinyan", false);
                Assert.Contains(L("mute_on", Program.name), Game.Run(L("cmd_mute")));
                Assert.False(haogan.timer.Enabled);
                Assert.Equal("true", SaveHelper.ReadFirstLine(Constants.SpeakFile));
                Assert.Contains(L("mute_already", Program.name), Game.Run(L("cmd_mute")));
                Assert.Contains(L("unmute_ok", Program.name), Game.Run(L("cmd_unmute")));
                Assert.True(haogan.timer.Enabled);
                Assert.Equal("false", SaveHelper.ReadFirstLine(Constants.SpeakFile));
                Assert.Contains(L("unmute_not", Program.name), Game.Run(L("cmd_unmute")));
            }
            finally { Program.haogan.speak(false); }
        }

        [Fact]
        public void MoodRisesThenBoresAndShowsInStatus()
        {
            // Mood 2 with no last-action marker. The first pet shows happy with a pet reason and
            // the second reaches the best mood. The third repeat of the same action bores her back
            // to happy, and a different action (cook) lifts her to best again.
            MarkerManager.Set("mood", "2"); MarkerManager.Remove("mood_action");
            Game.Run(L("cmd_pet"));
            Assert.Contains(L("mood_happy") + " (" + L("mood_reason_happy", L("cmd_pet")) + ")", Game.Run(L("cmd_status")));
            Game.Run(L("cmd_pet"));
            Assert.Equal(L("mood_best"), MoodSystem.MoodName);
            Game.Run(L("cmd_pet"));
            Assert.Contains(L("mood_happy") + " (" + L("mood_reason_bored", L("cmd_pet")) + ")", Game.Run(L("cmd_status")));
            MoodSystem.OnInteraction("cook", true);
            Assert.Equal(L("mood_best"), MoodSystem.MoodName);
        }

        [Fact]
        public void AffectionModifierByMood()
        {
            // Mood 0 gives -1, good fortune turns it into +1, and mood 2 gives 0; fortune goes
            // back to -1 as the constructor left it.
            MarkerManager.Set("mood", "0");
            Assert.Equal(-1, MoodSystem.GetAffectionModifier());
            Program.SetFortune(1);
            Assert.Equal(1, MoodSystem.GetAffectionModifier());
            Program.SetFortune(-1);
            MarkerManager.Set("mood", "2");
            Assert.Equal(0, MoodSystem.GetAffectionModifier());
        }

        [Fact]
        public void StatusShowsSeasonOfMonth()
        {
            // Indexed by month - 1, with December, January and February as winter, so May (index
            // 4) is spring.
            string[] byMonth = { "winter", "winter", "spring", "spring", "spring", "summer", "summer", "summer", "autumn", "autumn", "autumn", "winter" };
            string s = byMonth[DateTime.Now.Month - 1];
            Assert.Equal(s, SeasonSystem.CurrentSeason.ToString().ToLower());
            Assert.Contains(L("season_" + s), Game.Run(L("cmd_status")));
        }

        [Fact]
        public void AlbumAfterFirstPetAndFirstSignIn()
        {
            MarkerManager.Remove("photo_first_pet"); MarkerManager.Remove("photo_first_sign");
            // Both photo markers and the sign-in record are cleared, so each first-time photo is
            // taken again; a second pet takes no photo.
            System.IO.File.Delete(SaveHelper.GetPath("save/register.dat"));
            Assert.Contains(L("photo_snap", L("photo_first_pet")), Game.Run(L("cmd_pet")));
            Assert.DoesNotContain(L("photo_first_pet"), Game.Run(L("cmd_pet")));
            Assert.Contains(L("photo_snap", L("photo_first_sign")), Game.Run(L("cmd_sign")));
            string o = Game.Run("相册");
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains(today + "  " + L("photo_first_pet"), o);
            Assert.Contains(today + "  " + L("photo_first_sign"), o);
            // The album shows its count out of 21.
            Assert.Contains("/21", o);
        }

        [Fact]
        public void SecretWordAnswersAndCommandsStayCommands()
        {
            // XYZZY fires its egg, while command words such as status, birthday and pet must never
            // be taken as eggs.
            Assert.Contains(L("egg_xyzzy"), Game.Run("XYZZY"));
            foreach (string c in new[] { L("cmd_status"), "喵喵", "nya birthday", L("cmd_pet") })
                Assert.False(EasterEggs.TryTrigger(c));
            // CheckDate is private and is called with a fixed 05-20 date. The first call prints
            // that date's egg, and the marker it leaves makes a second call print nothing.
            MarkerManager.Remove("daily_date_egg");
            var check = typeof(EasterEggs).GetMethod("CheckDate", BindingFlags.NonPublic | BindingFlags.Static);
            string o = Game.Capture(() => check.Invoke(null, new object[] { new DateTime(2024, 5, 20) }));
            Assert.Contains(L("egg_date_0520").Replace("{0}", Program.master), o);
            Assert.Equal("", Game.Capture(() => check.Invoke(null, new object[] { new DateTime(2024, 5, 20) })));
        }

        [Fact]
        public void CatBirthdayOnFirstStartDateOnceAYear()
        {
            MarkerManager.Remove("cat_birthday");
            Assert.Equal("", Game.Capture(BirthdaySystem.Trigger));   // the first start only records the date
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), MarkerManager.Get("cat_birthday"));
            // A birthday two years back with this year's marker removed: the trigger shows age 2
            // and pays 20 coins, and a second call in the same year prints nothing.
            MarkerManager.Set("cat_birthday", DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd"));
            MarkerManager.Remove("cat_bday_" + DateTime.Now.Year);
            int coins = ShopManager.GetCoins();
            string o = Game.Capture(BirthdaySystem.Trigger);
            Assert.Contains(L("bday_title", Program.name, 2), o);
            Assert.Equal(coins + 20, ShopManager.GetCoins());
            Assert.Equal("", Game.Capture(BirthdaySystem.Trigger));
        }

        [Fact]
        public void HolidayGreetsWithItsLines()
        {
            var t = typeof(HolidaySystem);
            // Finds the tanabata entry in the private Holidays array by its Id and calls
            // TriggerHoliday on it directly, so the result does not depend on today's date. The
            // greeting, the 7-coin reward and the holiday photo all appear.
            var all = (Array)t.GetField("Holidays", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object tanabata = null;
            foreach (object h in all)
                if ((string)h.GetType().GetField("Id").GetValue(h) == "tanabata") tanabata = h;
            MarkerManager.Remove("photo_holiday_tanabata");
            string o = Game.Capture(() => t.GetMethod("TriggerHoliday", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { tanabata }));
            Assert.Contains(L("holiday_name_tanabata"), o);
            Assert.Contains(LocManager.GetList("holiday_greet_tanabata")[0], o);
            Assert.Contains(L("holiday_reward_coins", 7), o);
            Assert.Contains(L("photo_holiday_tanabata"), o);
        }

        [Fact]
        public void MasterBirthdaySetShowAndCelebrate()
        {
            MarkerManager.Remove("master_birthday");
            // 5/20 is refused with the format hint, while 05-20 is stored; setting the marker to
            // today's MM-dd and clearing daily_mbday_event then makes CheckMasterBirthday
            // celebrate.
            Assert.Contains(L("mbday_none"), Game.Run("nya birthday"));
            Assert.Contains(L("mbday_format"), Game.Run("nya birthday 5/20"));
            Assert.Contains(L("mbday_set", "05-20"), Game.Run("nya birthday 05-20"));
            Assert.Contains(L("mbday_show", "05-20"), Game.Run("nya birthday"));
            MarkerManager.Set("master_birthday", DateTime.Now.ToString("MM-dd"));
            MarkerManager.Remove("daily_mbday_event");
            string o = Game.Capture(() => Game.Call("CheckMasterBirthday"));
            Assert.Contains(L("mbday_title", Program.master), o);
            Assert.Contains(L("mbday_gift"), o);
        }

        [Fact]
        public void DailyEventOnceADayAndMerchantMarker()
        {
            MarkerManager.Remove("merchant_stay");
            string o = "";
            // daily_random_event is cleared before each try so the day's event can roll again
            // until the merchant comes. The merchant sets merchant_stay to 3, and with the daily
            // marker left in place a second call prints nothing.
            for (int i = 0; i < 300 && !MarkerManager.Has("merchant_stay"); i++)
            {
                MarkerManager.Remove("daily_random_event");
                o = Game.Capture(RandomEvents.TriggerDailyEvent);
            }
            Assert.Equal("3", MarkerManager.Get("merchant_stay"));
            Assert.Contains(L("daily_event_merchant"), o);
            Assert.Equal("", Game.Capture(RandomEvents.TriggerDailyEvent));
            MarkerManager.Remove("merchant_stay");
        }
    }
}
