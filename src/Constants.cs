/*
 * Holds the game's fixed file names, thresholds, fallback item data, remote endpoints and colors,
 * plus one piece of mutable state: the current data directory. SetDataDirForLang points DataDir at
 * a per-language subfolder of BaseDataDir. When that subfolder is first created while the base
 * folder already exists, it moves the existing data into it. The relative paths under save and
 * config are resolved against DataDir, as CatDiary does through SaveHelper.GetPath. So the
 * language in effect decides which copy of each file is used.
 */
using System;
using System.IO;

namespace 猫娘
{
    public static class Constants
    {
        // ===== 文件路径 =====
        public const string BaseDataDir = "猫娘的小本本";
        /// <summary>
        /// Starts as the base folder itself, so DataDir is the language-free root until
        /// SetDataDirForLang runs.
        /// </summary>
        private static string _dataDir = BaseDataDir;
        public static string DataDir => _dataDir;

        /// <summary>
        /// 根据语言重定向数据目录（仅在首次设置时迁移旧文件）
        /// zh: 猫娘的小本本/zh/  en: 猫娘的小本本/en/  ja: 猫娘的小本本/ja/
        /// </summary>
        public static void SetDataDirForLang(string lang)
        {
            // Treats a null or empty language as zh.
            if (string.IsNullOrEmpty(lang)) lang = "zh";
            string newDir = Path.Combine(BaseDataDir, lang);
            // Calling again with the active language returns without touching the disk.
            if (newDir == _dataDir) return;

            // 旧数据位于 BaseDataDir 根目录 → 迁移到语言子目录（仅当根目录有数据且新目录不存在时）
            if (Directory.Exists(BaseDataDir) && !Directory.Exists(newDir))
            {
                // Creates the target folder before moving anything. Because the folder now exists,
                // the Exists check fails on every later call, so migration into a given language
                // folder happens only once.
                Directory.CreateDirectory(newDir);
                // Skips subfolders named after a language, so other languages' data is not nested
                // inside this one.
                var knownLangs = new System.Collections.Generic.HashSet<string> { "zh", "en", "ja" };
                // 迁移除 zh/en/ja 语言子目录外的所有子目录（save, config 等）
                foreach (var sub in Directory.GetDirectories(BaseDataDir))
                {
                    string name = Path.GetFileName(sub);
                    if (knownLangs.Contains(name)) continue;
                    string destDir = Path.Combine(newDir, name);
                    // Merges the config folder file by file instead of moving it whole, so
                    // lang.dat stays in the root config folder.
                    if (name == ConfigDir)
                    {
                        // config 目录排除 lang.dat（语言标记由用户自管理）
                        Directory.CreateDirectory(destDir);
                        foreach (var cf in Directory.GetFiles(sub))
                        {
                            string cfName = Path.GetFileName(cf);
                            if (cfName == "lang.dat") continue;
                            // Ignores a failed move, and the file stays where it was.
                            try { File.Move(cf, Path.Combine(destDir, cfName)); }
                            catch { }
                        }
                        // Removes the source config folder only when it is empty, which is not the
                        // case while lang.dat or an unmoved file remains.
                        try { if (Directory.GetFiles(sub).Length == 0) Directory.Delete(sub); }
                        catch { }
                    }
                    else
                    {
                        // Tries to move the whole folder first. If that throws, for example
                        // because the target exists or is on another volume, the recursive
                        // fallback handles it file by file.
                        try { Directory.Move(sub, destDir); }
                        catch { MoveDirectoryFallback(sub, destDir); }
                    }
                }
                // 迁移根目录剩余文件（排除 lang 标记文件）
                foreach (var f in Directory.GetFiles(BaseDataDir))
                {
                    string fn = Path.GetFileName(f);
                    // Leaves the language marker files at the root instead of moving them.
                    if (fn == "lang.dat" || fn == "lang.json") continue;
                    string dest = Path.Combine(newDir, fn);
                    try { File.Move(f, dest); }
                    catch { if (!File.Exists(dest)) File.Copy(f, dest); }
                }
            }

            // Runs whether or not migration happened; CreateDirectory does nothing if the folder
            // already exists.
            _dataDir = newDir;
            Directory.CreateDirectory(_dataDir);
        }

        // 跨盘符安全的目录移动（先尝试直接移动，失败则逐文件复制+删除）
        private static void MoveDirectoryFallback(string sourceDir, string destDir)
        {
            // Works recursively: it moves this level's files, then handles each subfolder, then
            // deletes the source tree. A failed final delete is ignored.
            Directory.CreateDirectory(destDir);
            foreach (var f in Directory.GetFiles(sourceDir))
            {
                string dest = Path.Combine(destDir, Path.GetFileName(f));
                try { File.Move(f, dest); }
                catch { if (!File.Exists(dest)) File.Copy(f, dest); }
            }
            foreach (var d in Directory.GetDirectories(sourceDir))
            {
                MoveDirectoryFallback(d, Path.Combine(destDir, Path.GetFileName(d)));
            }
            // The recursive delete also removes any source files that were copied rather than
            // moved.
            try { Directory.Delete(sourceDir, recursive: true); }
            catch { }
        }
        /// <summary>
        /// ConfigDir is the folder name compared against subfolder names during migration.
        /// </summary>
        public const string SaveDir = "save";
        public const string ConfigDir = "config";

        // 加密密码
        public const string EncryptPassword = "nya~";

        /// <summary>
        /// Paths are relative to DataDir, and the save prefix matches SaveDir, so migration carries
        /// these files along with that folder.
        /// </summary>
        public const string AffectionFile = "save/affection.nyasave";
        public const string ItemFile = "save/items.nyasave";
        public const string ItemQuantityFile = "save/quantities.nyasave";
        public const string PrankCountFile = "save/prank.nyasave";
        public const string TaskFile = "save/tasks.nyasave";
        public const string AchievementFile = "save/achievements.nyasave";
        public const string CoinsFile = "save/coins.nyasave";
        public const string MemoryFile = "save/memories.nyasave";
        public const string GardenFile = "save/garden.nyasave";   // 小花园
        public const string NpcFile = "save/npcs.nyasave";        // 猫友圈

        // 明文文件
        public const string DaysFile = "save/days.dat";
        public const string RegisterFile = "save/register.dat";
        public const string RegisterLastFile = "save/register_last.dat";
        public const string StreakFile = "save/streak.dat";
        /// <summary>
        /// These files live in the config folder, which migration merges file by file.
        /// </summary>
        public const string SpeakFile = "config/speak.dat";
        public const string CallFile = "config/call.dat";
        public const string NameFile = "config/name.dat";
        /// <summary>
        /// These files sit directly in DataDir, so migration moves them in the root-files loop.
        /// </summary>
        public const string MarkerFile = "markers.dat";

        // 猫娘日记
        public const string DiaryFile = "diary.txt";
        public const string Story100File = "story_100.txt";

        // 物品数量
        public const int ItemCount = 20;

        // 好感度上限
        public const int MaxAffection = 999;
        /// <summary>
        /// The bond thresholds are listed from highest to lowest, and all are below MaxAffection.
        /// </summary>
        public const int DeepBondThreshold = 500;
        public const int SoulBondThreshold = 300;
        public const int EternalBondThreshold = 200;
        public const int OverflowBondThreshold = 150;
        public const int LoveThreshold = 90;
        public const int SukiThreshold = 60;
        public const int NormalThreshold = 40;
        
        // 每日行动次数
        public const int MaxAction = 5;

        // fallback 物品名称（当语言文件加载失败时使用，与 zh.csv 对齐）
        public static readonly string[] DefaultItemNames = new[]
        {
            "小鱼干", "猫罐头", "毛线球", "电动老鼠玩具", "铃铛项圈", "逗猫棒", "猫薄荷", "猫咪小床",
            "苦瓜干", "柠檬片", "高级三文鱼", "猫咪电视", "芥末小鱼干", "黄瓜片", "吹风机", "吸尘器",
            "神秘礼盒", "猫用兴奋剂", "猫娘快乐水", "猫用提神剂"
        };

        // fallback 物品描述（当语言文件加载失败时使用）
        public static readonly string[] DefaultItemDescriptions = new[]
        {
            "香喷喷的小鱼干，猫娘的最爱~喵",
            "高级金枪鱼罐头，营养美味~喵",
            "一团彩色的毛线球，猫娘能滚一整天~喵",
            "一只会跑的电动老鼠，猫娘能玩一整天~喵",
            "一条精致的铃铛项圈，戴上后走路叮叮当当~喵",
            "一根带铃铛的逗猫棒，快来和猫娘一起玩~喵",
            "让猫娘兴奋的神秘植物...要适量哦~喵",
            "一张毛茸茸的小床，猫娘专属的温暖小窝~喵",
            "又苦又涩的苦瓜干...猫娘最讨厌的食物喵！（好感-3）",
            "酸溜溜的柠檬片...猫咪超级讨厌柑橘味喵！（好感-6）",
            "新鲜空运的高级三文鱼！猫娘的顶级享受喵~",
            "一台专门播放小鸟和鱼的猫用电视！猫娘能看一整天喵~",
            "看似普通却被偷偷涂满芥末的小鱼干...猫娘一口下去直接喷火喵！（好感-4）",
            "一根新鲜翠绿的黄瓜...猫娘看到它的瞬间直接弹射起飞喵！（好感-5）",
            "发出可怕嗡嗡声的吹风机...猫娘的毛瞬间炸成一团棉花糖喵！（好感-5）",
            "猫娘的天敌——吸尘器！光是看到它就吓得躲到沙发底下去了喵！（好感-7）",
            "一个精致的猫爪印礼盒，打开看看里面有什么惊喜喵~（随机开出喵币/物品/好感/运势）",
            "一瓶神秘的猫用兴奋剂...猫娘喝完后精力充沛喵！（恢复2点行动值）",
            "猫娘最爱的快乐水，喝完开心得喵喵叫喵！（恢复2点行动值，好感+3）",
            "强力猫用提神剂...味道苦苦的猫娘不太喜欢喵...（恢复3点行动值，好感-5）"
        };

        // 默认物品好感度
        public static readonly int[] DefaultItemAffection = new[]
        {
            2, 5, 6, 8, 10, 12, 15, 18, -3, -6, 22, 28, -4, -5, -5, -7, 0, 0, 3, -5
        };

        // ===== 自动更新 =====
        public const string UpdateExeName = "updata.exe";
        public const string UpdateExeMD5 = "3d17ddb25d90dfd3b0bd2c8252278d7e";
        /// <summary>
        /// Remote endpoints for version checks, executables, a checksum list, and help and about
        /// texts, the texts in zh, en and ja variants.
        /// </summary>
        public const string VersionUrl = "https://mirror.nyaupdate.example/c%23/nya-aicoding/version.txt";
        public const string UpdateExeUrl1 = "https://mirror.nyaupdate.example/c%23/updata.exe";
        public const string UpdateExeUrl2 = "https://nyaupdate.example/c%23/updata.exe";
        public const string NyaExeUrl = "https://mirror.nyaupdate.example/c%23/nya-aicoding/nya.exe";
        public const string MD5Url = "https://mirror.nyaupdate.example/c%23/nya-aicoding/MD5.txt";
        public const string HelpUrl = "https://mirror.nyaupdate.example/c%23/nya-aicoding/help.txt";
        public const string HelpUrlEn = "https://mirror.nyaupdate.example/c%23/nya-aicoding/help_en.txt";
        public const string HelpUrlJa = "https://mirror.nyaupdate.example/c%23/nya-aicoding/help_ja.txt";
        public const string AboutUrl = "https://mirror.nyaupdate.example/c%23/nya-aicoding/about.txt";
        public const string AboutUrlEn = "https://mirror.nyaupdate.example/c%23/nya-aicoding/about_en.txt";
        public const string AboutUrlJa = "https://mirror.nyaupdate.example/c%23/nya-aicoding/about_ja.txt";
        public const string UpdataDownloadUrl = "https://mirror.nyaupdate.example/c%23/updata.exe";
        // updata 归档下载地址
        public const string ArchiveUrl = "https://nyaupdate.example/cshap/archive/";
        public const string ArchiveMirrorUrl = "https://mirror.nyaupdate.example/cshap/archive/";

        // 默认名称
        public const string DefaultName = "猫娘";
        public const string DefaultMaster = "主人";

        // 备份后缀
        public const string BackupExtension = ".bak";

        // 颜色常量
        public const ConsoleColor CatColor = ConsoleColor.Yellow;
        /// <summary>
        /// ConsoleHelper's speaker and status writers pick their colors from these values.
        /// </summary>
        public const ConsoleColor MasterColor = ConsoleColor.Cyan;
        public const ConsoleColor SystemColor = ConsoleColor.Gray;
        public const ConsoleColor ErrorColor = ConsoleColor.Red;
        public const ConsoleColor SuccessColor = ConsoleColor.Green;
        public const ConsoleColor HighlightColor = ConsoleColor.Magenta;
    }

    // 加密帮助异常
    public class CryptoHelpException : ApplicationException
    {
        /// <summary>
        /// Carries only a message and derives from ApplicationException.
        /// </summary>
        public CryptoHelpException(string msg) : base(msg) { }
    }
}
