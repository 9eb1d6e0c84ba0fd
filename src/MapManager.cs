/*
 * Holds the fixed set of places, the player's current place and the travel rules as process-wide
 * static state. Initialize must run first: it builds the place array, a case-insensitive lookup
 * keyed by both id and localized name, and the per-place interactive events; most public methods
 * return early or fall back when it has not run. Travel resolves typed input through FuzzyMatch
 * and checks the Program.haogan value against each place's RequiredAffection. It then moves,
 * spends one day action, and rolls an ambient or interactive event, a possible item drop, and
 * visit counters and achievements through TrackTravel. GoHome is a shorter path home, and all
 * random draws share one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace 猫娘
{
    public static class MapManager
    {
        // ===== 地点数据 =====
        private static Location[] _locations;

        // 地点名称 → Location 的快速查找
        private static Dictionary<string, Location> _locDict;

        // ===== 当前地点状态 =====
        private static string _currentLocation = "home";

        // 随机数
        private static Random _rand = new Random();
        /// <summary>
        /// Every draw from _rand in this class is taken under this lock, since System.Random is not
        /// safe for concurrent use.
        /// </summary>
        private static readonly object _randLock = new object();

        // 战利品掉落表
        private static readonly int[] GenericDropTable = { 0, 0, 0, 1, 1, 3, 4 };
        /// <summary>
        /// Each table holds item ids drawn uniformly by index, so a repeated id is proportionally
        /// likelier: in ParkDropTable ids 0 and 3 each fill two of seven slots, a 2/7 chance each,
        /// while 4, 7 and 8 get 1/7 each.
        /// </summary>
        private static readonly int[] ParkDropTable = { 0, 0, 3, 3, 4, 7, 8 };
        private static readonly int[] StreetDropTable = { 0, 1, 1, 2, 4, 5, 6 };
        private static readonly int[] CafeDropTable = { 0, 1, 5, 5, 6, 6, 8 };
        private static readonly int[] BeachDropTable = { 0, 2, 2, 5, 7, 12, 13 };
        private static readonly int[] AmuseDropTable = { 0, 3, 3, 6, 7, 7, 15 };
        private static readonly int[] MtnDropTable = { 0, 2, 9, 10, 11, 14, 16 };
        /// <summary>
        /// This table has eight entries, so a single entry here is a 1/8 chance and the doubled id
        /// 10 is 2/8.
        /// </summary>
        private static readonly int[] HotspringDropTable = { 0, 5, 6, 9, 10, 10, 11, 18 };

        // ===== 交互事件 =====
        // 每个地点的交互事件定义：格式 "type|description"
        private static Dictionary<string, string[]> _interactiveEvents;

        // ===== 初始化地点 =====
        public static void Initialize()
        {
            // 每个地点的环境事件表
            var homeEvents = LocManager.GetList("loc_home_events");
            // Each list is fetched once here, so ambient text stays in the language loaded when
            // Initialize ran; TriggerLocationEvent picks from these and skips a place whose list
            // is null or empty.
            var parkEvents = LocManager.GetList("loc_park_events");
            var streetEvents = LocManager.GetList("loc_street_events");
            var cafeEvents = LocManager.GetList("loc_cafe_events");
            var beachEvents = LocManager.GetList("loc_beach_events");
            var amuseEvents = LocManager.GetList("loc_amuse_events");
            var mtnEvents = LocManager.GetList("loc_mtn_events");
            var hotspringEvents = LocManager.GetList("loc_hotspring_events");

            // RequiredAffection rises from 0 to 80 along this array; a place is reachable once
            // Program.haogan.get() is at least that value, so a value of 10 unlocks street but not
            // cafe.
            _locations = new Location[]
            {
                new Location
                {
                    // Ids are the keys used by _currentLocation, the interactive event table, the
                    // visit_count_ and visited_ markers and the id checks in Travel and
                    // PlayTravelAnimation, so renaming one means changing all of those together.
                    Id = "home",
                    Name = LocManager.Get("loc_home_name"),
                    Description = LocManager.Get("loc_home_desc"),
                    RequiredAffection = 0,
                    Emoji = "[家]",
                    Events = homeEvents,
                    DropTable = null // 家里不掉落
                },
                new Location
                {
                    Id = "park",
                    Name = LocManager.Get("loc_park_name"),
                    Description = LocManager.Get("loc_park_desc"),
                    RequiredAffection = 0,
                    Emoji = "[园]",
                    Events = parkEvents,
                    DropTable = ParkDropTable
                },
                new Location
                {
                    Id = "street",
                    Name = LocManager.Get("loc_street_name"),
                    Description = LocManager.Get("loc_street_desc"),
                    RequiredAffection = 10,
                    Emoji = "[街]",
                    Events = streetEvents,
                    DropTable = StreetDropTable
                },
                new Location
                {
                    Id = "cafe",
                    Name = LocManager.Get("loc_cafe_name"),
                    Description = LocManager.Get("loc_cafe_desc"),
                    RequiredAffection = 20,
                    Emoji = "[啡]",
                    Events = cafeEvents,
                    DropTable = CafeDropTable
                },
                new Location
                {
                    Id = "beach",
                    Name = LocManager.Get("loc_beach_name"),
                    Description = LocManager.Get("loc_beach_desc"),
                    RequiredAffection = 30,
                    Emoji = "[海]",
                    Events = beachEvents,
                    DropTable = BeachDropTable
                },
                new Location
                {
                    Id = "amusement",
                    Name = LocManager.Get("loc_amuse_name"),
                    Description = LocManager.Get("loc_amuse_desc"),
                    RequiredAffection = 50,
                    Emoji = "[乐]",
                    Events = amuseEvents,
                    DropTable = AmuseDropTable
                },
                new Location
                {
                    Id = "mountain",
                    Name = LocManager.Get("loc_mtn_name"),
                    Description = LocManager.Get("loc_mtn_desc"),
                    RequiredAffection = 70,
                    Emoji = "[山]",
                    Events = mtnEvents,
                    DropTable = MtnDropTable
                },
                new Location
                {
                    Id = "hotspring",
                    Name = LocManager.Get("loc_hotspring_name"),
                    Description = LocManager.Get("loc_hotspring_desc"),
                    RequiredAffection = 80,
                    Emoji = "[泉]",
                    Events = hotspringEvents,
                    DropTable = HotspringDropTable
                }
            };

            // Case-insensitive keys let "PARK" or "Park" resolve to the same place; because both
            // Id and localized Name are keys, a later place whose Name equals an earlier key
            // replaces it in the lookup.
            _locDict = new Dictionary<string, Location>(StringComparer.OrdinalIgnoreCase);
            foreach (var loc in _locations)
            {
                _locDict[loc.Id] = loc;
                // Registering the Name as well is what lets Travel accept the displayed name. The
                // interactive event strings built below embed Program.name at this moment, so a
                // later change to it shows up only after Initialize runs again.
                _locDict[loc.Name] = loc;
            }

            // ===== 交互事件定义 =====
            _interactiveEvents = new Dictionary<string, string[]>
            {
                ["park"] = new[]
                {
                    "park_butterfly|" + LocManager.Get("event_park_butterfly_msg", Program.name),
                    "park_cat|" + LocManager.Get("event_park_cat_msg", Program.name)
                },
                ["street"] = new[]
                {
                    "street_food|" + LocManager.Get("event_street_food_msg", Program.name),
                    "street_shop|" + LocManager.Get("event_street_shop_msg", Program.name)
                },
                ["cafe"] = new[]
                {
                    "cafe_other|" + LocManager.Get("event_cafe_other_msg", Program.name),
                    "cafe_menu|" + LocManager.Get("event_cafe_menu_msg", Program.name)
                },
                ["beach"] = new[]
                {
                    "beach_shell|" + LocManager.Get("event_beach_shell_msg", Program.name),
                    "beach_swim|" + LocManager.Get("event_beach_swim_msg", Program.name)
                },
                ["amusement"] = new[]
                {
                    "amusement_food|" + LocManager.Get("event_amuse_food_msg", Program.name),
                    "amusement_photo|" + LocManager.Get("event_amuse_photo_msg", Program.name)
                },
                ["mountain"] = new[]
                {
                    "mountain_echo|" + LocManager.Get("event_mtn_echo_msg", Program.name),
                    "mountain_stone|" + LocManager.Get("event_mtn_stone_msg", Program.name)
                },
                ["hotspring"] = new[]
                {
                    "hotspring_steam|" + LocManager.Get("event_hotspring_steam_msg", Program.name),
                    "hotspring_egg|" + LocManager.Get("event_hotspring_egg_msg", Program.name)
                },
                ["home"] = new[]
                {
                    "home_window|" + LocManager.Get("event_home_window_msg", Program.name)
                }
            };
        }

        // ===== 获取地点 =====
        public static Location GetLocation(string id)
        {
            // Before Initialize the lookup is null and every id resolves to null.
            if (_locDict == null) return null;
            _locDict.TryGetValue(id, out var loc);
            return loc;
        }

        // ===== 获取当前地点 =====
        public static string CurrentLocation => _currentLocation;
        public static string CurrentLocationName
        {
            get
            {
                // Falls back to the home display name when the current id has no entry, as happens
                // before Initialize.
                var loc = GetLocation(_currentLocation);
                return loc != null ? loc.Name : LocManager.Get("loc_home_name");
            }
        }

        // ===== 模糊匹配 =====
        private static Location FuzzyMatch(string input)
        {
            // Resolves user text in three stages: exact case-insensitive key lookup, then a
            // substring search, then a console prompt when the substring search is ambiguous. It
            // returns null for no match or a cancelled pick.
            if (_locations == null) return null;
            string lower = input.ToLowerInvariant();

            // 直接匹配
            if (_locDict.TryGetValue(input, out var exact))
                return exact;

            // 部分匹配
            var candidates = new List<Location>();
            foreach (var loc in _locations)
            {
                // Name is searched with the input as typed (ordinal, case-sensitive), while Id is
                // searched with the lowercased input, since every Id here is lowercase. For input
                // "m" the ids home, amusement and mountain all match, so at least three candidates
                // reach the prompt.
                if (loc.Name.Contains(input) || loc.Id.Contains(lower))
                    candidates.Add(loc);
            }

            if (candidates.Count == 0) return null;
            if (candidates.Count == 1) return candidates[0];

            // 多个匹配：列出让玩家选
            ConsoleHelper.WriteSystem(LocManager.Get("map_ambiguous"));
            ConsoleHelper.WriteLine();
            for (int i = 0; i < candidates.Count; i++)
            {
                ConsoleHelper.WriteColoredLine($"  [{i + 1}] {candidates[i].Emoji} {candidates[i].Name}", ConsoleColor.Yellow);
            }
            ConsoleHelper.WriteColored(LocManager.Get("map_ambiguous_pick"), ConsoleColor.Yellow);
            // Blocks on console input; a null read, a non-number or an out-of-range pick falls
            // through to the cancel message, and Travel then also prints its unknown-place
            // message.
            var pick = Console.ReadLine()?.Trim();
            // Choices are shown 1-based, so typing 2 selects candidates[1].
            if (int.TryParse(pick, out int idx) && idx >= 1 && idx <= candidates.Count)
                return candidates[idx - 1];

            ConsoleHelper.WriteSystem(LocManager.Get("map_ambiguous_cancel"));
            ConsoleHelper.WriteLine();
            return null;
        }

        // ===== 显示地图 =====
        public static void ShowLocations()
        {
            if (_locations == null)
            {
                ConsoleHelper.WriteError(LocManager.Get("map_no_init"));
                return;
            }

            ConsoleHelper.DrawBox(LocManager.Get("map_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            // 当前位置
            ConsoleHelper.WriteColored(LocManager.Get("map_current", CurrentLocationName), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();

            // Read once so every row is judged against the same value.
            int haoganVal = Program.haogan.get();
            foreach (var loc in _locations)
            {
                bool unlocked = haoganVal >= loc.RequiredAffection;
                // The star marks the current place, compared by Id.
                string marker = (loc.Id == _currentLocation) ? " ★" : "  ";

                if (unlocked)
                {
                    ConsoleHelper.WriteColored($"{marker}{loc.Emoji} {loc.Name}", ConsoleColor.White);
                    // 访问计数
                    int vc = MarkerManager.GetInt("visit_count_" + loc.Id, 0);
                    // Uses the same marker TrackTravel increments; a count of zero leaves out the
                    // bracket entirely.
                    ConsoleHelper.WriteColoredLine((vc > 0 ? "  [" + LocManager.Get("map_visits", vc) + "]" : "") + $" — {loc.Description}", ConsoleColor.Gray);
                }
                else
                {
                    // Locked places show only the required value, never their name or description.
                    ConsoleHelper.WriteColoredLine($"{marker}{LocManager.Get("map_locked", loc.RequiredAffection)}", ConsoleColor.DarkGray);
                }
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("map_hint"));
            ConsoleHelper.WriteLine();
        }

        // ===== 掉落物品 =====
        private static void DropLocationItem(Location loc)
        {
            // Draws one entry uniformly from the place's table, or from GenericDropTable when the
            // place has none.
            var table = loc.DropTable ?? GenericDropTable;
            int itemId;
            lock (_randLock) { itemId = table[_rand.Next(table.Length)]; }
            // When Program.item is null the drawn id is discarded and nothing is printed;
            // otherwise one unit is added and quantities are saved before the message shows.
            if (Program.item != null)
            {
                Program.item.getitem(itemId, 1);
                Program.item.saveitemquantity();
                string iname = LocManager.Get("item_name_" + itemId);
                ConsoleHelper.WriteSystem(LocManager.Get("map_found_item", iname));
                ConsoleHelper.WriteLine();
            }
        }

        // ===== 出行 =====
        public static bool Travel(string locationName)
        {
            // Returns true only when the player actually moved; every rejection prints its own
            // message and returns false without spending a day.
            if (_locations == null)
            {
                ConsoleHelper.WriteError(LocManager.Get("map_no_init"));
                return false;
            }

            if (string.IsNullOrEmpty(locationName))
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_unknown"));
                ConsoleHelper.WriteLine();
                return false;
            }

            var target = FuzzyMatch(locationName);
            if (target == null)
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_unknown"));
                ConsoleHelper.WriteLine();
                return false;
            }

            // Affection is checked after matching, so naming a locked place gives the
            // required-value message rather than the unknown-place one.
            int haoganVal = Program.haogan.get();
            if (haoganVal < target.RequiredAffection)
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_need_affection", target.RequiredAffection));
                ConsoleHelper.WriteLine();
                return false;
            }

            // Choosing the current place still rolls an event but spends no day action, records no
            // visit and returns false.
            if (target.Id == _currentLocation)
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_already_there"));
                ConsoleHelper.WriteLine();
                TriggerLocationEvent();
                return false;
            }

            // 出发动画
            PlayTravelAnimation(target);

            // 切换位置
            _currentLocation = target.Id;

            // 消耗天数
            Program.days.change_action(1);
            // The location switch and the day spend both happen before TriggerLocationEvent, which
            // reads _currentLocation, so the event belongs to the new place.
            Program.days.save();

            ConsoleHelper.WriteLine();

            // 地点环境事件
            TriggerLocationEvent();

            // 偶尔掉落物品
            if (target.Id != "home")
            {
                int drop;
                // Next(100) yields 0 to 99, so values 0 to 29 drop an item, 30 out of 100.
                lock (_randLock) { drop = _rand.Next(100); }
                if (drop < 30)
                {
                    Thread.Sleep(400);
                    DropLocationItem(target);
                }
            }

            // 自动拍照记录
            TrackTravel(target.Id);
            // Arrivals at home through Travel are tracked and recorded here too; GoHome tracks but
            // does not call MemorySystem.RecordTravel.
            MemorySystem.RecordTravel(target.Id);

            return true;
        }

        /// <summary>
        /// Presentation with fixed sleeps totalling 1.5 seconds; it only reads target and does not
        /// touch this class's state.
        /// </summary>
        private static void PlayTravelAnimation(Location target)
        {
            ConsoleHelper.WriteSystem(LocManager.Get("map_depart"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(500);

            // Home gets a plain ellipsis instead of the walking text; beach, mountain, hotspring
            // and amusement add a transport line after it, and hotspring and amusement share the
            // same text key.
            string moveMsg = target.Id != "home"
                ? LocManager.Get("loc_travel_walk")
                : "...";

            ConsoleHelper.WriteSystem("..." + moveMsg);
            if (target.Id == "beach") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_car"));
            if (target.Id == "mountain") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_hike"));
            if (target.Id == "hotspring") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_train"));
            if (target.Id == "amusement") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_train"));

            Thread.Sleep(600);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSuccess(LocManager.Get("map_arrive", target.Name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + target.Description, ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
            Thread.Sleep(400);

            // 猫娘的反应
            string catReaction = LocManager.Get("map_joy", target.Name, (target.Id != "home" ? LocManager.Get("map_joy_out") : LocManager.Get("map_joy_home")));
            ConsoleHelper.WriteCat(catReaction);
            ConsoleHelper.WriteLine();
        }

        // ===== 旅行追踪：拍照 + 成就 + 访问计数 =====
        private static void TrackTravel(string locationId)
        {
            // 首次出行拍照
            PhotoAlbum.Snap("first_travel");

            // 访问计数
            int vc = MarkerManager.GetInt("visit_count_" + locationId, 0) + 1;
            // Stored as a string marker that GetInt parses back with 0 as default, so the first
            // visit writes 1.
            MarkerManager.Set("visit_count_" + locationId, vc.ToString());

            // 逐地点访问成就
            CheckTravelAllAchievement(locationId);

            // 全图访问成就
            CheckAllVisited3Times();

            // 累计旅行成就
            int tCount = MarkerManager.GetInt("cnt_travel", 0) + 1;
            MarkerManager.Set("cnt_travel", tCount.ToString());
            // Checked on every trip, so at a count of 50 both travel_20 and travel_50 are
            // requested; nothing is unlocked while Program.achievements is null.
            if (tCount >= 20) Program.achievements?.Unlock("travel_20");
            if (tCount >= 50) Program.achievements?.Unlock("travel_50");

            // 任务触发
            TaskManager.OnAction("travel");
        }

        /// <summary>
        /// Marks this place visited before scanning, so the current trip counts; travel_all needs a
        /// visited_ marker for every place including home, which any tracked arrival sets, GoHome
        /// included.
        /// </summary>
        private static void CheckTravelAllAchievement(string locationId)
        {
            // 追加已访问地点标记
            MarkerManager.Set("visited_" + locationId, "1");
            if (_locations == null) return;
            bool allVisited = true;
            foreach (var loc in _locations)
            {
                if (!MarkerManager.Has("visited_" + loc.Id)) { allVisited = false; break; }
            }
            if (allVisited)
            {
                Program.achievements?.Unlock("travel_all");
                PhotoAlbum.Snap("all_places");
            }
        }

        // 全图独访 3 次
        private static void CheckAllVisited3Times()
        {
            // Needs at least three tracked visits to every place including home, and returns at
            // the first place below three.
            if (_locations == null) return;
            foreach (var loc in _locations)
            {
                int vc = MarkerManager.GetInt("visit_count_" + loc.Id, 0);
                if (vc < 3) return;
            }
            Program.achievements?.Unlock("travel_allx3");
        }

        // ===== 地点环境事件 =====
        public static void TriggerLocationEvent()
        {
            // A 40% roll may queue an interactive event instead of ambient text; otherwise, or
            // when an event is already pending or the place has none, an ambient line prints and a
            // further 15% roll adds one to Program.haogan.
            var loc = GetLocation(_currentLocation);
            if (loc == null || loc.Events == null || loc.Events.Length == 0) return;

            int chance;
            lock (_randLock) { chance = _rand.Next(100); }
            if (chance < 40)
            {
                // 检查是否有交互事件
                if (string.IsNullOrEmpty(haogan.PendingEvent))
                {
                    // Queuing returns without printing anything; the stored value is the full
                    // "type|description" string, and an already pending event is never
                    // overwritten.
                    string evType = PickLocationInteractiveEvent(_currentLocation);
                    if (!string.IsNullOrEmpty(evType))
                    {
                        haogan.PendingEvent = evType;
                        return; // 交互事件由对话循环处理
                    }
                }
            }

            // 静态环境事件
            Thread.Sleep(400);
            string ev;
            lock (_randLock) { ev = loc.Events[_rand.Next(loc.Events.Length)]; }
            ConsoleHelper.WriteSystem("  [" + loc.Name + "] " + ev);
            ConsoleHelper.WriteLine();

            // 15% 好感度微调
            lock (_randLock) { chance = _rand.Next(100); }
            // chance is reused for a fresh 0 to 99 draw, and values 0 to 14 give the 15%.
            if (chance < 15)
            {
                Thread.Sleep(300);
                // Saved right after the change, as with the day spend in Travel.
                Program.haogan.change(1, true);
                Program.haogan.save();
            }
        }

        /// <summary>
        /// Returns null before Initialize or for a place with no entries; otherwise one entry is
        /// chosen uniformly, e.g. 1/2 for each park event, and home always yields its single entry.
        /// </summary>
        private static string PickLocationInteractiveEvent(string locationId)
        {
            if (_interactiveEvents == null) return null;
            if (!_interactiveEvents.TryGetValue(locationId, out var events) || events.Length == 0)
                return null;
            int idx;
            lock (_randLock) { idx = _rand.Next(events.Length); }
            return events[idx];
        }

        // ===== 回到家 =====
        public static void GoHome()
        {
            // Already home: only an event roll, with no day spent and no visit tracked.
            if (_currentLocation == "home")
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_already_there"));
                ConsoleHelper.WriteLine();
                // 回家后也有环境事件
                TriggerLocationEvent();
                return;
            }

            // Unlike Travel there is no affection check, animation or drop, but one day action is
            // still spent and saved.
            _currentLocation = "home";
            ConsoleHelper.WriteSystem(LocManager.Get("map_go_home"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);
            ConsoleHelper.WriteCat(LocManager.Get("map_home_msg"));
            ConsoleHelper.WriteLine();
            Program.days.change_action(1);
            Program.days.save();

            // 回家后也有环境事件
            TriggerLocationEvent();
            // Runs after the event and counts a home visit, so it can advance cnt_travel and the
            // all-places achievements.
            TrackTravel("home");
        }

        // ===== 重置（周目转生用） =====
        public static void ResetToHome()
        {
            // Only the location is reset; visit counters, visited_ markers and cnt_travel are left
            // as they are.
            _currentLocation = "home";
        }
    }
}
