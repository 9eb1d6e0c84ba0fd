/*
 * Keeps the coin balance in a static field and sells items from a fixed price table indexed by
 * item id. The balance is read from the encrypted coins file on first use, and written back after
 * every change. Buy checks the id and quantity, then takes the coins before asking the inventory
 * to accept the goods. If the inventory refuses, the coins go back and nothing else happens.
 * Otherwise quantities are saved, a success line is shown and the purchase is reported to task
 * tracking.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 喵币与商店：喵币存在 Constants.CoinsFile（加密），增减后立即保存。
    /// </summary>
    public static class ShopManager
    {
        // 按物品 id 的价格
        private static readonly int[] Prices = { 5, 10, 12, 15, 20, 22, 25, 30, 3, 3, 40, 50, 4, 3, 8, 10, 30, 25, 25, 20 };
        private static int _coins;
        /// <summary>
        /// Until a load has happened SaveCoins writes nothing, so the default zero can never
        /// overwrite a stored balance.
        /// </summary>
        private static bool _loaded;

        public static void Initialize() { _loaded = false; }

        public static void LoadCoins()
        {
            int v;
            // Missing or unparsable text gives 0, and a stored negative becomes 0.
            _coins = int.TryParse(SaveHelper.LoadEncrypted(Constants.CoinsFile), out v) ? Math.Max(0, v) : 0;
            _loaded = true;
        }

        public static void SaveCoins()
        {
            if (_loaded) SaveHelper.SaveEncrypted(Constants.CoinsFile, _coins.ToString());
        }

        public static int GetCoins()
        {
            if (!_loaded) LoadCoins();
            return _coins;
        }

        public static void SetCoins(int value)
        {
            if (!_loaded) LoadCoins();
            // Clamped at zero, so SetCoins(-5) stores and saves 0.
            _coins = Math.Max(0, value);
            SaveCoins();
        }

        public static void AddCoins(int amount) { SetCoins(GetCoins() + amount); }

        // 不够时返回 false，不扣
        public static bool SpendCoins(int amount)
        {
            // GetCoins loads the balance if needed, so _coins is current on the next line. With 12
            // coins, spending 10 leaves 2, while spending 13 returns false and keeps 12.
            if (GetCoins() < amount) return false;
            SetCoins(_coins - amount);
            return true;
        }

        public static void DisplayShop()
        {
            ConsoleHelper.DrawBox(LocManager.Get("shop_title"), ConsoleColor.Yellow);
            for (int i = 0; i < Prices.Length; i++)
            {
                ConsoleHelper.WriteColored("  [" + i + "] " + LocManager.Get("item_name_" + i), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine("  " + Prices[i] + " " + LocManager.Get("shop_coin_unit"), ConsoleColor.Yellow);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("shop_coins", GetCoins()), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("shop_hint", LocManager.Get("cmd_buy")), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        public static void Buy(int id, int qty)
        {
            if (id < 0 || id >= Prices.Length)
            { ConsoleHelper.WriteCat(LocManager.Get("sys_bad_item_id")); ConsoleHelper.WriteLine(); return; }
            if (qty < 1)
            { ConsoleHelper.WriteCat(LocManager.Get("shop_bad_qty")); ConsoleHelper.WriteLine(); return; }
            // For example, id 0 at 5 coins with qty 2 costs 10.
            int cost = Prices[id] * qty;
            if (!SpendCoins(cost))
            { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); return; }
            // getitem prints its own refusal, so only the refund happens here. Quantities are not
            // saved and no task action is reported.
            if (!Program.item.getitem(id, qty)) { AddCoins(cost); return; } // 背包放不下：退回喵币
            Program.item.saveitemquantity();
            ConsoleHelper.WriteSuccess(LocManager.Get("shop_buy_ok", LocManager.Get("item_name_" + id) + " x" + qty, cost));
            ConsoleHelper.WriteLine();
            TaskManager.OnAction("buy");
        }
    }
}
