/*
 * Keeps the inventory in static parallel arrays indexed by item id. Names and descriptions come
 * from one encrypted file and quantities from another, while per-item affection values are filled
 * in separately. Loading sizes each array from its file's contents, so integrity_id and
 * integrity_quantity let callers compare those sizes with an expected count, and migrate_quantity
 * resizes the counts while keeping the old ones. useitem spends and saves counts, runs special
 * effects for ids 16 to 19, then applies the item's affection value. getitem adds counts only when
 * InventorySystem.CanHold allows, and leaves saving to its callers.
 */
using System;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 物品：名称与描述存在 Constants.ItemFile，数量存在 Constants.ItemQuantityFile（都加密）。
    /// 每件物品的好感值来自 Constants.DefaultItemAffection。
    /// </summary>
    public class item
    {
        /// <summary>
        /// Static, so every instance and the static helpers share one inventory. Each id equals its
        /// array index.
        /// </summary>
        public static int[] item_id;
        public static int[] quantity;
        public static int[] item_haogan_v;
        public static string[] name;
        private static string[] _description;
        private static readonly Random _rand = new Random();

        public void initialization()
        {
            // After this, any list, use or add fails on the null arrays until loading or the set
            // methods fill them again.
            item_id = null; quantity = null; item_haogan_v = null; name = null; _description = null;
        }

        // 每行 "id|名称|描述"
        public bool loaditem()
        {
            string raw = SaveHelper.LoadEncrypted(Constants.ItemFile);
            if (string.IsNullOrEmpty(raw)) return false;
            // Splitting on both CR and LF with empty entries removed makes CRLF endings and blank
            // lines disappear; each remaining line becomes one item, in order.
            string[] lines = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The id column of each line is ignored: ids are line positions, so the first line is
            // id 0 whatever number it starts with.
            setid(lines.Length);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] p = lines[i].Split('|');
                // Missing fields become empty strings rather than failing.
                name[i] = p.Length > 1 ? p[1] : "";
                _description[i] = p.Length > 2 ? p[2] : "";
            }
            return true;
        }

        public void setid(int n)
        {
            item_id = new int[n];
            for (int i = 0; i < n; i++) item_id[i] = i;
            name = new string[n];
            _description = new string[n];
        }

        public void setname(string s, int i) { name[i] = s; }

        public void setdescription(int i, string s) { _description[i] = s; }

        public void saveitem()
        {
            var sb = new StringBuilder();
            // Written in the same id|name|description shape that loaditem reads back.
            for (int i = 0; i < item_id.Length; i++)
                sb.Append(item_id[i]).Append('|').Append(name[i]).Append('|').Append(_description[i]).Append('\n');
            SaveHelper.SaveEncrypted(Constants.ItemFile, sb.ToString());
        }

        // 一行，逗号分隔的数量
        public bool loaditemquantity()
        {
            string raw = SaveHelper.LoadEncrypted(Constants.ItemQuantityFile);
            if (string.IsNullOrEmpty(raw)) return false;
            string[] p = raw.Trim().Split(',');
            setquantity(p.Length);
            // A field that fails to parse stays 0, so "3,x,5" loads as 3, 0, 5.
            for (int i = 0; i < p.Length; i++) int.TryParse(p[i], out quantity[i]);
            return true;
        }

        public void setquantity(int n) { quantity = new int[n]; }

        public void setitemquantity(int i, int v) { quantity[i] = v; }

        public void saveitemquantity()
        {
            if (quantity == null) return;
            SaveHelper.SaveEncrypted(Constants.ItemQuantityFile, string.Join(",", quantity));
        }

        /// <summary>
        /// Only the id and name arrays are checked; setid always sizes them together with the
        /// descriptions.
        /// </summary>
        public bool integrity_id(int n) { return item_id != null && item_id.Length == n && name.Length == n; }

        public bool integrity_quantity(int n) { return quantity != null && quantity.Length == n; }

        // 保留已有数量，补齐或截断到 n 格
        public void migrate_quantity(int n)
        {
            int[] old = quantity ?? new int[0];
            quantity = new int[n];
            // Growing from 18 slots to 20 keeps the first 18 counts and adds two zeros; shrinking
            // drops the tail.
            Array.Copy(old, quantity, Math.Min(n, old.Length));
        }

        public void setitemhaogan(int n) { item_haogan_v = new int[n]; }

        public void setitemhaogan_value(int i, int v) { item_haogan_v[i] = v; }

        public void getitemlist()
        {
            ConsoleHelper.DrawBox(LocManager.Get("item_list_title"), ConsoleColor.Yellow);
            for (int i = 0; i < item_id.Length; i++)
            {
                // Indexes quantity by the same i, so the quantity array must be at least as long
                // as item_id.
                ConsoleHelper.WriteColored("  [" + item_id[i] + "] " + name[i], quantity[i] > 0 ? ConsoleColor.White : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("  x" + quantity[i], ConsoleColor.Cyan);
            }
            ConsoleHelper.WriteLine();
        }

        public void useitem(int id, int count)
        {
            // Bounds are checked against quantity, so name and item_haogan_v must be at least as
            // long for the lines below.
            if (id < 0 || id >= quantity.Length)
            { ConsoleHelper.WriteCat(LocManager.Get("item_bad_id", id)); ConsoleHelper.WriteLine(); return; }
            // A count below 1 is reported with the same not-enough message.
            if (count < 1 || quantity[id] < count)
            { ConsoleHelper.WriteCat(LocManager.Get("item_not_enough", name[id], quantity[id])); ConsoleHelper.WriteLine(); return; }
            quantity[id] -= count;
            // The reduced count is saved before any effect runs.
            saveitemquantity();
            // A mystery box opens once per unit used. Ids 17 and 18 give back 2 actions per unit
            // and id 19 gives 3, so using two of id 19 restores 6.
            ConsoleHelper.WriteCat(LocManager.Get("item_used", name[id], count));
            // 16~19 是特殊物品：神秘礼盒与恢复行动值的三种
            if (id == 16) for (int k = 0; k < count; k++) OpenMysteryBox();
            else if (id == 17 || id == 18) RestoreAction(2 * count);
            else if (id == 19) RestoreAction(3 * count);
            // Every item, special ones included, then applies its affection value times the count.
            // A value of 5 used once adds 5, and a value of -5 lowers affection by 5, which change
            // clamps at 0.
            int delta = item_haogan_v[id] * count;
            if (delta != 0)
            {
                Program.haogan.change(delta, delta > 0);
                Program.haogan.save();
                ConsoleHelper.WriteColoredLine(LocManager.Get(delta > 0 ? "item_aff_up" : "item_aff_down", Math.Abs(delta)), delta > 0 ? ConsoleColor.Green : ConsoleColor.Red);
            }
            ConsoleHelper.WriteLine();
        }

        private static void RestoreAction(int n)
        {
            // Saved at once so the restored actions survive a restart.
            Program.days.RestoreAction(n);
            Program.days.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("item_action_up", n));
        }

        private void OpenMysteryBox()
        {
            // Four equally likely outcomes: coins, a random item, affection, or a new fortune.
            int roll = _rand.Next(4);
            // Next(10, 31) gives 10..30 coins, credited and saved through ShopManager.
            if (roll == 0) { int c = _rand.Next(10, 31); ShopManager.AddCoins(c); ConsoleHelper.WriteSuccess(LocManager.Get("box_coins", c)); }
            else if (roll == 1) randomgetitem(1);
            else if (roll == 2) { int a = _rand.Next(3, 8); Program.haogan.change(a, true); Program.haogan.save(); ConsoleHelper.WriteSuccess(LocManager.Get("box_aff", a)); }
            else
            {
                // Fortune index 0..9, shown through its fortune_ text.
                int f = _rand.Next(0, 10);
                Program.SetFortune(f);
                ConsoleHelper.WriteSuccess(LocManager.Get("box_fortune", LocManager.Get("fortune_" + f)));
            }
        }

        // 背包满时不收新种类，告知并返回 false
        public bool getitem(int id, int count)
        {
            if (id < 0 || id >= quantity.Length) return false;
            // CanHold is asked only about the id, not the count. The refusal message is printed
            // here, so callers only need to stop or refund.
            if (!InventorySystem.CanHold(id))
            { ConsoleHelper.WriteCat(LocManager.Get("bag_full", name[id])); ConsoleHelper.WriteLine(); return false; }
            // Not saved here; callers call saveitemquantity afterwards.
            quantity[id] += count;
            return true;
        }

        // n 件 0~7 的随机物品，逐件告知
        public void randomgetitem(int n)
        {
            for (int i = 0; i < n; i++)
            {
                int id = _rand.Next(0, 8);
                // Only items the bag accepted are announced; quantities are saved once after the
                // loop.
                if (getitem(id, 1)) ConsoleHelper.WriteSuccess(LocManager.Get("item_got", name[id]));
            }
            saveitemquantity();
        }

        // 掷出 0 掉落（好运日 0~1）
        public void probability_getitem(int roll)
        {
            // Roll 0 always drops one item. Roll 1 drops one only when drops are boosted, so roll
            // 1 on an ordinary day gives nothing.
            if (roll == 0 || (roll == 1 && Program.IsDropBoosted())) randomgetitem(1);
        }
    }
}
