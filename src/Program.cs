/*
 * Runs a console companion game. Main parses arguments, picks the language and its data directory,
 * loads each saved subsystem, shows the greeting, the daily fortune and date-based events, then
 * loops reading one line at a time. Before each prompt, a pending interactive event on haogan is
 * handled first. Otherwise a line goes to easter eggs, then to the "喵喵" and "nya" prefix handlers,
 * then to argument-taking commands and the localized exact-command table. Handlers read and change
 * shared static state (haogan, days, item, coins, markers) and mostly save right after a change.
 * Restart, update and exit paths flush saves through SafeShutdown or SafeRestart, except reset and
 * the startup update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace 猫娘
{
    public partial class Program
    {
        /// <summary>
        /// Display name substituted as {0} in many lines. ShowWelcome reads it from
        /// Constants.NameFile, trimmed, with a localized default when missing; "nya name" replaces
        /// it untrimmed.
        /// </summary>
        public static string name;
        /// <summary>
        /// How the player is addressed, loaded from Constants.CallFile in ShowWelcome and replaced
        /// by "nya call". GetCallerName, DoNyaNya and DoNyaReg read CallFile directly instead of
        /// this field.
        /// </summary>
        public static string master;
        /// <summary>
        /// Holds the last line read by the main loop. ParseArgs also stores any unrecognized
        /// argument here, a later one replacing an earlier one, and the first prompt overwrites it.
        /// </summary>
        public static string input;
        /// <summary>
        /// These field names match their type names, so C# lets both instance and static members be
        /// reached through them. The code writes 猫娘.haogan and 猫娘.item where it wants the type's
        /// static members (timer, time(), quantity, item_id).
        /// </summary>
        public static haogan haogan = new haogan();
        public static Days days = new Days();
        public static item item = new item();
        /// <summary>
        /// Stays null until InitData creates and loads it, which is why the save and unlock paths
        /// use ?. on it.
        /// </summary>
        public static AchievementManager achievements;
        /// <summary>
        /// Shared generator for responses and rolls; only the item-drop roll in RollItemDrop takes
        /// _randLock.
        /// </summary>
        private static Random rand = new Random();
        private static readonly object _randLock = new object();
        /// <summary>
        /// True while muted. It mirrors the "true"/"false" text in Constants.SpeakFile:
        /// InitSpeakState sets it from that file, DoMute and DoUnmute keep it in step, and DoStatus
        /// shows it.
        /// </summary>
        private static bool jinyan = false;
        /// <summary>
        /// Set by the "win7" argument, or by CheckWin7 on an OS reporting version 6.1. When set, it
        /// skips the updater download and the startup check, makes the update, help and about
        /// commands print sys_win7_block instead of going online, and selects a separate
        /// unknown-command message.
        /// </summary>
        private static bool win7 = false;
        /// <summary>
        /// Its only effect in this class is that the main loop prints the full exception text
        /// instead of swallowing it silently.
        /// </summary>
        private static bool debug = false;
        /// <summary>
        /// Cleared by "-n"/"n" and by "win7". The startup CheckUpdate runs only while this is true
        /// and win7 is false; the manual update commands ignore it.
        /// </summary>
        private static bool updateCheck = true;
        /// <summary>
        /// Stays -1 until ShowDailyFortune rolls 0 to 9 on the first start of a day, or SetFortune
        /// assigns it. The Is* predicates below test for 0, 1, 2, 6 and 8, so on a later start the
        /// same day, with no roll, none of them is true unless SetFortune is called.
        /// </summary>
        private static int dailyFortuneType = -1;
        /// <summary>
        /// Kept so CheckWin7 can look for "d"/"-d" and SafeRestart can pass the same arguments to
        /// the new process.
        /// </summary>
        private static string[] startupArgs;
        /// <summary>
        /// Number of starts including this one, taken from the cnt_launch marker in InitData. It
        /// drives the launch achievements and the status screen.
        /// </summary>
        private static int _launchCount;
        /// <summary>
        /// Both tables are built once per process from the active language's command words, so
        /// localized keys only match in the language the program started with. _completions is the
        /// sorted key list offered by ReadLineWithCompletion.
        /// </summary>
        private static Dictionary<string, Action> _exactCommands;
        private static Dictionary<string, Action> _nyaCommands;
        private static List<string> _completions;

        /// <summary>
        /// Saves each subsystem and exits with exitCode. All saves share one try, so an exception
        /// from one skips the saves after it, and the exit still happens. achievements is null
        /// before InitData and is skipped then.
        /// </summary>
        private static void SafeShutdown(int exitCode = 0)
        {
            try
            {
                achievements?.Save();
                MarkerManager.Save();
                TaskManager.Save();
                ShopManager.SaveCoins();
                haogan?.save();
                days?.save();
                item?.saveitemquantity();
            }
            catch { }
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Runs the same save sequence as SafeShutdown, then launches a new copy of this executable
        /// and exits.
        /// </summary>
        private static void SafeRestart()
        {
            try
            {
                achievements?.Save();
                MarkerManager.Save();
                TaskManager.Save();
                ShopManager.SaveCoins();
                haogan?.save();
                days?.save();
                item?.saveitemquantity();
            }
            catch { }
            // The new process is started before this one exits, so the command line the user
            // started with is kept. Under Mono this one waits for it, so it keeps the terminal.
            string exe = Assembly.GetExecutingAssembly().Location;
            // The original arguments are joined with single spaces into one command-line string
            // for the new process.
            string extraArgs = startupArgs != null ? string.Join(" ", startupArgs) : "";
            Process child = Process.Start(exe, extraArgs);
            // On Unix, haogan's timer is stopped before waiting, so its Elapsed handler stops
            // running in this process while the child uses the console.
            if (Environment.OSVersion.Platform == PlatformID.Unix) { haogan.timer.Stop(); child.WaitForExit(); }
            Environment.Exit(0);
        }

        /// <summary>
        /// Passes a roll of 0 to 5 to item.probability_getitem (the upper bound of Next is
        /// exclusive) and saves quantities right away. Called after pet, hug, whine, tease, joke
        /// and chat.
        /// </summary>
        public static void RollItemDrop()
        {
            lock (_randLock) { item.probability_getitem(rand.Next(0, 6)); }
            item.saveitemquantity();
        }

        /// <summary>
        /// Each WebClient download in this class is made through this helper, so they all send a
        /// User-Agent carrying the assembly version.
        /// </summary>
        private static WebClient NewWebClient()
        {
            WebClient wc = new WebClient();
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            wc.Headers.Add("User-Agent", $"NekoCat/{v} (Windows; .NET; https://nekocat.example/neko-girl)");
            return wc;
        }

        /// <summary>
        /// Returns the MD5 of the file as 32 lowercase hex characters with no dashes, the form
        /// Constants.UpdateExeMD5 is compared against. File.OpenRead throws when the file is
        /// missing or locked, so callers that must not fail wrap this in try.
        /// </summary>
        public static string CalculateMD5Hash(string filePath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
                return BitConverter.ToString(md5.ComputeHash(stream))
                    .Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// True only when b falls on a later calendar day than a; time of day is ignored, and the
        /// same day gives false. Year is compared first, then month, then day. So a on the 31st of
        /// one month and b on the 1st of the next gives true, even though b.Day is smaller.
        /// </summary>
        public static bool riqiduibi(DateTime a, DateTime b)
        {
            if (b.Year > a.Year) return true;
            if (b.Year == a.Year)
            {
                if (b.Month > a.Month) return true;
                if (b.Month == a.Month) return b.Day > a.Day;
            }
            return false;
        }

        /// <summary>
        /// Startup order matters. ParseArgs sets win7, debug and updateCheck before CheckWin7 and
        /// InitData read them. InitData loads markers, haogan, days and items before the welcome,
        /// fortune, birthday and event checks use them.
        /// </summary>
        private static void Main(string[] args)
        {
            startupArgs = args;
            Console.OutputEncoding = Encoding.UTF8;
            Console.Title = "猫娘";
            ParseArgs(args);
            CheckWin7();
            LocManager.Init();
            ShowStartupAnimation();
            InitData();
            ShowWelcome();
            ShowDailyFortune();
            BirthdaySystem.Trigger();
            CheckMasterBirthday();
            RandomEvents.TriggerDailyEvent();
            RandomEvents.CheckLateNight();
            EasterEggs.CheckDateEasterEgg();
            HolidaySystem.CheckToday();

            // The catch keeps the loop running after any exception from a handler, and the error
            // is shown only in debug mode. If HandleInteractiveEvent throws before clearing
            // PendingEvent, the same event is offered again on the next pass.
            while (true)
            {
                try
                {
                    // A pending event takes over the turn: the prompt is not shown and no line is
                    // read until HandleInteractiveEvent has consumed the event.
                    if (!string.IsNullOrEmpty(haogan.PendingEvent))
                    {
                        HandleInteractiveEvent();
                        days.CheckDayEnd();
                        continue;
                    }
                    // Day-end processing runs before every prompt and after each event, so it
                    // happens between commands rather than inside them.
                    days.CheckDayEnd();
                    ConsoleHelper.WriteColored("> ", ConsoleColor.White);
                    input = ConsoleHelper.ReadLineWithCompletion(_completions);
                    if (string.IsNullOrEmpty(input)) continue;
                    // Checks run in order and the first match ends the turn. Easter eggs can claim
                    // any line. Then lines starting with "喵喵" or "nya" (any case) are always
                    // consumed by ProcessPrefixCommand, even when unknown. Only the rest reach
                    // ProcessCommand.
                    if (EasterEggs.TryTrigger(input)) continue;
                    if (ProcessPrefixCommand(input)) continue;
                    ProcessCommand(input);
                }
                catch (Exception ex)
                {
                    if (debug) ConsoleHelper.WriteError(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Each argument is handled on its own, so order only matters for the default case.
        /// "d"/"-d" is skipped here and read later by CheckWin7. "MD5" writes the hash of 猫娘.exe in
        /// the current directory to MD5.txt, and startup then continues normally.
        /// </summary>
        private static void ParseArgs(string[] args)
        {
            if (args.Length == 0) return;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg)
                {
                    case "-d": case "d":
                        continue;
                    // "win7" both forces the reduced mode and disables the startup update check.
                    case "win7":
                        updateCheck = false;
                        win7 = true;
                        continue;
                    case "-n": case "n":
                        updateCheck = false;
                        continue;
                    case "MD5":
                        using (var writer = new StreamWriter("MD5.txt", false))
                        {
                            writer.Write(CalculateMD5Hash("猫娘.exe"));
                            writer.Flush();
                        }
                        continue;
                    case "debug": case "-debug":
                        debug = true;
                        continue;
                    // Any other argument lands in input; with several, the last one remains.
                    default:
                        input = args[i];
                        continue;
                }
            }
        }

        /// <summary>
        /// Detects an OS reporting version 6.1 and, unless started with "d" or "-d", switches to
        /// win7 mode. There it writes two launcher batch files in the current directory, each only
        /// if missing: one passing "win7", one passing "-d". It then pauses so the messages can be
        /// read: 5 seconds always, plus 2.5 seconds for each file written.
        /// </summary>
        private static void CheckWin7()
        {
            OperatingSystem os = Environment.OSVersion;
            string major = os.Version.Major.ToString();
            string minor = os.Version.Minor.ToString();
            bool modeD = false;
            if (startupArgs != null)
                foreach (var a in startupArgs)
                    if (a == "d" || a == "-d") { modeD = true; break; }

            if (major == "6" && minor == "1" && !modeD)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_mode"));
                ConsoleHelper.WriteLine();

                if (!File.Exists("win7兼容模式.bat"))
                {
                    // Each launcher uses start with an empty title argument and the quoted full
                    // path of this executable, so the path may contain spaces.
                    string bat = "start \"\" \"" + Assembly.GetExecutingAssembly().Location + "\" win7";
                    File.WriteAllText("win7兼容模式.bat", bat, Encoding.GetEncoding("GB2312"));
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_script_gen"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(2500);
                }
                if (!File.Exists("完整运行猫娘.bat"))
                {
                    // The "-d" launcher makes the next start skip this whole block. win7 then
                    // stays false and the online features stay enabled.
                    string bat = "start \"\" \"" + Assembly.GetExecutingAssembly().Location + "\" -d";
                    File.WriteAllText("完整运行猫娘.bat", bat, Encoding.GetEncoding("GB2312"));
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_script_full"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(2500);
                }
                win7 = true;
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Plays a short loading animation. Next(2, 4) yields 2 or 3, and the loop runs while
        /// rounds &gt; 1, so one or two cycles of six frames are shown. Each frame lasts 150 to 199
        /// ms and is cleared before the next.
        /// </summary>
        private static void ShowStartupAnimation()
        {
            var animRand = new Random();
            int rounds = animRand.Next(2, 4);
            for (; rounds > 1; rounds--)
            {
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + ".", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "..", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "....", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "......", ConsoleColor.Yellow);
                Thread.Sleep(animRand.Next(150, 200)); Console.Clear();
            }
        }

        /// <summary>
        /// Moves save files with their old names from Constants.DataDir to the paths
        /// SaveHelper.GetPath gives for the current constants. A file is left where it is when it
        /// is absent, when its entry maps to null, or when the new path already exists. A failed
        /// move is ignored, and that file simply stays put.
        /// </summary>
        private static void MigrateOldFiles()
        {
            string olddir = Constants.DataDir;
            if (!Directory.Exists(olddir)) return;
            // The two story entries map to null, so this loop leaves them; InitData later hands
            // the same names to MarkerManager.MigrateFromFile.
            var map = new Dictionary<string, string>
            {
                { "好感度.nyasave", Constants.AffectionFile },
                { "item.nyasave", Constants.ItemFile },
                { "item_quantity.nyasave", Constants.ItemQuantityFile },
                { "achievements.nyasave", Constants.AchievementFile },
                { "coins.nyasave", Constants.CoinsFile },
                { "days.txt", Constants.DaysFile },
                { "register.txt", Constants.RegisterFile },
                { "register_last.txt", Constants.RegisterLastFile },
                { "streak.txt", Constants.StreakFile },
                { "speak.txt", Constants.SpeakFile },
                { "call.txt", Constants.CallFile },
                { "name.txt", Constants.NameFile },
                { "story_25.txt", null },
                { "story_50.txt", null },
            };
            foreach (var kv in map)
            {
                string oldPath = Path.Combine(olddir, kv.Key);
                if (!File.Exists(oldPath)) continue;
                if (kv.Value == null) continue;
                string newPath = SaveHelper.GetPath(kv.Value);
                // Skipping when the target exists also keeps File.Move from throwing, since it
                // does not overwrite an existing file.
                if (File.Exists(newPath)) continue;
                try
                {
                    string dir = Path.GetDirectoryName(newPath);
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    File.Move(oldPath, newPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds all in-memory state for the session. The data directory is chosen from the
        /// current language before anything else, and the command tables are built from that
        /// language. Markers load before the launch counter and marker migrations use them. The
        /// updater checks and the startup update run before any save is loaded. Then days, tasks,
        /// haogan, games, items, achievements, shop, random events and map are initialized in that
        /// order. The speak state comes last because it starts or stops haogan's speaking.
        /// </summary>
        private static void InitData()
        {
            Constants.SetDataDirForLang(LocManager.CurrentLang);
            InitCommandDicts();
            Directory.CreateDirectory(Constants.DataDir);
            MigrateOldFiles();
            MarkerManager.Load();
            // Increments and stores the launch counter on every start; e.g. a stored 9 becomes 10
            // here, which unlocks launch_10 below.
            _launchCount = MarkerManager.GetInt("cnt_launch") + 1;
            MarkerManager.Set("cnt_launch", _launchCount.ToString());
            MarkerManager.MigrateFromFile(Constants.Story100File, "story_100");
            MarkerManager.MigrateFromFile("story_25.txt", "story_25");
            MarkerManager.MigrateFromFile("story_50.txt", "story_50");
            // Outside win7 mode, the updater file is checked on every start. A missing file is
            // fetched quietly by DownloadUpdateTool. A present file whose hash differs from
            // Constants.UpdateExeMD5 is reported with both hashes, and the user is asked whether
            // to fetch it again.
            if (!win7)
            {
                if (!File.Exists(Constants.UpdateExeName))
                {
                    DownloadUpdateTool();
                }
                else
                {
                    try
                    {
                        string curMd5 = CalculateMD5Hash(Constants.UpdateExeName);
                        if (curMd5 != Constants.UpdateExeMD5)
                        {
                            ConsoleHelper.WriteError(LocManager.Get("sys_update_verify_updater_fail"));
                            ConsoleHelper.WriteLine();
                            ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_expected", Constants.UpdateExeMD5), ConsoleColor.DarkGray);
                            ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_actual", curMd5), ConsoleColor.DarkGray);
                            ConsoleHelper.WriteColored(LocManager.Get("sys_update_redl_confirm"), ConsoleColor.Yellow);
                            // The answer is trimmed and lowercased, so "Y" or " y " also confirm.
                            // EnsureUpdateTool's result is not used here; it reports its own
                            // outcome.
                            if (Console.ReadLine()?.Trim().ToLower() == "y")
                            {
                                try { File.Delete(Constants.UpdateExeName); } catch { }
                                EnsureUpdateTool();
                            }
                            else
                            {
                                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_redl_skip"));
                                ConsoleHelper.WriteLine();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ConsoleHelper.WriteColoredLine(LocManager.Get("sys_update_verify_updater_fail") + " (" + ex.Message + ")", ConsoleColor.DarkGray);
                    }
                }
            }
            if (updateCheck && !win7) { CheckUpdate(); }
            // Removes the copy of the executable that the update paths make before launching the
            // updater; when the file is absent nothing happens.
            string bakPath = Assembly.GetExecutingAssembly().Location + Constants.BackupExtension;
            if (File.Exists(bakPath)) { File.Delete(bakPath); }
            Thread.Sleep(100);
            days.initialization();
            days.load();
            TaskManager.Initialize();
            haogan.initialization();
            haogan.load();
            games gameSystem = new games();
            gameSystem.initialization();
            // Subscribes haogan's Elapsed handler to the timer reached through the type. InitData
            // runs once per process, so it is attached once.
            猫娘.haogan.timer.Elapsed += haogan.Timer_Elapsed;
            item.initialization();
            InitItems();
            achievements = new AchievementManager();
            achievements.Load();
            PhotoAlbum.Snap("first_run");
            // Thresholds are checked on each start from highest to lowest; e.g. a count of 120
            // calls Unlock for launch_100, launch_50 and launch_10 again each time.
            if (_launchCount >= 500) { achievements.Unlock("launch_500"); }
            if (_launchCount >= 100) { achievements.Unlock("launch_100"); }
            if (_launchCount >= 50) { achievements.Unlock("launch_50"); }
            if (_launchCount >= 10) { achievements.Unlock("launch_10"); }
            ShopManager.Initialize();
            ShopManager.LoadCoins();
            RandomEvents.Initialize();
            MapManager.Initialize();
            InitSpeakState();
        }

        /// <summary>
        /// Makes sure the item tables hold Constants.ItemCount entries. Names and descriptions are
        /// built from localized strings when no item save loads, and quantities are zero-filled
        /// when none load. A saved table of the wrong length is rebuilt (names only) or migrated
        /// (quantities). The per-item values are always reset from Constants.DefaultItemAffection,
        /// so they come from constants on each start, and that array needs at least ItemCount
        /// entries.
        /// </summary>
        private static void InitItems()
        {
            int maxCount = Constants.ItemCount;
            if (!item.loaditem())
            {
                item.setid(maxCount);
                for (int i = 0; i < maxCount; i++)
                {
                    item.setname(LocManager.Get("item_name_" + i.ToString()), i);
                    item.setdescription(i, LocManager.Get("item_desc_" + i.ToString()));
                }
                item.saveitem();
            }
            if (!item.loaditemquantity())
            {
                item.setquantity(maxCount);
                for (int i = 0; i < maxCount; i++) item.setitemquantity(i, 0);
                item.saveitemquantity();
            }
            // Unlike the first-run path above, this rebuild sets names but not descriptions.
            if (!item.integrity_id(maxCount))
            {
                item.setid(maxCount);
                for (int i = 0; i < maxCount; i++)
                    item.setname(LocManager.Get("item_name_" + i.ToString()), i);
                item.saveitem();
            }
            if (!item.integrity_quantity(maxCount))
            {
                item.migrate_quantity(maxCount);
                item.saveitemquantity();
            }
            item.setitemhaogan(maxCount);
            for (int i = 0; i < maxCount; i++) item.setitemhaogan_value(i, Constants.DefaultItemAffection[i]);
        }

        /// <summary>
        /// Only the exact text "true" in Constants.SpeakFile starts muted. A missing file, "false",
        /// or any other content (including "True") starts speaking with the same 30000 and 300000
        /// arguments DoUnmute uses.
        /// </summary>
        private static void InitSpeakState()
        {
            if (SaveHelper.FileExists(Constants.SpeakFile))
            {
                string stored = SaveHelper.ReadFirstLine(Constants.SpeakFile);
                if (stored == "false")
                {
                    jinyan = false;
                    haogan.speak(30000, 300000);
                }
                else if (stored == "true")
                {
                    jinyan = true;
                    haogan.speak(false);
                }
                else
                {
                    jinyan = false;
                    haogan.speak(30000, 300000);
                }
            }
            else
            {
                jinyan = false;
                haogan.speak(30000, 300000);
            }
        }

        /// <summary>
        /// Returns only the spaces. Visual width counts each character above 127 as two columns, as
        /// wide CJK glyphs take, and the padding is half of what is left of 32. E.g. a 6-character
        /// Chinese banner has width 12, giving (32 - 12) / 2 = 10 spaces; a banner wider than 32
        /// gets none.
        /// </summary>
        private static string PadWelcomeText(string text)
        {
            int visualWidth = 0;
            foreach (char c in text) visualWidth += c > 127 ? 2 : 1;
            int totalWidth = 32;
            int pad = (totalWidth - visualWidth) / 2;
            if (pad < 0) pad = 0;
            return new string(' ', pad);
        }

        /// <summary>
        /// Loads master and name and works out whether today's sign-in is still open. It then draws
        /// the banner, greets with the matching sign-in message and refreshes the console title.
        /// </summary>
        private static void ShowWelcome()
        {
            // A missing file or null text gives the localized default. A file that exists but is
            // empty or blank gives an empty string, since Trim of "" is not null.
            if (SaveHelper.FileExists(Constants.CallFile))
                master = SaveHelper.ReadAllText(Constants.CallFile)?.Trim() ?? LocManager.Get("default_master");
            else
                master = LocManager.Get("default_master");
            if (SaveHelper.FileExists(Constants.NameFile))
                name = SaveHelper.ReadAllText(Constants.NameFile)?.Trim() ?? LocManager.Get("default_name");
            else
                name = LocManager.Get("default_name");
            // With no register file, the count stays 0 and sign-in is shown as open. A count that
            // fails to parse also reads as 0, and a last date that fails to parse leaves
            // canRegister true.
            int registerCount = 0;
            bool canRegister = true;
            string lastRegDate = "";
            if (SaveHelper.FileExists(Constants.RegisterFile))
            {
                int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile), out registerCount);
                lastRegDate = SaveHelper.ReadFirstLine(Constants.RegisterLastFile) ?? "";
                if (!string.IsNullOrEmpty(lastRegDate))
                {
                    // Sign-in is open when today is a later calendar day than the last sign-in;
                    // e.g. after signing late yesterday evening, it opens again from midnight.
                    try { canRegister = riqiduibi(DateTime.Parse(lastRegDate), DateTime.Now); }
                    catch { }
                }
            }
            string bannerText = LocManager.Get("ui_welcome_banner");
            ConsoleHelper.WriteColoredLine("╔══════════════════════════════════╗", ConsoleColor.Yellow);
            ConsoleHelper.WriteColoredLine("║         " + bannerText + PadWelcomeText(bannerText) + "║", ConsoleColor.Yellow);
            ConsoleHelper.WriteColoredLine("╚══════════════════════════════════╝", ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            if (canRegister)
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_remind", master, 猫娘.haogan.time(), registerCount, LocManager.Get("cmd_sign")));
            else
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_done", master, 猫娘.haogan.time(), registerCount));
            ConsoleHelper.WriteLine();
            ConsoleHelper.UpdateTitle();
        }

        /// <summary>
        /// Rolls and shows a fortune only when MarkerManager.CheckDaily("daily_fortune") returns
        /// true. A fresh Random picks a value 0 to 9, which selects the fortune_N text and stays in
        /// dailyFortuneType for the rest of the session.
        /// </summary>
        private static void ShowDailyFortune()
        {
            if (!MarkerManager.CheckDaily("daily_fortune")) return;
            dailyFortuneType = new Random().Next(0, 10);
            ConsoleHelper.DrawBox(LocManager.Get("fortune_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_" + dailyFortuneType.ToString()), ConsoleColor.Yellow);
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Fortune 0 makes DoPet and DoHug start from a base gain of 2 instead of 1.
        /// </summary>
        public static bool IsDoubleAffection() => dailyFortuneType == 0;
        public static bool IsDropBoosted() => dailyFortuneType == 2;
        public static bool IsFishDay() => dailyFortuneType == 6;
        public static bool IsLuckyDay() => dailyFortuneType == 8;
        public static bool IsGoodMood() => dailyFortuneType == 1;
        public static void SetFortune(int type) => dailyFortuneType = type;

        /// <summary>
        /// Returns the trimmed text of Constants.CallFile, or the localized default caller when it
        /// is null, empty or only whitespace.
        /// </summary>
        private static string GetCallerName()
        {
            string cn = SaveHelper.ReadAllText(Constants.CallFile)?.Trim();
            if (string.IsNullOrEmpty(cn)) return LocManager.Get("sys_nya_default_caller");
            return cn;
        }

        /// <summary>
        /// Increments a persistent counter marker and unlocks achId once it reaches goal. E.g.
        /// cnt_whine going from 4 to 5 with goal 5 unlocks whine_5, and every later call passes the
        /// goal again and calls Unlock again.
        /// </summary>
        public static void CountAndAchieve(string marker, int goal, string achId)
        {
            int n = MarkerManager.GetInt(marker) + 1;
            MarkerManager.Set(marker, n.ToString());
            if (n >= goal) achievements?.Unlock(achId);
        }

        /// <summary>
        /// Quiet startup fetch, used only when the updater file is absent. It downloads the file,
        /// hashes it and deletes it again if the hash does not match. Any failure is swallowed, and
        /// the file may simply stay missing.
        /// </summary>
        private static void DownloadUpdateTool()
        {
            if (File.Exists(Constants.UpdateExeName)) return;
            try
            {
                using (var wc = NewWebClient())
                    wc.DownloadFile("https://mirror.nekocat.example/c%23/updata.exe", Constants.UpdateExeName);
                // The hash is checked right after download. A mismatched file is removed, so the
                // next start finds it missing and tries again.
                if (CalculateMD5Hash(Constants.UpdateExeName) != Constants.UpdateExeMD5)
                    try { File.Delete(Constants.UpdateExeName); } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Startup update check. It compares the assembly version with the server's and, on an
        /// exact "y" answer, verifies the updater, backs up the executable, launches the updater
        /// and exits.
        /// </summary>
        private static void CheckUpdate()
        {
            try
            {
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                using (var wc = NewWebClient())
                {
                    // The server's version text is decoded with Encoding.Default and parsed by the
                    // Version constructor. Text it cannot parse throws and ends up in the
                    // sys_update_fail message.
                    byte[] bytes = wc.DownloadData("https://mirror.nekocat.example/c%23/nya-aicoding/version.txt");
                    string rawVersion = Encoding.Default.GetString(bytes);
                    // Only a strictly newer server version prompts; an equal or older one returns
                    // silently.
                    if (currentVersion < new Version(rawVersion))
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", rawVersion,
                            Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                        // The updater is verified (and fetched again if needed) before it is run.
                        if (Console.ReadLine() == "y" && EnsureUpdateTool())
                        {
                            string exe = Assembly.GetExecutingAssembly().Location;
                            // The third argument, true, overwrites any backup left from an earlier
                            // attempt.
                            File.Copy(exe, exe + Constants.BackupExtension, true);
                            // The updater receives the download address, the checksum file address
                            // and the target exe name, and this process then exits so that its exe
                            // can be replaced. It exits without saving: this runs at start, before
                            // the save is loaded, and markers are written as they are set.
                            Process.Start(Constants.UpdateExeName, "https://mirror.nekocat.example/c%23/nya-aicoding/nya.exe https://mirror.nekocat.example/c%23/nya-aicoding/MD5.txt 猫娘.exe");
                            Environment.Exit(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_fail", ex.Message));
            }
        }

        /// <summary>
        /// Manual version of CheckUpdate. It also reports when already current, and when updating
        /// it exits through SafeShutdown so the loaded session is saved first. The answer must be
        /// exactly "y"; anything else returns to the prompt.
        /// </summary>
        private static void DoUpdateCheckCommand()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("sys_checking_update"));
                ConsoleHelper.WriteLine();
                Thread.Sleep(1000);
                try
                {
                    Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    using (var wc = NewWebClient())
                    {
                        byte[] bytes = wc.DownloadData("https://mirror.nekocat.example/c%23/nya-aicoding/version.txt");
                        string rawVersion = Encoding.Default.GetString(bytes);
                        if (currentVersion < new Version(rawVersion))
                        {
                            ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", rawVersion,
                                Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                            if (Console.ReadLine() == "y" && EnsureUpdateTool())
                            {
                                string exe = Assembly.GetExecutingAssembly().Location;
                                File.Copy(exe, exe + Constants.BackupExtension, true);
                                Process.Start(Constants.UpdateExeName, "https://mirror.nekocat.example/c%23/nya-aicoding/nya.exe https://mirror.nekocat.example/c%23/nya-aicoding/MD5.txt 猫娘.exe");
                                // The updater is started before the saves run, so it is already
                                // running while this process writes its data and exits.
                                SafeShutdown(0);
                            }
                        }
                        else if (currentVersion >= new Version(rawVersion))
                        {
                            ConsoleHelper.WriteCat(LocManager.Get("sys_latest"));
                            ConsoleHelper.WriteLine();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", ex.Message));
                }
            }
        }

        /// <summary>
        /// Asks the system to open the archive page. If Process.Start throws, the catch prints the
        /// main and mirror addresses for the user to open by hand.
        /// </summary>
        private static void DoArchive()
        {
            ConsoleHelper.WriteSystem(LocManager.Get("sys_archive_open"));
            ConsoleHelper.WriteLine();
            try
            {
                Process.Start("https://mirror.nekocat.example/cshap/archive/");
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_archive_ok"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_main", "https://nekocat.example/cshap/archive/"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_mirror", "https://mirror.nekocat.example/cshap/archive/"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
            catch
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_archive_fail"));
                ConsoleHelper.WriteColoredLine("  https://nekocat.example/cshap/archive/", ConsoleColor.Cyan);
                ConsoleHelper.WriteColoredLine("  https://mirror.nekocat.example/cshap/archive/", ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Returns true only when, at the end, the updater file exists with the expected hash. A
        /// matching file returns at once. A mismatched or unhashable one is reported with its hash,
        /// deleted and downloaded again, and the new file is hashed before true is returned. A
        /// failed download returns false. A mismatched new file is deleted and also returns false.
        /// </summary>
        private static bool EnsureUpdateTool()
        {
            if (File.Exists(Constants.UpdateExeName))
            {
                string curMd5 = "";
                try { curMd5 = CalculateMD5Hash(Constants.UpdateExeName); if (curMd5 == Constants.UpdateExeMD5) return true; }
                catch { }
                // Reached when the hash differed or hashing threw; in the second case the
                // bracketed value is "".
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_update_verify_updater_fail") + " [" + curMd5 + "]", ConsoleColor.DarkGray);
                try { File.Delete(Constants.UpdateExeName); } catch { }
            }
            try
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_dl_updater"));
                using (var wc = NewWebClient()) wc.DownloadFile("https://mirror.nekocat.example/c%23/updata.exe", Constants.UpdateExeName);
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", ex.Message));
                ConsoleHelper.WriteLine();
                return false;
            }
            try
            {
                string newMd5 = CalculateMD5Hash(Constants.UpdateExeName);
                if (newMd5 != Constants.UpdateExeMD5)
                {
                    ConsoleHelper.WriteError(LocManager.Get("sys_update_verify_updater_fail"));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_expected", Constants.UpdateExeMD5) + "\n" + LocManager.Get("sys_verify_actual", newMd5), ConsoleColor.DarkGray);
                    try { File.Delete(Constants.UpdateExeName); } catch { }
                    return false;
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_verify_updater_fail") + " (" + ex.Message + ")");
                ConsoleHelper.WriteLine();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates without comparing versions. It verifies or fetches the updater, copies the
        /// executable to the backup path, starts the updater and leaves through SafeShutdown. If
        /// the backup copy or the start throws, the error is shown and the session continues.
        /// </summary>
        private static void DoForceUpdate()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("sys_update_ok"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_verify_updater"));
                if (!EnsureUpdateTool()) return;
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));
                ConsoleHelper.WriteLine();
                try
                {
                    string exe = Assembly.GetExecutingAssembly().Location;
                    File.Copy(exe, exe + Constants.BackupExtension, true);
                    Process.Start(Constants.UpdateExeName, "https://mirror.nekocat.example/c%23/nya-aicoding/nya.exe https://mirror.nekocat.example/c%23/nya-aicoding/MD5.txt 猫娘.exe");
                    SafeShutdown(0);
                }
                catch (Exception ex)
                {
                    ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", ex.Message));
                    ConsoleHelper.WriteLine();
                }
            }
        }

        /// <summary>
        /// Saves the session, changes the language and restarts. InitData picks the data directory
        /// from the current language, so these saves land in the old language's directory. The
        /// restarted process picks its directory from whatever language it starts in. The 800 ms
        /// pause keeps the message on screen before the restart.
        /// </summary>
        private static void SwitchLang(string lang)
        {
            haogan.save(); days.save();
            item.saveitem(); item.saveitemquantity();
            achievements?.Save(); ShopManager.SaveCoins();
            LocManager.SetLang(lang);
            ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(800);
            RestartApp();
        }

        /// <summary>
        /// Builds both command tables and the completion list. Keys from lm are the current
        /// language's words, and literal keys cover fixed Chinese, English and Japanese aliases.
        /// The indexer form of the initializer replaces an earlier entry on a duplicate key instead
        /// of throwing, so if a localized word equals a literal key, the later entry wins.
        /// </summary>
        private static void InitCommandDicts()
        {
            Func<string, string> lm = LocManager.Get;
            _exactCommands = new Dictionary<string, Action>
            {
                [lm("cmd_imback")] = () => { ConsoleHelper.WriteCat(lm("ui_hello")); ConsoleHelper.WriteLine(); },
                [lm("cmd_bye")] = () => { ConsoleHelper.WriteCat(lm("ui_bye")); ConsoleHelper.WriteLine(); },
                [lm("cmd_pet")] = DoPet,
                [lm("cmd_hug")] = DoHug,
                [lm("cmd_mute")] = DoMute,
                [lm("cmd_unmute")] = DoUnmute,
                [lm("cmd_reset")] = DoReset,
                [lm("cmd_game")] = DoPlayGame,
                [lm("cmd_jue")] = DoJue,
                [lm("cmd_useitem")] = () => DoUseItem(false),
                [lm("cmd_feed")] = () => DoUseItem(true),
                [lm("cmd_update")] = DoUpdateCheckCommand,
                [lm("cmd_clear")] = () => Console.Clear(),
                [lm("cmd_exit")] = () => SafeShutdown(),
                [lm("cmd_itemlist")] = () => item.getitemlist(),
                [lm("cmd_version")] = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_version_fmt", Assembly.GetExecutingAssembly().GetName().Version)); ConsoleHelper.WriteLine(); },
                [lm("cmd_about")] = DoAbout,
                [lm("cmd_status")] = DoStatus,
                [lm("cmd_joke")] = DoJoke,
                [lm("cmd_chat")] = DoChat,
                [lm("cmd_achievement")] = () => achievements?.DisplayAll(),
                [lm("cmd_shop")] = () => ShopManager.DisplayShop(),
                [lm("cmd_travel")] = () => MapManager.ShowLocations(),
                ["nya go"] = () => MapManager.ShowLocations(),
                [lm("cmd_gohome")] = () => MapManager.GoHome(),
                [lm("cmd_scene")] = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_now_where", MapManager.CurrentLocationName)); ConsoleHelper.WriteLine(); MapManager.TriggerLocationEvent(); TaskManager.OnAction("scene"); },
                ["商人"] = () => WanderingMerchant.DisplayShop(),
                ["merchant"] = () => WanderingMerchant.DisplayShop(),
                ["背包"] = () => InventorySystem.Display(),
                ["bag"] = () => InventorySystem.Display(),
                ["装修"] = () => RoomDecor.DisplayShop(),
                ["decor"] = () => RoomDecor.DisplayShop(),
                ["技能"] = () => SkillTree.Display(),
                ["skills"] = () => SkillTree.Display(),
                ["花园"] = () => GardenSystem.Display(),
                ["garden"] = () => GardenSystem.Display(),
                ["浇水"] = () => GardenSystem.Water(),
                ["water"] = () => GardenSystem.Water(),
                ["烹饪"] = () => CookingSystem.Display(),
                ["cook"] = () => CookingSystem.Display(),
                ["食谱"] = () => CookingSystem.Display(),
                ["recipes"] = () => CookingSystem.Display(),
                ["庭"] = () => GardenSystem.Display(),
                ["水やり"] = () => GardenSystem.Water(),
                ["料理"] = () => CookingSystem.Display(),
                ["レシピ"] = () => CookingSystem.Display(),
                ["钓鱼"] = () => { days.change_action(1); days.save(); TaskManager.OnAction("game"); games g = new games(); g.initialization(); g.FishOnly(); },
                ["fishing"] = () => { days.change_action(1); days.save(); TaskManager.OnAction("game"); games g = new games(); g.initialization(); g.FishOnly(); },
                ["相册"] = () => PhotoAlbum.Display(),
                ["album"] = () => PhotoAlbum.Display(),
                ["アルバム"] = () => PhotoAlbum.Display(),
                ["访客"] = () => NpcVisitor.Display(),
                ["visitor"] = () => NpcVisitor.Display(),
                ["訪問者"] = () => NpcVisitor.Display(),
                [lm("cmd_diary")] = () => CatDiary.Display(),
                [lm("cmd_task")] = () => TaskManager.Display(),
                [lm("cmd_whine")] = DoWhine,
                [lm("cmd_gacha")] = DoGacha,
                [lm("cmd_feast")] = DoFeast,
                [lm("cmd_wish")] = DoWish,
                [lm("cmd_tease")] = DoTease,
                [lm("cmd_theater")] = DoTheater,
                [lm("cmd_treasure")] = DoTreasure,
                [lm("cmd_sign")] = DoRegister,
            };

            // Keys here are lowercase because ProcessPrefixCommand lowercases the whole line
            // before looking them up; a key with capitals would never match.
            _nyaCommands = new Dictionary<string, Action>
            {
                ["nya nya"] = DoNyaNya,
                ["nya restart"] = DoNyaRestart,
                ["nya save"] = () => { haogan.save(); ConsoleHelper.WriteSuccess(lm("ui_save_ok")); ConsoleHelper.WriteLine(); },
                ["nya help"] = DoNyaHelp,
                ["nya archive"] = DoArchive,
                ["nya history"] = DoArchive,
                ["nya lang zh"] = () => SwitchLang("zh"),
                ["nya lang en"] = () => SwitchLang("en"),
                ["nya lang ja"] = () => SwitchLang("ja"),
                ["nya lang cn"] = () => SwitchLang("zh"),
                ["nya lang jp"] = () => SwitchLang("ja"),
                ["nya force-update"] = DoForceUpdate,
                ["nya forceupdate"] = DoForceUpdate,
                ["nya go"] = () => MapManager.ShowLocations(),
                ["nya shop"] = () => ShopManager.DisplayShop(),
                ["nya reg"] = DoNyaReg,
                ["nya export"] = () => DoNyaExport(null),
            };

            // Keys from both tables are merged and sorted; "nya go" is in both tables and so
            // appears twice in the list.
            _completions = new List<string>();
            foreach (var k in _exactCommands.Keys) _completions.Add(k);
            foreach (var k in _nyaCommands.Keys) _completions.Add(k);
            _completions.Sort();
        }

        /// <summary>
        /// Handles commands that carry an argument before trying the exact table, so a line like
        /// "&lt;use key&gt; 3" uses item 3 directly without the interactive menu. Anything
        /// unmatched prints the unknown-command text, with a separate wording in win7 mode.
        /// </summary>
        private static void ProcessCommand(string cmd)
        {
            if (cmd.StartsWith(LocManager.Get("cmd_useitem") + " "))
            { string prefix = LocManager.Get("cmd_useitem") + " "; DoUseItemById(cmd.Substring(prefix.Length).Trim(), false); return; }
            if (cmd.StartsWith(LocManager.Get("cmd_feed") + " "))
            { string prefix = LocManager.Get("cmd_feed") + " "; DoUseItemById(cmd.Substring(prefix.Length).Trim(), true); return; }
            if (cmd.StartsWith(LocManager.Get("cmd_buy") + " ")) { DoBuy(cmd); return; }
            if (cmd.StartsWith(LocManager.Get("cmd_go") + " ") || cmd.StartsWith(LocManager.Get("cmd_goto") + " "))
            {
                string prefix = LocManager.Get("cmd_go") + " ";
                // A line starting with the go word takes the text after it; otherwise the goto
                // word plus one space is cut off. The destination is trimmed before
                // MapManager.Travel.
                string dest = cmd.StartsWith(prefix) ? cmd.Substring(prefix.Length) : cmd.Substring(LocManager.Get("cmd_goto").Length + 1);
                MapManager.Travel(dest.Trim()); return;
            }
            // The number after the first space is passed as typed to PlantAuto but reduced by one
            // for Harvest, so "harvest 1" harvests index 0. A non-number shows the garden instead.
            if (cmd.StartsWith("plant ") || cmd.StartsWith("种植 "))
            { int plot; if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out plot)) GardenSystem.PlantAuto(plot); else GardenSystem.Display(); return; }
            if (cmd.StartsWith("harvest ") || cmd.StartsWith("收获 "))
            { int plot; if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out plot)) GardenSystem.Harvest(plot - 1); else GardenSystem.Display(); return; }
            // A line that starts with "cook " or "烹饪 " but is itself an exact-table key runs that
            // table action instead of being cooked.
            if ((cmd.StartsWith("cook ") || cmd.StartsWith("烹饪 ")) && !_exactCommands.ContainsKey(cmd))
            { CookingSystem.Cook(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            Action action;
            if (_exactCommands.TryGetValue(cmd, out action))
            { action(); return; }
            if (win7) ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd_win7"));
            else ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Returns true when the line was consumed. "喵喵…" repeats "喵!" once per character of the
        /// line; e.g. a four-character line prints it four times. Lines starting with "nya" in any
        /// case are looked up lowercased in _nyaCommands, then matched against argument-taking
        /// prefixes. Anything else prints the unknown-command text, and each such line returns
        /// true.
        /// </summary>
        private static bool ProcessPrefixCommand(string cmd)
        {
            if (cmd.StartsWith("喵喵"))
            { string meow = ""; for (int i = 0; i < cmd.Length; i++) meow += "喵!"; ConsoleHelper.WriteCat(meow); ConsoleHelper.WriteLine(); return true; }
            if (!cmd.StartsWith("nya", StringComparison.OrdinalIgnoreCase)) return false;

            string lower = cmd.ToLowerInvariant();
            Action action;
            if (_nyaCommands.TryGetValue(lower, out action)) { action(); return true; }
            // The handlers receive the original line, so arguments keep their case. They cut fixed
            // lengths: 9 for "nya echo ", "nya call ", "nya name " and "nya value", 11 for "nya
            // export ", 13 for "nya birthday " and 14 for "nya lang load ". Plain "nya export" is
            // served by the table and plain "nya birthday" by the equality test.
            if (lower.StartsWith("nya echo ")) DoNyaEcho(cmd);
            else if (lower.StartsWith("nya call ")) DoNyaCall(cmd);
            else if (lower.StartsWith("nya name ")) DoNyaName(cmd);
            else if (lower.StartsWith("nya value")) DoNyaValue(cmd);
            else if (lower.StartsWith("nya export ")) DoNyaExport(cmd.Substring(11).Trim());
            else if (lower.StartsWith("nya birthday ")) DoNyaBirthday(cmd);
            else if (lower == "nya birthday") DoNyaBirthdayShow();
            else if (lower.StartsWith("nya lang load ")) DoNyaLangLoad(cmd.Substring(14).Trim());
            else if (lower == "nya lang path") DoNyaLangPath();
            else if (lower == "nya lang reset") DoNyaLangReset();
            else { if (win7) ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd_win7")); else ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd")); ConsoleHelper.WriteLine(); }
            return true;
        }

        /// <summary>
        /// The gain starts at 1 (2 on fortune 0), then adds the growth-stage bonus for "pet" and
        /// the mood modifier. The flag passed to haogan.change is whether that total is at least 0.
        /// E.g. fortune 0, growth bonus 1 and mood -1 give change(2, true). One action is spent and
        /// a drop is rolled.
        /// </summary>
        private static void DoPet()
        {
            string[] resp = LocManager.Get("pet_resp").Split('|');
            ConsoleHelper.WriteCat(resp[rand.Next(0, resp.Length)]);
            ConsoleHelper.WriteLine();
            int bonus = IsDoubleAffection() ? 2 : 1;
            bonus += GrowthStage.GetAffectionBonus("pet");
            int moodMod = MoodSystem.GetAffectionModifier();
            haogan.change(bonus + moodMod, bonus + moodMod >= 0);
            haogan.save(); days.change_action(1); days.save();
            TaskManager.OnAction("pet");
            MoodSystem.OnInteraction("pet");
            PhotoAlbum.Snap("first_pet");
            RollItemDrop();
            // bonus here includes the growth bonus, so the fortune_bonus line also appears on a
            // normal day whenever the growth bonus is above 0.
            if (bonus > 1) ConsoleHelper.WriteSuccess(LocManager.Get("fortune_bonus"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Same gain rule as DoPet with the "hug" growth bonus, but no fortune_bonus message is
        /// printed.
        /// </summary>
        private static void DoHug()
        {
            string[] resp = LocManager.Get("hug_resp").Split('|');
            ConsoleHelper.WriteCat(resp[rand.Next(0, resp.Length)]);
            ConsoleHelper.WriteLine();
            int bonus = IsDoubleAffection() ? 2 : 1;
            bonus += GrowthStage.GetAffectionBonus("hug");
            int moodMod = MoodSystem.GetAffectionModifier();
            haogan.change(bonus + moodMod, bonus + moodMod >= 0);
            haogan.save(); days.change_action(1); days.save();
            TaskManager.OnAction("hug");
            MoodSystem.OnInteraction("hug");
            PhotoAlbum.Snap("first_hug");
            RollItemDrop();
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Stops haogan's speaking, changes haogan by 10 with the flag false and spends one action.
        /// It writes "true" to Constants.SpeakFile so the next start stays muted. A second mute
        /// only prints a message.
        /// </summary>
        private static void DoMute()
        {
            if (!jinyan)
            {
                haogan.speak(false);
                ConsoleHelper.WriteCat(LocManager.Get("mute_on", name));
                ConsoleHelper.WriteLine();
                haogan.change(10, false); haogan.save(); days.change_action(1); days.save();
                SaveHelper.WriteAllText(Constants.SpeakFile, "true");
                jinyan = true;
            }
            else
            { ConsoleHelper.WriteSystem(LocManager.Get("mute_already", name)); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Reverses DoMute. It changes haogan by 1, restarts speaking with the same arguments
        /// InitSpeakState uses, writes "false" and unlocks mute_cycle, which is called again on
        /// each later unmute.
        /// </summary>
        private static void DoUnmute()
        {
            if (jinyan)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("unmute_ok", name));
                ConsoleHelper.WriteCat(LocManager.Get("unmute_cat"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true); haogan.save(); days.change_action(1); days.save();
                haogan.speak(true);
                haogan.speak(30000, 300000);
                SaveHelper.WriteAllText(Constants.SpeakFile, "false");
                jinyan = false;
                achievements?.Unlock("mute_cycle");
            }
            else
            { ConsoleHelper.WriteSystem(LocManager.Get("unmute_not", name)); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Only an exact "y" resets; anything else cancels. Unlike SafeRestart, the new process is
        /// started without the original arguments.
        /// </summary>
        private static void DoReset()
        {
            ConsoleHelper.WriteError(LocManager.Get("reset_confirm"));
            ConsoleHelper.WriteLine();
            if (Console.ReadLine() == "y")
            {
                ConsoleHelper.WriteSystem(LocManager.Get("reset_ing"));
                Thread.Sleep(1000);
                // Deletes all save data, then starts a fresh process before exiting. It exits
                // without saving, so the old game in memory is not written back.
                SaveHelper.DeleteDataDir();
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(LocManager.Get("reset_done"));
                Thread.Sleep(3000);
                Process child = Process.Start(Assembly.GetExecutingAssembly().Location);
                if (Environment.OSVersion.Platform == PlatformID.Unix) { haogan.timer.Stop(); child.WaitForExit(); }
                Environment.Exit(0);
            }
            else { ConsoleHelper.WriteSystem(LocManager.Get("reset_cancel")); }
        }

        /// <summary>
        /// The action is counted and saved before the game runs, so it is spent even if the game
        /// throws.
        /// </summary>
        private static void DoPlayGame()
        {
            days.change_action(1); days.save();
            games gameSystem = new games(); gameSystem.initialization(); gameSystem.start();
            TaskManager.OnAction("game");
            PhotoAlbum.Snap("first_game");
        }

        /// <summary>
        /// Lists items and reads an id from the console; a non-number or an exception from useitem
        /// shows ui_use_fail. The task hooks run only after useitem returns, and "feed" is recorded
        /// in addition to "use" when reached through the feed command.
        /// </summary>
        private static void DoUseItem(bool isFeed = false) { ConsoleHelper.WriteCat(LocManager.Get("ui_use_prompt", master)); item.getitemlist(); try { int itemId = int.Parse(Console.ReadLine()); item.useitem(itemId, 1); TaskManager.OnAction("use"); if (isFeed) TaskManager.OnAction("feed"); } catch { ConsoleHelper.WriteCat(LocManager.Get("ui_use_fail", master)); } }
        private static void DoUseItemById(string idStr, bool isFeed = false) { int itemId; if (int.TryParse(idStr, out itemId)) { item.useitem(itemId, 1); TaskManager.OnAction("use"); if (isFeed) TaskManager.OnAction("feed"); } else { ConsoleHelper.WriteCat(LocManager.Get("ui_use_fail", master)); } }

        /// <summary>
        /// Daily sign-in. The first sign-in writes count 1, streak 1 and today's date, and gives 10
        /// coins and one random item. Later sign-ins run only when today is a later calendar day
        /// than the stored date, raising the count and updating the streak. Rewards are 10 coins,
        /// 15 at a streak of 3 to 6, or 25 at 7 and above along with an extra item and the streak_7
        /// achievement, plus one random item each time.
        /// </summary>
        private static void DoRegister()
        {
            if (SaveHelper.FileExists(Constants.RegisterFile))
            {
                DateTime lastDate;
                // An unreadable last date is reported and replaced by DateTime.MinValue, which
                // riqiduibi treats as earlier than today, so sign-in proceeds.
                if (!DateTime.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterLastFile), out lastDate))
                { ConsoleHelper.WriteSystem(LocManager.Get("sys_sign_error")); ConsoleHelper.WriteLine(); lastDate = DateTime.MinValue; }
                if (riqiduibi(lastDate, DateTime.Now))
                {
                    int total; int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile) ?? "0", out total); total++;
                    SaveHelper.WriteAllText(Constants.RegisterFile, total.ToString());
                    // The stored date is overwritten here, but lastDate still holds the previous
                    // value, which is what CalcStreak needs. E.g. signed yesterday with a stored
                    // streak of 6: CalcStreak returns 7, giving 25 coins and two items in total.
                    SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.ToString());
                    int streak = CalcStreak(lastDate);
                    int coinReward = 10; string bonusMsg = "";
                    if (streak >= 7) { coinReward = 25; bonusMsg = LocManager.Get("sign_streak7", streak); item.randomgetitem(1); achievements?.Unlock("streak_7"); }
                    else if (streak >= 3) { coinReward = 15; bonusMsg = LocManager.Get("sign_streak3", streak); }
                    string caller = GetCallerName();
                    ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok", caller, total) + bonusMsg); ConsoleHelper.WriteLine();
                    item.randomgetitem(1); ShopManager.AddCoins(coinReward); ConsoleHelper.WriteLine();
                    achievements?.CheckRegisterAchievements(total);
                    TaskManager.OnAction("sign");
                    PhotoAlbum.Snap("first_sign");
                }
                else { string caller = GetCallerName(); ConsoleHelper.WriteCat(LocManager.Get("sign_fail", caller)); ConsoleHelper.WriteLine(); }
            }
            else
            {
                // The new-player path writes the streak file directly instead of calling
                // CalcStreak.
                SaveHelper.WriteAllText(Constants.RegisterFile, "1"); SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.ToString()); SaveHelper.WriteAllText(Constants.StreakFile, "1");
                string callerName = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : "";
                string nc = !string.IsNullOrEmpty(callerName) ? callerName : LocManager.Get("sys_nya_default_caller");
                ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok_new", nc, 1)); ShopManager.AddCoins(10); item.randomgetitem(1); ConsoleHelper.WriteLine();
                TaskManager.OnAction("sign");
                PhotoAlbum.Snap("first_sign");
            }
        }

        private static void DoNyaEcho(string cmd)
        { try { int rIdx = cmd.IndexOf("-r"); if (rIdx > 0) { int repeat = int.Parse(cmd.Substring(rIdx + 2).Trim()); if (repeat <= 10) { string msg = cmd.Substring(9, rIdx - 10); for (int i = 0; i < repeat; i++) { ConsoleHelper.WriteCat(msg + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); Thread.Sleep(800); } } else { ConsoleHelper.WriteCat(LocManager.Get("sys_nya_echo_limit")); ConsoleHelper.WriteLine(); } } else { ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); } } catch { ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); } }
        /// <summary>
        /// Stores the text after "nya call " as typed, spaces included, in both Constants.CallFile
        /// and master; ShowWelcome trims it on the next start.
        /// </summary>
        private static void DoNyaCall(string cmd) { SaveHelper.WriteAllText(Constants.CallFile, cmd.Substring(9)); master = cmd.Substring(9); ConsoleHelper.WriteSuccess(LocManager.Get("ui_call_ok")); ConsoleHelper.WriteLine(); }
        /// <summary>
        /// Uses the trimmed CallFile text whenever the file exists, even if it is empty.
        /// </summary>
        private static void DoNyaNya() { if (SaveHelper.FileExists(Constants.CallFile)) { string cn = SaveHelper.ReadAllText(Constants.CallFile)?.Trim(); ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya_call", cn)); } else { ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya")); } ConsoleHelper.WriteLine(); }
        /// <summary>
        /// Same as DoNyaCall, but for the name and Constants.NameFile.
        /// </summary>
        private static void DoNyaName(string cmd) { SaveHelper.WriteAllText(Constants.NameFile, cmd.Substring(9)); name = cmd.Substring(9); ConsoleHelper.WriteSuccess(LocManager.Get("ui_setting_name")); ConsoleHelper.WriteLine(); }
        private static void DoNyaRestart() { SafeRestart(); }
        /// <summary>
        /// Outside win7 mode, shows help from a local file in the current directory first:
        /// help_en.txt or help_ja.txt by language, else help.txt. If none exists or reading fails,
        /// the matching help text is downloaded; a failed download prints nya_help_fail.
        /// </summary>
        private static void DoNyaHelp() { if (win7) { ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block")); ConsoleHelper.WriteLine(); } else { string suffix = LocManager.CurrentLang == "en" ? "_en" : LocManager.CurrentLang == "ja" ? "_ja" : ""; string fname = "help" + suffix + ".txt"; if (!File.Exists(fname)) fname = "help.txt"; if (File.Exists(fname)) { try { ConsoleHelper.WriteSystem(File.ReadAllText(fname, Encoding.UTF8)); ConsoleHelper.WriteLine(); return; } catch { } } try { using (var wc = NewWebClient()) { string url = LocManager.CurrentLang == "en" ? "https://mirror.nekocat.example/c%23/nya-aicoding/help_en.txt" : LocManager.CurrentLang == "ja" ? "https://mirror.nekocat.example/c%23/nya-aicoding/help_ja.txt" : "https://mirror.nekocat.example/c%23/nya-aicoding/help.txt"; byte[] bytes = wc.DownloadData(url); ConsoleHelper.WriteSystem(Encoding.UTF8.GetString(bytes)); ConsoleHelper.WriteLine(); } } catch { ConsoleHelper.WriteError(LocManager.Get("nya_help_fail")); } } }
        /// <summary>
        /// Prints the raw sign-in count and last-date strings as stored. The message depends on
        /// whether a caller name is set and whether any sign-in exists.
        /// </summary>
        private static void DoNyaReg() { if (SaveHelper.FileExists(Constants.RegisterFile)) { string count = SaveHelper.ReadFirstLine(Constants.RegisterFile); string date = SaveHelper.ReadFirstLine(Constants.RegisterLastFile); string cn = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : ""; if (!string.IsNullOrEmpty(cn)) ConsoleHelper.WriteCat(LocManager.Get("nya_reg_info", cn, count, date)); else ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call", count, date)); } else { string cn = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : ""; if (!string.IsNullOrEmpty(cn)) ConsoleHelper.WriteCat(LocManager.Get("nya_reg_none", cn)); else ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call_none")); } ConsoleHelper.WriteLine(); }
        /// <summary>
        /// Exports language strings as JSON into Constants.BaseDataDir. No argument exports the
        /// current language, and "all" (any case) exports all languages into lang.json. Any other
        /// code goes through ExportLang, whose null result means an unknown language and stops
        /// before writing.
        /// </summary>
        private static void DoNyaExport(string lang)
        {
            string json; string fname; string msg;
            if (string.IsNullOrEmpty(lang)) { json = LocManager.ExportCurrentLang(); fname = Path.Combine(Constants.BaseDataDir, "lang_" + LocManager.CurrentLang + ".json"); msg = LocManager.Get("sys_export_ok", LocManager.CurrentLang, fname); }
            else if (lang.ToLowerInvariant() == "all") { json = LocManager.ExportAllLangs(); fname = Path.Combine(Constants.BaseDataDir, "lang.json"); msg = LocManager.Get("sys_export_ok", "all", fname); }
            else { json = LocManager.ExportLang(lang); if (json == null) { ConsoleHelper.WriteError(LocManager.Get("sys_export_bad_lang", lang)); ConsoleHelper.WriteLine(); return; } fname = Path.Combine(Constants.BaseDataDir, "lang_" + lang.ToLowerInvariant() + ".json"); msg = LocManager.Get("sys_export_ok", lang.ToLowerInvariant(), fname); }
            // The directory is created before writing so a first export works; write errors are
            // reported instead of propagating.
            try { Directory.CreateDirectory(Constants.BaseDataDir); File.WriteAllText(fname, json, Encoding.UTF8); ConsoleHelper.WriteSuccess(msg); } catch (Exception ex) { ConsoleHelper.WriteError(LocManager.Get("sys_export_fail", ex.Message)); }
            ConsoleHelper.WriteLine();
        }
        private static void RestartApp() { SafeRestart(); }
        /// <summary>
        /// Surrounding quotes are stripped so a pasted quoted path works. SetExternalPath returns
        /// null on success, and the restart then applies the file; otherwise its error text is
        /// printed and nothing restarts.
        /// </summary>
        private static void DoNyaLangLoad(string filePath) { filePath = filePath.Trim('"').Trim(); string err = LocManager.SetExternalPath(filePath); if (err == null) { ConsoleHelper.WriteSuccess("Lang loaded: " + filePath); ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart")); ConsoleHelper.WriteLine(); Thread.Sleep(800); RestartApp(); } else { ConsoleHelper.WriteError("Lang fail: " + err); ConsoleHelper.WriteLine(); } }
        private static void DoNyaLangPath() { string path = LocManager.GetExternalPath(); ConsoleHelper.WriteSystem(path != null ? "Lang: " + path : "Lang: (built-in)"); ConsoleHelper.WriteLine(); }
        private static void DoNyaLangReset() { LocManager.ResetExternalPath(); ConsoleHelper.WriteSuccess("Lang: (built-in)"); ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart")); ConsoleHelper.WriteLine(); Thread.Sleep(800); RestartApp(); }

        /// <summary>
        /// Accepts only two digits, a dash and two digits, so single-digit parts must be
        /// zero-padded; the values are not range-checked. The text is stored as given in the
        /// master_birthday marker, the same form CheckMasterBirthday builds with "MM-dd".
        /// </summary>
        private static void DoNyaBirthday(string cmd)
        {
            string date = cmd.Substring(13).Trim();
            if (Regex.IsMatch(date, @"^\d{2}-\d{2}$"))
            {
                MarkerManager.Set("master_birthday", date);
                ConsoleHelper.WriteSuccess(LocManager.Get("mbday_set", date));
                ConsoleHelper.WriteLine();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("mbday_format"));
                ConsoleHelper.WriteLine();
            }
        }

        private static void DoNyaBirthdayShow()
        {
            string b = MarkerManager.Get("master_birthday");
            if (!string.IsNullOrEmpty(b))
                ConsoleHelper.WriteSystem(LocManager.Get("mbday_show", b));
            else
                ConsoleHelper.WriteSystem(LocManager.Get("mbday_none"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Runs at startup and fires only when the stored birthday equals today's month and day.
        /// The daily check comes after the date test, so the mbday_event marker is consumed only on
        /// the birthday itself. The event gives three random items and changes haogan by 5.
        /// </summary>
        private static void CheckMasterBirthday()
        {
            string b = MarkerManager.Get("master_birthday");
            if (string.IsNullOrEmpty(b)) return;
            string today = DateTime.Now.ToString("MM-dd");
            if (b != today) return;
            if (!MarkerManager.CheckDaily("mbday_event")) return;

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine(LocManager.Get("mbday_title", master), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            string[] lines = LocManager.GetList("mbday_lines");
            // Each line gets {0} replaced with name and {1} with master by plain text substitution
            // rather than string.Format.
            foreach (string line in lines)
                ConsoleHelper.WriteCat(line.Replace("{0}", name).Replace("{1}", master));

            ConsoleHelper.WriteLine();
            item.randomgetitem(3);
            haogan.change(5, true);
            haogan.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("mbday_gift"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// The number after "nya value" is clamped into 0 to Constants.MaxAffection before being
        /// set and saved, so -5 becomes 0. "nya value" alone leaves an empty string, which fails to
        /// parse and prints nya_bad_number.
        /// </summary>
        private static void DoNyaValue(string cmd) {
            int v;
            if (int.TryParse(cmd.Substring(9).Trim(), out v)) {
                v = Math.Max(0, Math.Min(v, Constants.MaxAffection));
                haogan.value(v);
                haogan.save();
                ConsoleHelper.UpdateTitle();
            }
            else { ConsoleHelper.WriteCat(LocManager.Get("nya_bad_number")); ConsoleHelper.WriteLine(); }
        }
        /// <summary>
        /// Outside win7 mode, downloads the about text for the current language and prints it; any
        /// error prints sys_network_error.
        /// </summary>
        private static void DoAbout() { if (win7) { ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block")); ConsoleHelper.WriteLine(); } else { try { using (var wc = NewWebClient()) { string url = LocManager.CurrentLang == "en" ? "https://mirror.nekocat.example/c%23/nya-aicoding/about_en.txt" : LocManager.CurrentLang == "ja" ? "https://mirror.nekocat.example/c%23/nya-aicoding/about_ja.txt" : "https://mirror.nekocat.example/c%23/nya-aicoding/about.txt"; byte[] bytes = wc.DownloadData(url); ConsoleHelper.WriteSystem(Encoding.UTF8.GetString(bytes)); } } catch { ConsoleHelper.WriteError(LocManager.Get("sys_network_error")); ConsoleHelper.WriteLine(); } } }

        /// <summary>
        /// Prints the status screen from the live values of each subsystem; the affection line
        /// shows the haogan value, the maximum and a 20-heart bar.
        /// </summary>
        private static void DoStatus() {
            ConsoleHelper.DrawBox(LocManager.Get("status_title", name), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            int aff = haogan.get(); string affBar = GetAffectionBar(aff);
            ConsoleHelper.WriteColored(LocManager.Get("status_affection"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(aff + "/" + Constants.MaxAffection + "  [" + affBar + "]", ConsoleHelper.GetAffectionColor(aff));
            ConsoleHelper.WriteColored(LocManager.Get("status_mood"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(MoodSystem.Emoji + " " + MoodSystem.MoodName + (string.IsNullOrEmpty(MoodSystem.Reason) ? "" : " (" + MoodSystem.Reason + ")"), ConsoleColor.Yellow);
            ConsoleHelper.WriteColored(LocManager.Get("status_stage"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(GrowthStage.StageEmoji + " " + GrowthStage.StageName, ConsoleColor.Magenta);
            ConsoleHelper.WriteColored(LocManager.Get("status_days"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(LocManager.Get("days_fmt", days.day), ConsoleColor.Cyan);
            SeasonSystem.Display();
            ConsoleHelper.WriteColored(LocManager.Get("status_action"), ConsoleColor.White);
            // Remaining actions show green above 3 and yellow at 3 or fewer.
            ConsoleHelper.WriteColoredLine(days.get_available_action() + "/" + Constants.MaxAction, days.get_available_action() > 3 ? ConsoleColor.Green : ConsoleColor.Yellow);
            ConsoleHelper.WriteColored(LocManager.Get("status_mute"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(jinyan ? LocManager.Get("status_muted") : LocManager.Get("status_free"), jinyan ? ConsoleColor.Red : ConsoleColor.Green);
            ConsoleHelper.WriteColored(LocManager.Get("status_launch"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(LocManager.Get("launch_fmt", _launchCount), ConsoleColor.Cyan);
            foreach (string l in RoomDecor.GetRoomArt())
                ConsoleHelper.WriteColoredLine("  " + l, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            string artKey = GrowthStage.GetCatArtKey();
            string[] artLines = LocManager.GetList(artKey);
            // Growth-stage art counts as missing when the list is empty or its first line equals
            // the key; the affection-tier art from GetCatArtTier is used instead.
            if (artLines.Length == 0 || artLines[0] == artKey)
                artLines = LocManager.GetList("cat_art_" + GetCatArtTier(aff));
            foreach (string l in artLines) { ConsoleHelper.WriteColoredLine(l, ConsoleColor.Yellow); }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("status_items"), ConsoleColor.DarkGray);
            // If any item array is null the method returns here, so the achievement line at the
            // end is not printed either. The loop below stops at the shortest of the four arrays.
            if (猫娘.item.item_id == null || 猫娘.item.name == null || 猫娘.item.quantity == null || 猫娘.item.item_haogan_v == null)
                return;
            for (int j = 0; j < 猫娘.item.item_id.Length && j < 猫娘.item.name.Length && j < 猫娘.item.quantity.Length && j < 猫娘.item.item_haogan_v.Length; j++) { ConsoleHelper.WriteColored("    " + LocManager.Get("item_name_" + j.ToString()) + ": ", ConsoleColor.Yellow); ConsoleHelper.WriteColoredLine(LocManager.Get("item_fmt", 猫娘.item.quantity[j], 猫娘.item.item_haogan_v[j]), ConsoleColor.Gray); }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("status_achieve"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(achievements.UnlockedCount + "/" + achievements.TotalCount, ConsoleColor.Magenta); ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray); ConsoleHelper.WriteLine();
        }
        /// <summary>
        /// Fills value / MaxAffection × 20 hearts, rounded down and capped at 20. E.g. a value at
        /// half the maximum fills 10 of 20, and a value of 0 or below fills none.
        /// </summary>
        private static string GetAffectionBar(int value) { int barLen = (int)((double)value / Constants.MaxAffection * 20); if (barLen > 20) barLen = 20; string bar = ""; for (int b = 0; b < 20; b++) bar += b < barLen ? "♥" : "♡"; return bar; }

        /// <summary>
        /// Picks the line set by haogan: 100 and above, 50 to 99, or below 50. Each whine changes
        /// haogan by 1, spends an action, counts toward whine_5 and may drop an item.
        /// </summary>
        private static void DoWhine()
        {
            int aff = haogan.get();
            string[] lines = LocManager.GetList(aff >= 100 ? "whine_love" : (aff >= 50 ? "whine_happy" : "whine_shy"));
            ConsoleHelper.WriteCat(lines[rand.Next(0, lines.Length)]);
            ConsoleHelper.WriteLine();
            haogan.change(1, true); haogan.save(); days.change_action(1); days.save();
            TaskManager.OnAction("whine");
            MoodSystem.OnInteraction("whine");
            CountAndAchieve("cnt_whine", 5, "whine_5");
            RollItemDrop();
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Costs 10 coins and returns early when SpendCoins refuses.
        /// </summary>
        private static void DoGacha()
        {
            if (!ShopManager.SpendCoins(10))
            { ConsoleHelper.WriteCat(LocManager.Get("gacha_nocoin", 10)); ConsoleHelper.WriteLine(); return; }
            ConsoleHelper.WriteSystem(LocManager.Get("gacha_roll")); Thread.Sleep(600);
            // roll is 0–99. 0–4 (5%) gives item 17. 5–29 (25%) and 30–64 (35%) both give a random
            // item 0–7 and differ only in the message. 65–89 (25%) gives 5–20 coins, and 90–99
            // (10%) changes haogan by 2–5.
            int roll = rand.Next(100);
            string reward;
            if (roll < 5) { item.getitem(17, 1); item.saveitemquantity(); reward = LocManager.Get("gacha_rare", LocManager.Get("item_name_17")); }
            else if (roll < 30) { int itemId = rand.Next(0, 8); item.getitem(itemId, 1); item.saveitemquantity(); reward = LocManager.Get("gacha_rare", LocManager.Get("item_name_" + itemId.ToString())); }
            else if (roll < 65) { int itemId = rand.Next(0, 8); item.getitem(itemId, 1); item.saveitemquantity(); reward = LocManager.Get("gacha_normal", LocManager.Get("item_name_" + itemId.ToString())); }
            else if (roll < 90) { int coins = rand.Next(5, 21); ShopManager.AddCoins(coins); reward = LocManager.Get("gacha_coin", coins); }
            else { int aff = rand.Next(2, 6); haogan.change(aff, true); haogan.save(); reward = LocManager.Get("gacha_aff", aff); }
            ConsoleHelper.WriteSuccess(reward); ConsoleHelper.WriteLine();
            days.change_action(1); days.save();
            CountAndAchieve("cnt_gacha", 5, "gacha_5");
        }

        /// <summary>
        /// Costs 30 coins, changes haogan by 15 and spends two actions. feast_lines needs at least
        /// three entries: the first gets name, the other two get master.
        /// </summary>
        private static void DoFeast()
        {
            if (!ShopManager.SpendCoins(30))
            { ConsoleHelper.WriteCat(LocManager.Get("feast_nocoin", 30)); ConsoleHelper.WriteLine(); return; }
            string[] lines = LocManager.GetList("feast_lines");
            ConsoleHelper.WriteCat(lines[0].Replace("{0}", name)); ConsoleHelper.WriteLine(); Thread.Sleep(500);
            ConsoleHelper.WriteCat(lines[1].Replace("{0}", master)); ConsoleHelper.WriteLine(); Thread.Sleep(500);
            ConsoleHelper.WriteCat(lines[2].Replace("{0}", master)); ConsoleHelper.WriteLine();
            haogan.change(15, true); haogan.save(); days.change_action(2); days.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("feast_done", name, 15)); ConsoleHelper.WriteLine();
            CountAndAchieve("cnt_feast", 3, "feast_3");
        }

        /// <summary>
        /// Costs 5 coins. roll 0–14 (15%) returns 20 coins, 15–39 (25%) changes haogan by 3, 40–69
        /// (30%) gives a random item, and 70–99 (30%) gives nothing. The coins are not refunded.
        /// </summary>
        private static void DoWish()
        {
            if (!ShopManager.SpendCoins(5))
            { ConsoleHelper.WriteCat(LocManager.Get("wish_nocoin", 5)); ConsoleHelper.WriteLine(); return; }
            string[] lines = LocManager.GetList("wish_lines");
            ConsoleHelper.WriteCat(lines[0].Replace("{0}", master)); ConsoleHelper.WriteLine(); Thread.Sleep(800);
            int roll = rand.Next(100);
            string result;
            if (roll < 15) { ShopManager.AddCoins(20); result = LocManager.Get("wish_big"); }
            else if (roll < 40) { haogan.change(3, true); haogan.save(); result = LocManager.Get("wish_aff"); }
            else if (roll < 70) { item.randomgetitem(1); result = LocManager.Get("wish_item"); }
            else { result = LocManager.Get("wish_nothing"); }
            ConsoleHelper.WriteSuccess(result); ConsoleHelper.WriteLine();
            days.change_action(1); days.save();
        }

        /// <summary>
        /// Costs 5 coins and plays every tease line with master substituted, 400 ms apart. It then
        /// changes haogan by 2, spends one action and may drop an item.
        /// </summary>
        private static void DoTease()
        {
            if (!ShopManager.SpendCoins(5))
            { ConsoleHelper.WriteCat(LocManager.Get("coin_need", 5)); ConsoleHelper.WriteLine(); return; }
            string[] lines = LocManager.GetList("tease_lines");
            foreach (string l in lines)
            { ConsoleHelper.WriteCat(l.Replace("{0}", master)); ConsoleHelper.WriteLine(); Thread.Sleep(400); }
            haogan.change(2, true); haogan.save(); days.change_action(1); days.save();
            RollItemDrop();
            TaskManager.OnAction("tease");
            MoodSystem.OnInteraction("tease");
        }

        /// <summary>
        /// Costs 20 coins. Scenes are numbered from 1 and shown one second apart; the show spends
        /// two actions and changes haogan by 5.
        /// </summary>
        private static void DoTheater()
        {
            if (!ShopManager.SpendCoins(20))
            { ConsoleHelper.WriteCat(LocManager.Get("coin_need", 20)); ConsoleHelper.WriteLine(); return; }
            ConsoleHelper.DrawBox(LocManager.Get("theater_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            string[] scenes = LocManager.GetList("theater_scenes");
            for (int i = 0; i < scenes.Length; i++)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("theater_act", i + 1)); ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(scenes[i].Replace("{0}", name).Replace("{1}", master)); ConsoleHelper.WriteLine();
                Thread.Sleep(1000);
            }
            ConsoleHelper.DrawSeparator('~', 30, ConsoleColor.Magenta);
            ConsoleHelper.WriteSuccess(LocManager.Get("theater_end", name));
            ConsoleHelper.WriteLine();
            haogan.change(5, true); haogan.save(); days.change_action(2); days.save();
        }

        /// <summary>
        /// Costs 15 coins and searches the first three treasure_spots entries, so the list needs at
        /// least three. Each search succeeds when Next(5) is not 0, a 4-in-5 chance, and pays 5 to
        /// 15 coins. The total line turns green if anything was found.
        /// </summary>
        private static void DoTreasure()
        {
            if (!ShopManager.SpendCoins(15))
            { ConsoleHelper.WriteCat(LocManager.Get("coin_need", 15)); ConsoleHelper.WriteLine(); return; }
            ConsoleHelper.WriteCat(LocManager.Get("treasure_start", master)); ConsoleHelper.WriteLine(); Thread.Sleep(500);
            string[] spots = LocManager.GetList("treasure_spots");
            int found = 0;
            for (int i = 0; i < 3; i++)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("treasure_search", i + 1)); Thread.Sleep(600);
                if (rand.Next(5) > 0) { int c = rand.Next(5, 16); ShopManager.AddCoins(c); ConsoleHelper.WriteSuccess(LocManager.Get("treasure_found", spots[i], c)); found++; }
                else { ConsoleHelper.WriteSystem(LocManager.Get("treasure_empty", spots[i])); }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("treasure_total", found), found > 0 ? ConsoleColor.Green : ConsoleColor.DarkGray); ConsoleHelper.WriteLine();
            days.change_action(1); days.save();
        }

        /// <summary>
        /// Upper bounds are inclusive: 20 and below is cold, 21–40 shy, 41–60 normal, 61–90 happy,
        /// 91–150 love, above that deep. E.g. 41 gives normal.
        /// </summary>
        private static string GetCatArtTier(int aff)
        {
            if (aff <= 20)
                return "cold";
            if (aff <= 40)
                return "shy";
            if (aff <= 60)
                return "normal";
            if (aff <= 90)
                return "happy";
            if (aff <= 150)
                return "love";
            return "deep";
        }

        /// <summary>
        /// Joke lines come from one "|"-separated string; {0} becomes master and {1} becomes name.
        /// </summary>
        private static void DoJoke() { string[] jokes = LocManager.Get("joke_lines").Split('|'); ConsoleHelper.WriteCat(jokes[rand.Next(0, jokes.Length)].Replace("{0}", master).Replace("{1}", name)); ConsoleHelper.WriteLine(); haogan.change(1, true); haogan.save(); days.change_action(1); days.save(); TaskManager.OnAction("joke"); MoodSystem.OnInteraction("joke"); PhotoAlbum.Snap("first_joke"); RollItemDrop(); }
        /// <summary>
        /// Like DoJoke but with chat lines, and it also counts toward chat_20.
        /// </summary>
        private static void DoChat() { string[] chats = LocManager.Get("chat_lines").Split('|'); ConsoleHelper.WriteCat(chats[rand.Next(0, chats.Length)].Replace("{0}", master)); ConsoleHelper.WriteLine(); haogan.change(1, true); haogan.save(); days.change_action(1); days.save(); TaskManager.OnAction("chat"); MoodSystem.OnInteraction("chat"); CountAndAchieve("cnt_chat", 20, "chat_20"); PhotoAlbum.Snap("first_chat"); RollItemDrop(); }
        /// <summary>
        /// Adds one to the stored streak only when lastDate falls on yesterday's calendar day;
        /// otherwise it restarts at 1. The result is then written back. E.g. stored 2 and last
        /// signed yesterday gives 3, while last signed two days ago gives 1. An unreadable stored
        /// value parses as 0, so a consecutive day then gives 1.
        /// </summary>
        private static int CalcStreak(DateTime lastDate) { string prev = SaveHelper.ReadFirstLine(Constants.StreakFile); int streak = 0; int.TryParse(prev, out streak); DateTime yesterday = DateTime.Now.AddDays(-1); if (lastDate.Year == yesterday.Year && lastDate.Month == yesterday.Month && lastDate.Day == yesterday.Day) streak++; else streak = 1; SaveHelper.WriteAllText(Constants.StreakFile, streak.ToString()); return streak; }

        /// <summary>
        /// Plays one pending interactive event. PendingEvent holds "type|message", and the type
        /// selects the options, the two result texts and the rewards. Only an answer of exactly "1"
        /// takes the positive branch; any other answer gives the neutral text and haogan +1. Each
        /// event spends one action and clears PendingEvent at the end.
        /// </summary>
        private static void HandleInteractiveEvent()
        {
            string pending = haogan.PendingEvent;
            if (string.IsNullOrEmpty(pending)) return;
            // Without a '|' past index 0, the type is empty, which falls to the default case, and
            // the whole string is shown as the message.
            int sep = pending.IndexOf('|');
            string evtType = sep > 0 ? pending.Substring(0, sep) : "";
            string posMsg = sep > 0 ? pending.Substring(sep + 1) : pending;

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("pro_event_hint"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);
            ConsoleHelper.WriteCat(posMsg);
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);

            string[] opts;
            string posResult, neuResult;
            int affectionBonus = 0, coinsBonus = 0, useItemId = -1, useCount = 1, rewardItemId = -1, rewardCount = 1;

            // Items 0 and 5 are checked here to choose between the item and no-item variants of
            // the hungry and play events.
            bool hasFish = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 0 && 猫娘.item.quantity[0] > 0;
            bool hasWand = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 5 && 猫娘.item.quantity[5] > 0;

            switch (evtType)
            {
                case "hungry":
                    if (hasFish)
                    {
                        opts = LocManager.GetList("event_hungry_fish_opts");
                        // The first option's text is formatted with the current count, so its
                        // localized string must contain {0}.
                        opts[0] = string.Format(opts[0], 猫娘.item.quantity[0]);
                        posResult = LocManager.Get("event_hungry_fish_pos", name);
                        neuResult = LocManager.Get("event_hungry_fish_neu", name);
                        affectionBonus = 3;
                        useItemId = 0;
                    }
                    else
                    {
                        opts = LocManager.GetList("event_hungry_none_opts");
                        posResult = LocManager.Get("event_hungry_none_pos", name);
                        neuResult = LocManager.Get("event_hungry_none_neu", name);
                        affectionBonus = 2;
                    }
                    break;
                case "play":
                    if (hasWand)
                    {
                        opts = LocManager.GetList("event_play_wand_opts");
                        opts[0] = string.Format(opts[0], 猫娘.item.quantity[5]);
                        posResult = LocManager.Get("event_play_wand_pos", name);
                        affectionBonus = 3;
                        useItemId = 5;
                    }
                    else
                    {
                        opts = LocManager.GetList("event_play_none_opts");
                        posResult = LocManager.Get("event_play_none_pos", name);
                        affectionBonus = 2;
                    }
                    // Both play variants share this neutral text, and both pay 3 coins on the
                    // positive choice.
                    neuResult = LocManager.Get("event_default_neu", name);
                    coinsBonus = 3;
                    break;
                case "approach":
                    opts = LocManager.GetList("event_approach_opts");
                    posResult = LocManager.Get("event_approach_pos", name);
                    neuResult = LocManager.Get("event_approach_neu", name);
                    affectionBonus = 2;
                    break;
                case "lap":
                    opts = LocManager.GetList("event_lap_opts");
                    posResult = LocManager.Get("event_lap_pos", name);
                    neuResult = LocManager.Get("event_lap_neu", name);
                    affectionBonus = 2;
                    break;
                case "gift":
                    opts = LocManager.GetList("event_gift_opts");
                    posResult = LocManager.Get("event_gift_pos", name);
                    neuResult = LocManager.Get("event_gift_neu", name);
                    affectionBonus = 4;
                    break;
                case "future":
                    opts = LocManager.GetList("event_future_opts");
                    posResult = LocManager.Get("event_future_pos", name);
                    neuResult = LocManager.Get("event_future_neu", name);
                    affectionBonus = 10;
                    coinsBonus = 20;
                    break;
                case "draw":
                    opts = LocManager.GetList("event_draw_opts");
                    posResult = LocManager.Get("event_draw_pos", name);
                    neuResult = LocManager.Get("event_draw_neu", name);
                    affectionBonus = 5;
                    break;
                case "sing":
                    opts = LocManager.GetList("event_sing_evt_opts");
                    posResult = LocManager.Get("event_sing_evt_pos", name);
                    neuResult = LocManager.Get("event_sing_evt_neu", name);
                    affectionBonus = 5;
                    coinsBonus = 10;
                    break;
                case "dance":
                    opts = LocManager.GetList("event_dance_opts");
                    posResult = LocManager.Get("event_dance_pos", name);
                    neuResult = LocManager.Get("event_dance_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 5;
                    break;
                case "clean":
                    opts = LocManager.GetList("event_clean_opts");
                    posResult = LocManager.Get("event_clean_pos", name);
                    neuResult = LocManager.Get("event_clean_neu", name);
                    affectionBonus = 2;
                    break;
                case "magic":
                    opts = LocManager.GetList("event_magic_opts");
                    posResult = LocManager.Get("event_magic_pos", name);
                    neuResult = LocManager.Get("event_magic_neu", name);
                    affectionBonus = 4;
                    break;
                case "story":
                    opts = LocManager.GetList("event_story_evt_opts");
                    posResult = LocManager.Get("event_story_evt_pos", name);
                    neuResult = LocManager.Get("event_story_evt_neu", name);
                    affectionBonus = 5;
                    break;
                case "park_cat":
                    opts = LocManager.GetList("event_park_cat_opts");
                    posResult = LocManager.Get("event_park_cat_pos", name);
                    neuResult = LocManager.Get("event_park_cat_neu", name);
                    affectionBonus = 2;
                    break;
                case "park_butterfly":
                    opts = LocManager.GetList("event_park_butterfly_opts");
                    posResult = LocManager.Get("event_park_butterfly_pos", name);
                    neuResult = LocManager.Get("event_park_butterfly_neu", name);
                    affectionBonus = 3;
                    break;
                case "amusement_food":
                    opts = LocManager.GetList("event_amuse_food_opts");
                    posResult = LocManager.Get("event_amuse_food_pos", name);
                    neuResult = LocManager.Get("event_amuse_food_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 3;
                    break;
                case "mountain_stone":
                    opts = LocManager.GetList("event_mtn_stone_opts");
                    posResult = LocManager.Get("event_mtn_stone_pos", name);
                    neuResult = LocManager.Get("event_mtn_stone_neu", name);
                    affectionBonus = 4;
                    break;
                case "street_food":
                    opts = LocManager.GetList("event_street_food_opts");
                    posResult = LocManager.Get("event_street_food_pos", name);
                    neuResult = LocManager.Get("event_street_food_neu", name);
                    affectionBonus = 4;
                    coinsBonus = 0;
                    break;
                case "street_shop":
                    opts = LocManager.GetList("event_street_shop_opts");
                    posResult = LocManager.Get("event_street_shop_pos", name);
                    neuResult = LocManager.Get("event_street_shop_neu", name);
                    affectionBonus = 3;
                    rewardItemId = 2;
                    break;
                case "beach_shell":
                    opts = LocManager.GetList("event_beach_shell_opts");
                    posResult = LocManager.Get("event_beach_shell_pos", name);
                    neuResult = LocManager.Get("event_beach_shell_neu", name);
                    affectionBonus = 3;
                    break;
                case "home_window":
                    opts = LocManager.GetList("event_home_window_opts");
                    posResult = LocManager.Get("event_home_window_pos", name);
                    neuResult = LocManager.Get("event_home_window_neu", name);
                    affectionBonus = 2;
                    break;
                case "cafe_other":
                    opts = LocManager.GetList("event_cafe_other_opts");
                    posResult = LocManager.Get("event_cafe_other_pos", name);
                    neuResult = LocManager.Get("event_cafe_other_neu", name);
                    affectionBonus = 3;
                    break;
                case "beach_swim":
                    opts = LocManager.GetList("event_beach_swim_opts");
                    posResult = LocManager.Get("event_beach_swim_pos", name);
                    neuResult = LocManager.Get("event_beach_swim_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 5;
                    break;
                case "amusement_photo":
                    opts = LocManager.GetList("event_amuse_photo_opts");
                    posResult = LocManager.Get("event_amuse_photo_pos", name);
                    neuResult = LocManager.Get("event_amuse_photo_neu", name);
                    affectionBonus = 4;
                    break;
                case "hotspring_steam":
                    opts = LocManager.GetList("event_hotspring_steam_opts");
                    posResult = LocManager.Get("event_hotspring_steam_pos", name);
                    neuResult = LocManager.Get("event_hotspring_steam_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 5;
                    break;
                case "mountain_echo":
                    opts = LocManager.GetList("event_mtn_echo_opts");
                    posResult = LocManager.Get("event_mtn_echo_pos", name);
                    neuResult = LocManager.Get("event_mtn_echo_neu", name);
                    affectionBonus = 6;
                    coinsBonus = 10;
                    break;
                case "hotspring_egg":
                    opts = LocManager.GetList("event_hotspring_egg_opts");
                    posResult = LocManager.Get("event_hotspring_egg_pos", name);
                    neuResult = LocManager.Get("event_hotspring_egg_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 8;
                    break;
                case "cafe_menu":
                    opts = LocManager.GetList("event_cafe_menu_opts");
                    posResult = LocManager.Get("event_cafe_menu_pos", name);
                    neuResult = LocManager.Get("event_cafe_menu_neu", name);
                    affectionBonus = 3;
                    coinsBonus = 5;
                    break;
                default:
                    opts = LocManager.GetList("event_default_opts");
                    posResult = LocManager.Get("event_default_pos", name);
                    neuResult = LocManager.Get("event_default_neu", name);
                    break;
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("pro_choose"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            for (int i = 0; i < opts.Length; i++)
            {
                ConsoleHelper.WriteColoredLine("  [" + (i + 1) + "] " + opts[i], ConsoleColor.White);
            }
            ConsoleHelper.WriteColored("> ", ConsoleColor.White);

            bool picked = Console.ReadLine() == "1";
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);

            if (picked)
            {
                // When the positive choice needs an item, one is taken straight from the quantity
                // array and saved. If the item ran out since the options were built, the choice
                // falls back to neutral.
                if (useItemId >= 0 && 猫娘.item.quantity != null && useItemId < 猫娘.item.quantity.Length && 猫娘.item.quantity[useItemId] > 0)
                {
                    猫娘.item.quantity[useItemId] -= useCount;
                    item.saveitemquantity();
                }
                else if (useItemId >= 0)
                {
                    picked = false;
                }
                if (picked)
                {
                    ConsoleHelper.WriteSystem("  " + posResult);
                    ConsoleHelper.WriteLine();
                    // Rewards are applied only on the positive path, and zero bonuses are skipped.
                    // Of these cases, only street_shop sets an item reward (item 2).
                    if (affectionBonus > 0) { haogan.change(affectionBonus, true); haogan.save(); }
                    if (coinsBonus > 0) { ShopManager.AddCoins(coinsBonus); }
                    if (rewardItemId >= 0)
                    {
                        item.getitem(rewardItemId, rewardCount);
                        item.saveitemquantity();
                        ConsoleHelper.WriteSuccess("  " + LocManager.Get("randevent_get_item", LocManager.Get("item_name_" + rewardItemId.ToString()), rewardCount));
                    }
                }
            }
            if (!picked)
            {
                ConsoleHelper.WriteSystem("  " + neuResult);
                ConsoleHelper.WriteLine();
                haogan.change(1, true); haogan.save();
            }

            // The action count and the event flag are updated on both paths, neutral included.
            days.change_action(1); days.save();
            haogan.PendingEvent = null;
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Parses the words after the buy key. A non-numeric first word buys the bag upgrade (5,
        /// 50), the case upgrade (10, 80) or a decoration by that lowercased word. A numeric id
        /// buys from the wandering merchant when it is present and the id is 1–5; otherwise it buys
        /// from the shop with an optional quantity, e.g. "&lt;buy&gt; 3 2" buys two of item 3. With
        /// no words, the bad-id message is printed.
        /// </summary>
        private static void DoBuy(string cmd)
        {
            string[] p = cmd.Substring(LocManager.Get("cmd_buy").Length).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (p.Length >= 1 && !int.TryParse(p[0], out _))
            {
                string k = p[0].ToLower();
                // The word is compared after ToLower, so "BAG" also buys the bag upgrade.
                if (k == "bag" || k == "背包" || k == "猫娘背包") { InventorySystem.Upgrade(5, 50); return; }
                if (k == "case" || k == "旅行箱") { InventorySystem.Upgrade(10, 80); return; }
                RoomDecor.Buy(k);
                return;
            }

            if (p.Length >= 1 && int.TryParse(p[0], out int id))
            {
                if (WanderingMerchant.IsHere && id >= 1 && id <= 5)
                {
                    // This local name hides the static name field for the rest of the block.
                    string name; int price;
                    if (WanderingMerchant.BuySpecial(id, out name, out price))
                    {
                        // The price is checked and deducted here rather than by ShopManager. When
                        // BuySpecial returns false, nothing is printed and the method returns.
                        int c = ShopManager.GetCoins();
                        if (c >= price)
                        {
                            ShopManager.SetCoins(c - price);
                            WanderingMerchant.ApplyEffect(id);
                            WanderingMerchant.ConsumeStay();
                            ConsoleHelper.WriteSuccess(LocManager.Get("shop_buy_ok", name, price));
                            ConsoleHelper.WriteLine();
                        }
                        else { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); }
                    }
                    return;
                }

                // A second word that is not a number leaves the quantity at 1.
                int qty = 1; if (p.Length >= 2 && int.TryParse(p[1], out int q)) qty = q;
                ShopManager.Buy(id, qty);
                return;
            }

            ConsoleHelper.WriteCat(LocManager.Get("sys_bad_item_id")); ConsoleHelper.WriteLine();
        }
    }
}
