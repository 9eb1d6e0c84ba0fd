using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 多语言文本：内置表在 lang/&lt;code&gt;.csv（key,value 一行，| 分隔列表，\n 换行，{0} 占位）。
    /// 语言选择存在 猫娘的小本本/config/lang.dat，不随语言目录迁移。
    /// </summary>
    public static class LocManager
    {
        public static readonly string[] Langs = { "zh", "en", "ja" };
        private static Dictionary<string, string> _table = new Dictionary<string, string>();
        private static bool _loaded;
        public static string CurrentLang { get; private set; } = "zh";

        private static string LangFile => Path.Combine(Constants.BaseDataDir, Constants.ConfigDir, "lang.dat");

        public static void Init()
        {
            string lang = null;
            try { if (File.Exists(LangFile)) lang = File.ReadAllText(LangFile).Trim(); } catch { }
            CurrentLang = Array.IndexOf(Langs, lang) >= 0 ? lang : "zh";
            Load();
        }

        private static void Load()
        {
            _table = ReadBuiltIn(CurrentLang) ?? new Dictionary<string, string>();
            _loaded = true;
        }

        // 读取内置表；未知语言为 null
        private static Dictionary<string, string> ReadBuiltIn(string lang)
        {
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("lang." + lang + ".csv");
            if (s == null) return null;
            var table = new Dictionary<string, string>();
            using (var reader = new StreamReader(s, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int comma = line.IndexOf(',');
                    if (comma <= 0 || line.StartsWith("#")) continue;
                    table[line.Substring(0, comma).Trim()] = line.Substring(comma + 1).Replace("\\n", "\n");
                }
            }
            return table;
        }

        public static string Get(string key)
        {
            if (!_loaded) Load();
            string v;
            return key != null && _table.TryGetValue(key, out v) ? v : key;
        }

        public static string Get(string key, params object[] args)
        {
            string v = Get(key);
            try { return string.Format(v, args); }
            catch (FormatException) { return v; }
        }

        public static string[] GetList(string key)
        {
            return Get(key).Split('|');
        }

        public static void SetLang(string lang)
        {
            if (Array.IndexOf(Langs, lang) < 0) return;
            Directory.CreateDirectory(Path.GetDirectoryName(LangFile));
            File.WriteAllText(LangFile, lang);
            CurrentLang = lang;
            Load();
        }

        public static string ExportCurrentLang() { return ExportLang(CurrentLang); }
        public static string ExportAllLangs() { return null; }
        public static string ExportLang(string lang) { return null; }
        public static string SetExternalPath(string path) { return "not supported"; }
        public static string GetExternalPath() { return null; }
        public static void ResetExternalPath() { }
    }
}
