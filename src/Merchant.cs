/*
 * Runs a wandering merchant and the bag capacity rules. The merchant is present while the
 * merchant_stay marker holds a positive count. DisplayShop lists five fixed goods, BuySpecial
 * checks a purchase and returns its name and price, ApplyEffect grants the good's effect, and
 * ConsumeStay counts down and removes the merchant at zero. The bag's slot count is a marker that
 * purchases and upgrades raise, and each item kind with a positive quantity uses one slot.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 流浪商人：每日事件设下标记 merchant_stay（还能买几次），为 0 或没有时不在。
    /// 五件货 id 1~5，价格与扣币由 Program.DoBuy 处理。
    /// </summary>
    public static class WanderingMerchant
    {
        private const string StayKey = "merchant_stay";
        // 按 id 1~5 的价格
        private static readonly int[] Prices = { 50, 20, 30, 25, 40 };

        /// <summary>
        /// A missing or non-numeric marker reads as 0, so the merchant counts as absent.
        /// </summary>
        public static bool IsHere => MarkerManager.GetInt(StayKey) > 0;

        public static void DisplayShop()
        {
            if (!IsHere) { ConsoleHelper.WriteCat(LocManager.Get("merchant_away")); ConsoleHelper.WriteLine(); return; }
            ConsoleHelper.DrawBox(LocManager.Get("merchant_title"), ConsoleColor.Magenta);
            for (int i = 1; i <= Prices.Length; i++)
            {
                ConsoleHelper.WriteColored("  [" + i + "] " + LocManager.Get("merchant_good_" + i), ConsoleColor.White);
                // Goods are numbered from 1, so good i uses Prices[i - 1]; for example, [2] costs
                // 20.
                ConsoleHelper.WriteColoredLine("  " + Prices[i - 1] + " " + LocManager.Get("shop_coin_unit") + "  " + LocManager.Get("merchant_desc_" + i), ConsoleColor.Yellow);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("merchant_stay", MarkerManager.GetInt(StayKey)), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("shop_coins", ShopManager.GetCoins()), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("shop_hint", LocManager.Get("cmd_buy")), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        // 不在、id 不对或背包放不下三文鱼时为 false
        public static bool BuySpecial(int id, out string name, out int price)
        {
            name = null; price = 0;
            // An absent merchant and an out-of-range id share the same bad-id message.
            if (!IsHere || id < 1 || id > Prices.Length)
            { ConsoleHelper.WriteCat(LocManager.Get("sys_bad_item_id")); ConsoleHelper.WriteLine(); return false; }
            // Good 1 gives item 10, so the bag must be able to hold that kind before the purchase
            // is accepted.
            if (id == 1 && !InventorySystem.CanHold(10))
            { ConsoleHelper.WriteCat(LocManager.Get("bag_full", LocManager.Get("item_name_10"))); ConsoleHelper.WriteLine(); return false; }
            name = LocManager.Get("merchant_good_" + id);
            price = Prices[id - 1];
            return true;
        }

        public static void ApplyEffect(int id)
        {
            switch (id)
            {
                // Gives 2 of item 10, then saves item quantities.
                case 1: Program.item.getitem(10, 2); Program.item.saveitemquantity(); break;
                // Adds 3 actions for today, possibly past the daily maximum.
                case 2: Program.days.RestoreAction(3); Program.days.save(); break;
                case 3: Program.haogan.change(10, true); Program.haogan.save(); break;
                case 4: Program.SetFortune(8); break; // 今天变成幸运日
                // Adds three more bag slots, stored in the bag_slots marker.
                case 5: InventorySystem.AddSlots(3); break;
            }
            ConsoleHelper.WriteCat(LocManager.Get("merchant_effect_" + id));
        }

        // 每次购买后减一，到 0 时离开
        public static void ConsumeStay()
        {
            // Starting from 3 allows three purchases: 3→2, 2→1, then 1→0 removes the marker. A
            // missing marker gives -1 and also ends the stay.
            int n = MarkerManager.GetInt(StayKey) - 1;
            if (n > 0) { MarkerManager.Set(StayKey, n.ToString()); return; }
            MarkerManager.Remove(StayKey);
            ConsoleHelper.WriteCat(LocManager.Get("merchant_leave"));
        }
    }

    /// <summary>
    /// 背包：格数存在标记 bag_slots（开始是 BaseSlots），每种持有的物品占一格。
    /// </summary>
    public static class InventorySystem
    {
        private const string SlotKey = "bag_slots";
        private const int BaseSlots = 10;

        /// <summary>
        /// Defaults to BaseSlots until the first AddSlots writes the marker.
        /// </summary>
        private static int Slots => MarkerManager.GetInt(SlotKey, BaseSlots);

        /// <summary>
        /// Counts kinds held, not total quantity. For example, with 10 slots and 10 kinds held,
        /// CanHold refuses an 11th kind but still accepts more of a held one.
        /// </summary>
        private static int Used()
        {
            int n = 0;
            foreach (int q in item.quantity) if (q > 0) n++;
            return n;
        }

        // 已有的种类总能放；新种类要有空格
        public static bool CanHold(int id) { return item.quantity[id] > 0 || Used() < Slots; }

        /// <summary>
        /// Reads the current count, which may be the default, and stores the raised value as a
        /// marker.
        /// </summary>
        public static void AddSlots(int n) { MarkerManager.Set(SlotKey, (Slots + n).ToString()); }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("bag_title", Used(), Slots), ConsoleColor.Yellow);
            for (int i = 0; i < item.quantity.Length; i++)
                if (item.quantity[i] > 0) ConsoleHelper.WriteColoredLine("  [" + i + "] " + item.name[i] + "  x" + item.quantity[i], ConsoleColor.White);
            if (Used() == 0) ConsoleHelper.WriteColoredLine("  " + LocManager.Get("bag_empty"), ConsoleColor.DarkGray);
            ConsoleHelper.WriteColoredLine(LocManager.Get("bag_hint", LocManager.Get("cmd_buy")), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        public static void Upgrade(int slots, int cost)
        {
            // Coins are spent first; if that fails, nothing changes and the cost and current
            // balance are shown.
            if (!ShopManager.SpendCoins(cost))
            { ConsoleHelper.WriteCat(LocManager.Get("bag_no_coin", cost, ShopManager.GetCoins())); ConsoleHelper.WriteLine(); return; }
            AddSlots(slots);
            ConsoleHelper.WriteSuccess(LocManager.Get("bag_upgraded", slots, Slots, cost));
            ConsoleHelper.WriteLine();
        }
    }
}
