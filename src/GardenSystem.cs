/*
 * Runs four garden plots that are planted, watered and harvested, loading plot state once from an
 * encrypted save and writing it back after each change. A plant ripens when both the days since
 * planting and the days it was watered reach its GrowDays. Water marks each occupied plot at most
 * once a day, and OnDayEnd clears those marks. Harvest pays coins or items from the plant's
 * PlantDefs row, doubled in its bonus season, then empties the plot and records counters and
 * achievement markers. Planting and a successful watering each spend one action.
 */
using System;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 花园系统 — 种植猫草/猫薄荷/鱼花，成长周期，收获物产
    /// </summary>
    public static class GardenSystem
    {
        /// <summary>
        /// Set before reading, so Load runs once per process; every public method calls Load first.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Slots 0 to PlotCount - 1; Load overwrites each one with an empty plot before reading the
        /// save.
        /// </summary>
        private static Plot[] _plots = new Plot[PlotCount];
        private static readonly Random _rand = new Random();

        public static int PlotCount { get { return 4; } }

        /// <summary>
        /// Valid seed ids run from 0 to this count minus one, one per PlantDefs row.
        /// </summary>
        public static int PlantTypeCount { get { return PlantDefs.Length; } }

        /// <summary>
        /// PlantedDay is the day number when planted. WateredDays counts distinct days watered and
        /// rises at most once a day, guarded by WateredToday.
        /// </summary>
        private struct Plot
        {
            public int PlantId;     // -1 = empty
            public int PlantedDay;
            public int WateredDays;
            public bool WateredToday;
        }

        // Plant: (nameKey, growDays, dropItem, quantity, bonusSeason)
        // dropItem: -1 = coins
        private static readonly (string NameKey, int GrowDays, int DropItem, int Quantity, int BonusSeason)[] PlantDefs = new[]
        {
            ("plant_catmint", 2, 6, 1, 1),
            ("plant_fishflower", 3, 0, 3, 2),
            ("plant_bellflower", 4, 4, 1, 1),
            ("plant_goldfish", 5, 10, 1, 3),
            ("plant_clover", 3, -1, 50, 0),
            ("plant_catgrass", 2, 2, 1, 0),
            ("plant_stove", 4, 7, 1, 4),
            ("plant_moonflower", 5, 16, 1, 3),
        };

        /// <summary>
        /// A missing or empty save leaves all plots empty. Each line reads
        /// index|PlantId|PlantedDay|WateredDays|flag. Lines with fewer than five fields, or an
        /// index outside 0–3, are skipped. Unparsable numbers fall back to -1 (empty) or 0, and
        /// only "1" counts as watered today.
        /// </summary>
        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            string data = SaveHelper.LoadEncrypted(Constants.GardenFile);
            for (int i = 0; i < PlotCount; i++)
                _plots[i] = new Plot { PlantId = -1 };
            if (string.IsNullOrEmpty(data)) return;
            string[] lines = data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] p = line.Split('|');
                if (p.Length < 5) continue;
                int idx;
                if (!int.TryParse(p[0], out idx) || idx < 0 || idx >= PlotCount) continue;
                int pid, pd, wd;
                _plots[idx] = new Plot
                {
                    PlantId = int.TryParse(p[1], out pid) ? pid : -1,
                    PlantedDay = int.TryParse(p[2], out pd) ? pd : 0,
                    WateredDays = int.TryParse(p[3], out wd) ? wd : 0,
                    WateredToday = p[4] == "1"
                };
            }
        }

        /// <summary>
        /// Writes all four plots, empty ones included, in the line format Load reads.
        /// </summary>
        private static void Save()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < PlotCount; i++)
            {
                sb.AppendLine(i + "|" + _plots[i].PlantId + "|" + _plots[i].PlantedDay + "|" + _plots[i].WateredDays + "|" + (_plots[i].WateredToday ? "1" : "0"));
            }
            SaveHelper.SaveEncrypted(Constants.GardenFile, sb.ToString());
        }

        /// <summary>Called at day end — reset watered flag, hint about mature plants</summary>
        public static void OnDayEnd()
        {
            Load();
            // Clearing every flag lets each planted plot be watered once more the next day.
            for (int i = 0; i < PlotCount; i++)
            {
                _plots[i].WateredToday = false;
            }
            Save();
            // Uses day 1 when no day object exists, as Plant and Harvest do.
            int day = Program.days?.day ?? 1;
            // Limits the message to one line however many plots are ripe.
            bool hintShown = false;
            for (int i = 0; i < PlotCount; i++)
            {
                if (_plots[i].PlantId >= 0 && IsMature(i, day) && !hintShown)
                {
                    hintShown = true;
                    ConsoleHelper.WriteColoredLine("  [花园] " + LocManager.Get("garden_ready_hint"), ConsoleColor.Green);
                }
            }
        }

        /// <summary>
        /// Both conditions must hold. Catmint (GrowDays 2) planted on day 3 is ripe on day 5 only
        /// if it was watered on two days; with one watering it stays unripe however many days pass.
        /// A PlantId outside the table counts as unripe.
        /// </summary>
        private static bool IsMature(int plotIdx, int day)
        {
            Plot p = _plots[plotIdx];
            if (p.PlantId < 0 || p.PlantId >= PlantDefs.Length) return false;
            int grow = PlantDefs[p.PlantId].GrowDays;
            return (day - p.PlantedDay) >= grow && p.WateredDays >= grow;
        }

        /// <summary>Plant automatically in first empty slot</summary>
        public static void PlantAuto(int seedId)
        {
            Load();
            // Takes the lowest-numbered empty plot. Plant then runs its own checks, so the locked
            // message only appears when some plot is free.
            for (int i = 0; i < PlotCount; i++)
            {
                if (_plots[i].PlantId < 0)
                {
                    Plant(i, seedId);
                    return;
                }
            }
            ConsoleHelper.WriteSystem(LocManager.Get("garden_full")); ConsoleHelper.WriteLine();
        }

        public static void Plant(int plotIdx, int seedId)
        {
            Load();
            if (!GrowthStage.CanGarden)
            {
                ConsoleHelper.WriteCat(LocManager.Get("garden_locked")); ConsoleHelper.WriteLine(); return;
            }
            if (plotIdx < 0 || plotIdx >= PlotCount)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_bad_plot")); ConsoleHelper.WriteLine(); return;
            }
            // An occupied plot is never replaced; it must be harvested first.
            if (_plots[plotIdx].PlantId >= 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_occupied")); ConsoleHelper.WriteLine(); return;
            }
            if (seedId < 0 || seedId >= PlantDefs.Length)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_bad_seed")); ConsoleHelper.WriteLine(); return;
            }
            // The current day becomes PlantedDay, so elapsed growth starts at 0.
            int day = Program.days?.day ?? 1;
            _plots[plotIdx] = new Plot
            {
                PlantId = seedId,
                PlantedDay = day,
                WateredDays = 0,
                WateredToday = false
            };
            Save();
            string seedName = LocManager.Get(PlantDefs[seedId].NameKey);
            ConsoleHelper.WriteSuccess(LocManager.Get("garden_planted", seedName, plotIdx + 1));
            ConsoleHelper.WriteLine();
            // Planting spends one action and reports "garden" to TaskManager.
            Program.days.change_action(1); Program.days.save();
            TaskManager.OnAction("garden");
        }

        public static void Water()
        {
            Load();
            if (!GrowthStage.CanGarden)
            {
                ConsoleHelper.WriteCat(LocManager.Get("garden_locked")); ConsoleHelper.WriteLine(); return;
            }
            int watered = 0;
            for (int i = 0; i < PlotCount; i++)
            {
                // Skips empty plots and plots already watered today, so a second call on the same
                // day adds nothing.
                if (_plots[i].PlantId >= 0 && !_plots[i].WateredToday)
                {
                    _plots[i].WateredToday = true;
                    _plots[i].WateredDays++;
                    watered++;
                }
            }
            Save();
            // Only a watering that reached at least one plot spends an action.
            if (watered > 0)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("garden_watered", watered));
                Program.days.change_action(1); Program.days.save();
                TaskManager.OnAction("water");
            }
            else
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_water_none"));
            }
            ConsoleHelper.WriteLine();
        }

        public static void Harvest(int plotIdx)
        {
            Load();
            if (plotIdx < 0 || plotIdx >= PlotCount || _plots[plotIdx].PlantId < 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_nothing")); ConsoleHelper.WriteLine(); return;
            }
            int day = Program.days?.day ?? 1;
            if (!IsMature(plotIdx, day))
            {
                // rem counts the calendar days still missing. When days have passed but waterings
                // lag, it can be zero or negative and is shown as 1. Example: fishflower (3 days)
                // planted on day 2 and checked on day 6 gives 3 - 4 = -1, shown as 1.
                int rem = PlantDefs[_plots[plotIdx].PlantId].GrowDays - (day - _plots[plotIdx].PlantedDay);
                ConsoleHelper.WriteSystem(LocManager.Get("garden_not_ready", Math.Max(1, rem)));
                ConsoleHelper.WriteLine(); return;
            }
            var d = PlantDefs[_plots[plotIdx].PlantId];
            string plantName = LocManager.Get(d.NameKey);
            // Quantity serves as either a coin amount or an item count.
            int price = d.Quantity;
            // BonusSeason is a 1-based season number, compared to CurrentSeason + 1, and 0 means no
            // bonus. A plant with BonusSeason = 1 gets the bonus when CurrentSeason is 0.
            bool bonus = d.BonusSeason != 0 && (int)SeasonSystem.CurrentSeason + 1 == d.BonusSeason;
            // Goldfish (Quantity 1, BonusSeason 3) yields 2 of item 10 when CurrentSeason is 2.
            // Clover has BonusSeason 0 and always pays 50 coins.
            if (bonus) price *= 2;
            // A drop item of -1 pays coins, and any other value adds Quantity (or twice it) of
            // that item.
            if (d.DropItem == -1)
            {
                ShopManager.AddCoins(price);
                ConsoleHelper.WriteSuccess(LocManager.Get("garden_harvested_coin", plantName, price));
            }
            else
            {
                Program.item?.getitem(d.DropItem, price);
                Program.item?.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("garden_harvested", plantName, price, LocManager.Get("item_name_" + d.DropItem)));
            }
            // The plot is emptied after every harvest; nothing is replanted.
            _plots[plotIdx] = new Plot { PlantId = -1 };
            Save();
            // "cnt_harvest" counts harvests; garden_10 unlocks on the tenth.
            int cnt = MarkerManager.GetInt("cnt_harvest", 0) + 1;
            MarkerManager.Set("cnt_harvest", cnt.ToString());
            if (cnt >= 1)
            {
                Program.achievements?.Unlock("garden_first");
            }
            if (cnt >= 10)
            {
                Program.achievements?.Unlock("garden_10");
            }
            // Keyed by drop item, not by plant index. The eight drop items in PlantDefs are all
            // distinct, so each key maps to one plant, with clover using "grown_plant_-1".
            MarkerManager.Set("grown_plant_" + d.DropItem, "1");
            CheckAllPlants();
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Unlocks garden_all once every plant has been harvested at least once, stopping at the
        /// first missing marker.
        /// </summary>
        private static void CheckAllPlants()
        {
            for (int i = 0; i < PlantDefs.Length; i++)
            {
                if (!MarkerManager.Has("grown_plant_" + PlantDefs[i].DropItem)) return;
            }
            Program.achievements?.Unlock("garden_all");
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("garden_title"), ConsoleColor.Green);
            ConsoleHelper.WriteLine();
            if (!GrowthStage.CanGarden)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_locked")); ConsoleHelper.WriteLine();
                return;
            }
            int day = Program.days?.day ?? 1;
            for (int i = 0; i < PlotCount; i++)
            {
                Plot p = _plots[i];
                string icon, desc;
                if (p.PlantId < 0) { icon = "[ ]"; desc = LocManager.Get("garden_empty"); }
                else if (IsMature(i, day)) { icon = "[★]"; desc = LocManager.Get("garden_ready"); }
                else
                {
                    // Shows elapsed days over GrowDays. Elapsed can pass grow when waterings lag,
                    // since ripeness needs both.
                    int elapsed = day - p.PlantedDay;
                    int grow = PlantDefs[p.PlantId].GrowDays;
                    icon = "[~]";
                    desc = LocManager.Get(PlantDefs[p.PlantId].NameKey) + " (" + elapsed + "/" + grow + "d)" +
                           (p.WateredToday ? " " + LocManager.Get("garden_watered_icon") : "");
                }
                // Plots are numbered from 1 on screen, matching plotIdx + 1 in the planting
                // message.
                ConsoleHelper.WriteColored("  地" + (i + 1) + " " + icon + " ", ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(desc, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("garden_hint"), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }
    }
}
