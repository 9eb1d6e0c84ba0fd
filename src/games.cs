/*
 * Runs three console mini-games picked from one typed line, and each game reads its answers
 * straight from the console. A win pays affection or coins multiplied by _bonus. initialization
 * sets that multiplier from the lucky-day check, so it must run before play for a lucky day to
 * double rewards; until then the multiplier is 1. Fishing instead puts the catch into the
 * inventory and saves quantities, with bigger catches and better odds on a fish day.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 小游戏：猜数字、猜拳、钓鱼，赢了得好感或喵币；好运日奖励翻倍，钓鱼日钓得更多。
    /// 行动值由调用方扣除。
    /// </summary>
    public class games
    {
        private static readonly Random _rand = new Random();
        private int _bonus = 1;

        public void initialization() { _bonus = Program.IsLuckyDay() ? 2 : 1; }

        public void start()
        {
            ConsoleHelper.DrawBox(LocManager.Get("game_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("game_menu"), ConsoleColor.White);
            // End of input gives null, which becomes empty and falls to the bad-choice branch.
            string c = (Console.ReadLine() ?? "").Trim();
            if (c == "1") Guess();
            else if (c == "2") Rps();
            else if (c == "3") FishOnly();
            else { ConsoleHelper.WriteCat(LocManager.Get("game_bad_choice")); ConsoleHelper.WriteLine(); }
        }

        // 猜 1~10，三次机会，有大小提示
        private void Guess()
        {
            // Next(1, 11) excludes 11, so the secret is 1..10.
            int secret = _rand.Next(1, 11);
            ConsoleHelper.WriteCat(LocManager.Get("guess_start"));
            for (int i = 0; i < 3; i++)
            {
                int g;
                // A non-number or a guess outside 1..10 ends the game at once, with no reward and
                // no further tries.
                if (!int.TryParse(Console.ReadLine(), out g) || g < 1 || g > 10) { BadAnswer(); return; }
                if (g == secret) { WinAffection(3); return; }
                // For example, secret 7 and guess 4 prints the higher hint.
                ConsoleHelper.WriteSystem(LocManager.Get(g < secret ? "guess_higher" : "guess_lower"));
            }
            // Reached only after three valid wrong guesses; the secret is then revealed.
            ConsoleHelper.WriteCat(LocManager.Get("guess_lose", secret)); ConsoleHelper.WriteLine();
        }

        // 1 石头 2 剪刀 3 布，猫娘出的会显示
        private void Rps()
        {
            string[] hands = LocManager.GetList("rps_hands");
            ConsoleHelper.WriteCat(LocManager.Get("rps_start"));
            int me;
            if (!int.TryParse(Console.ReadLine(), out me) || me < 1 || me > 3) { BadAnswer(); return; }
            // The cat's hand is 1..3 and picks hands[cat - 1], so the rps_hands list needs at
            // least three entries.
            int cat = _rand.Next(1, 4);
            ConsoleHelper.WriteCat(LocManager.Get("rps_cat", hands[cat - 1]));
            if (me == cat) { ConsoleHelper.WriteCat(LocManager.Get("rps_draw")); ConsoleHelper.WriteLine(); }
            else if (me % 3 + 1 == cat) WinCoins(5); // 石头胜剪刀，剪刀胜布，布胜石头
            else { ConsoleHelper.WriteCat(LocManager.Get("rps_lose")); ConsoleHelper.WriteLine(); }
        }

        // 多半是小鱼干（物品 0），偶尔三文鱼（物品 10）；钓鱼日更多
        public void FishOnly()
        {
            ConsoleHelper.WriteSystem(LocManager.Get("fish_cast"));
            bool fishDay = Program.IsFishDay();
            // Next(100) is 0..99, so the salmon comes up 10 times in 100 normally and 30 in 100 on
            // a fish day.
            int id = _rand.Next(100) < (fishDay ? 30 : 10) ? 10 : 0;
            // One fish normally and two on a fish day, doubled again on a lucky day, so a lucky
            // fish day lands 4.
            int n = (fishDay ? 2 : 1) * _bonus;
            // If the bag refuses, nothing is saved and no catch is announced, though the fish-day
            // line still shows.
            if (Program.item.getitem(id, n))
            {
                Program.item.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get(id == 10 ? "fish_rare" : "fish_got", item.name[id], n));
            }
            if (fishDay) ConsoleHelper.WriteSuccess(LocManager.Get("fish_day"));
            ConsoleHelper.WriteLine();
        }

        private void WinAffection(int a)
        {
            // Saved right after the change so the won affection persists; the guessing game's base
            // of 3 becomes 6 on a lucky day.
            Program.haogan.change(a * _bonus, true); Program.haogan.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("game_win_aff", a * _bonus)); ConsoleHelper.WriteLine();
        }

        private void WinCoins(int c)
        {
            ShopManager.AddCoins(c * _bonus);
            ConsoleHelper.WriteSuccess(LocManager.Get("game_win_coin", c * _bonus)); ConsoleHelper.WriteLine();
        }

        private static void BadAnswer() { ConsoleHelper.WriteCat(LocManager.Get("game_bad_answer")); ConsoleHelper.WriteLine(); }
    }
}
