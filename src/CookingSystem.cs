/*
 * Lets the player cook from the fixed Recipes table once GrowthStage.CanCook allows it.
 * TryDiscover sets a persisted "recipe_<Id>" marker for each recipe the cooking skill level
 * reaches. Cook finds a recipe by Id, checks discovery, skill and ingredient counts, then spends
 * the ingredients, adds affection, runs a recipe-specific effect, spends one action and updates
 * counters and achievements. Display lists every recipe and calls TryDiscover first so newly
 * reached recipes show as known. Progress lives in MarkerManager and the item, affection and day
 * objects on Program; the class keeps only the static table and a load flag.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 烹饪系统 — 用食材合成食物，特殊效果
    /// </summary>
    public static class CookingSystem
    {
        private static bool _loaded;

        /// <summary>
        /// Only sets the flag and reads nothing; recipe progress is read from MarkerManager on each
        /// use.
        /// </summary>
        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
        }

        /// <summary>
        /// All three public methods check this before acting.
        /// </summary>
        public static bool IsUnlocked { get { return GrowthStage.CanCook; } }

        /// <summary>
        /// Discovery is one-way: a marked recipe is skipped and nothing here clears the marker. The
        /// skill level defaults to 1 when unset. At level 2 the five recipes with MinCookSkill 1 or
        /// 2 (grilled_fish, catmint_tea, energy_ball, comfort_soup, sleepy_snack) are marked, and
        /// each is announced only on the call that marks it.
        /// </summary>
        public static void TryDiscover()
        {
            if (!IsUnlocked) return;
            int cookLv = MarkerManager.GetInt("sk_lv_cook", 1);
            for (int i = 0; i < Recipes.Length; i++)
            {
                if (MarkerManager.Has("recipe_" + Recipes[i].Id)) continue;
                if (cookLv >= Recipes[i].MinCookSkill)
                {
                    MarkerManager.Set("recipe_" + Recipes[i].Id, "1");
                    ConsoleHelper.WriteColoredLine("  [烹饪] " + LocManager.Get("cook_discover", LocManager.Get("recipe_name_" + Recipes[i].Id)), ConsoleColor.DarkGray);
                }
            }
        }

        /// <summary>
        /// One row of the table. Id builds the marker and text keys, and the ints drive the checks
        /// and rewards in Cook.
        /// </summary>
        private struct Recipe
        {
            public string Id;           // key in recipe_name_xxx, recipe_desc_xxx
            /// <summary>
            /// Even-length array read two at a time; fish_feast's {0, 3, 10, 1} means three of item
            /// 0 and one of item 10.
            /// </summary>
            public int[] Ingredients;   // (itemId, qty) pairs
            public int ResultItemId;    // -1 = no item produced
            public int ResultQty;
            public int MinCookSkill;    // cooking skill level required
            public int AffBonus;        // affection bonus when cooked
        }

        // Recipes with per-language names stored via LocManager keys
        private static readonly Recipe[] Recipes = new Recipe[] {
            new Recipe { Id = "grilled_fish",  Ingredients = new[] {0, 2}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 1, AffBonus = 8 },
            new Recipe { Id = "fish_feast",    Ingredients = new[] {0, 3, 10, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 3, AffBonus = 20 },
            new Recipe { Id = "catmint_tea",   Ingredients = new[] {6, 1, 0, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 2, AffBonus = 10 },
            new Recipe { Id = "love_bento",    Ingredients = new[] {10, 1, 1, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 3, AffBonus = 15 },
            new Recipe { Id = "energy_ball",   Ingredients = new[] {2, 1, 6, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 2, AffBonus = 0 },
            new Recipe { Id = "comfort_soup",  Ingredients = new[] {1, 1, 0, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 1, AffBonus = 5 },
            new Recipe { Id = "golden_treat",  Ingredients = new[] {10, 2, 6, 2}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 5, AffBonus = 30 },
            new Recipe { Id = "party_platter", Ingredients = new[] {10, 1, 1, 2}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 5, AffBonus = 25 },
            new Recipe { Id = "sleepy_snack",  Ingredients = new[] {0, 2, 2, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 2, AffBonus = 3 },
            new Recipe { Id = "lucky_charm",   Ingredients = new[] {4, 1, 2, 1}, ResultItemId = -1, ResultQty = 0, MinCookSkill = 4, AffBonus = 5 },
        };

        /// <summary>
        /// Checks run in this order: unlocked, known Id, discovered, skill level, ingredients. Each
        /// failure prints one message and returns before any state changes.
        /// </summary>
        public static void Cook(string recipeId)
        {
            Load();
            if (!IsUnlocked)
            {
                ConsoleHelper.WriteCat(LocManager.Get("cook_locked")); ConsoleHelper.WriteLine(); return;
            }
            // Nullable so that an Id matching no row can be told apart from a found struct.
            Recipe? recipe = null;
            foreach (var r in Recipes)
            {
                if (r.Id == recipeId) { recipe = r; break; }
            }
            if (!recipe.HasValue)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("cook_unknown")); ConsoleHelper.WriteLine(); return;
            }
            Recipe rr = recipe.Value;
            if (!MarkerManager.Has("recipe_" + rr.Id))
            {
                ConsoleHelper.WriteSystem(LocManager.Get("cook_not_discovered")); ConsoleHelper.WriteLine(); return;
            }
            // The level defaults to 1 when unset, as in TryDiscover.
            if (MarkerManager.GetInt("sk_lv_cook", 1) < rr.MinCookSkill)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("cook_need_skill", rr.MinCookSkill)); ConsoleHelper.WriteLine(); return;
            }
            int[] qty = item.quantity;
            // Returns silently here, after the checks above but before anything is spent.
            if (qty == null) return;
            // This first pass only checks, so a shortage in the second pair returns before the
            // first is deducted. An item id past the end of the quantity array counts as having
            // none.
            for (int i = 0; i < rr.Ingredients.Length; i += 2)
            {
                int itemId = rr.Ingredients[i];
                int needed = rr.Ingredients[i + 1];
                if (itemId >= qty.Length || qty[itemId] < needed)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("cook_no_ingredients", LocManager.Get("item_name_" + itemId), needed));
                    ConsoleHelper.WriteLine(); return;
                }
            }
            // The second pass deducts, and it is reached only after every pair passed the check,
            // so no count drops below zero here.
            for (int i = 0; i < rr.Ingredients.Length; i += 2)
            {
                int itemId = rr.Ingredients[i];
                int needed = rr.Ingredients[i + 1];
                qty[itemId] -= needed;
            }
            Program.item?.saveitemquantity();
            // Every row in the table has ResultItemId -1, so this branch adds nothing for them.
            if (rr.ResultItemId >= 0)
            {
                Program.item?.getitem(rr.ResultItemId, rr.ResultQty);
                Program.item?.saveitemquantity();
            }
            // energy_ball has AffBonus 0, so it changes no affection and prints no "+N" line.
            if (rr.AffBonus > 0)
            {
                Program.haogan.change(rr.AffBonus, true);
                Program.haogan.save();
            }
            // Runs before the success message, so an effect's own line prints above it.
            ApplySpecialEffect(rr.Id);
            ConsoleHelper.WriteSuccess(LocManager.Get("cook_success", LocManager.Get("recipe_name_" + rr.Id))); if (rr.AffBonus > 0) ConsoleHelper.WriteColoredLine("  +" + rr.AffBonus + " " + LocManager.Get("status_affection"), ConsoleColor.Green); ConsoleHelper.WriteLine();
            // Each successful cook spends one action and is reported to TaskManager as "cook".
            Program.days.change_action(1); Program.days.save();
            TaskManager.OnAction("cook");
            // "cnt_cook" counts successful cooks; cook_10 unlocks on the tenth.
            int cnt = MarkerManager.GetInt("cnt_cook", 0) + 1;
            MarkerManager.Set("cnt_cook", cnt.ToString());
            if (cnt >= 1)
            {
                Program.achievements?.Unlock("cook_first");
            }
            if (cnt >= 10)
            {
                Program.achievements?.Unlock("cook_10");
            }
            CheckAllRecipes();
        }

        /// <summary>
        /// Only six Ids have an effect; grilled_fish, love_bento, golden_treat and party_platter
        /// match no case. energy_ball and fish_feast restore 3 and 2 actions. catmint_tea and
        /// lucky_charm set the fortune to 0 and 8. comfort_soup counts as a positive "cook" mood
        /// interaction. sleepy_snack only prints a line.
        /// </summary>
        private static void ApplySpecialEffect(string recipeId)
        {
            switch (recipeId)
            {
                case "energy_ball":
                    Program.days.RestoreAction(3);
                    ConsoleHelper.WriteColoredLine("  +3 " + LocManager.Get("status_action"), ConsoleColor.Cyan); break;
                case "catmint_tea":
                    Program.SetFortune(0);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_0"), ConsoleColor.Magenta); break;
                case "sleepy_snack":
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_sleepy"), ConsoleColor.DarkGray); break;
                case "lucky_charm":
                    Program.SetFortune(8);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_8"), ConsoleColor.Magenta); break;
                case "comfort_soup":
                    MoodSystem.OnInteraction("cook", true);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_comfort"), ConsoleColor.Green); break;
                case "fish_feast":
                    Program.days.RestoreAction(2);
                    ConsoleHelper.WriteColoredLine("  +2 " + LocManager.Get("status_action"), ConsoleColor.Cyan); break;
            }
        }

        /// <summary>
        /// Unlocks cook_all once every recipe's discovery marker exists, so it tracks recipes
        /// discovered rather than recipes cooked; it stops at the first missing marker.
        /// </summary>
        private static void CheckAllRecipes()
        {
            foreach (var r in Recipes)
            {
                if (!MarkerManager.Has("recipe_" + r.Id)) return;
            }
            Program.achievements?.Unlock("cook_all");
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("cook_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            if (!IsUnlocked)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("cook_locked")); ConsoleHelper.WriteLine(); return;
            }
            // Runs before counting so recipes reached since the last pass show as known in this
            // listing.
            TryDiscover();
            int known = 0;
            for (int i = 0; i < Recipes.Length; i++)
            {
                bool disc = MarkerManager.Has("recipe_" + Recipes[i].Id);
                if (disc) known++;
                // An undiscovered recipe shows ??? as its name and the undiscovered text in place
                // of its ingredients.
                string name = disc ? LocManager.Get("recipe_name_" + Recipes[i].Id) : "???";
                string desc = disc ? LocManager.Get("recipe_desc_" + Recipes[i].Id) : LocManager.Get("cook_undiscovered");
                string ingStr = "";
                // Builds text such as "name×3 + name×1" from the pairs, looking up item names by
                // id.
                for (int j = 0; j < Recipes[i].Ingredients.Length; j += 2)
                {
                    if (j > 0) ingStr += " + ";
                    int iid = Recipes[i].Ingredients[j];
                    int iqty = Recipes[i].Ingredients[j + 1];
                    ingStr += LocManager.Get("item_name_" + iid) + "×" + iqty;
                }
                ConsoleColor c = disc ? ConsoleColor.White : ConsoleColor.DarkGray;
                // The bracketed number is the row's position in the table, not its Id.
                ConsoleHelper.WriteColored("  [" + i + "] " + name + "  ", c);
                ConsoleHelper.WriteColoredLine(disc ? ingStr : desc, ConsoleColor.DarkGray);
                if (disc)
                {
                    ConsoleHelper.WriteColoredLine("    Lv" + Recipes[i].MinCookSkill + " | +" + Recipes[i].AffBonus + "好感", ConsoleColor.DarkGray);
                }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("cook_known", known, Recipes.Length), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }
    }
}
