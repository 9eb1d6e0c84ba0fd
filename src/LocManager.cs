/*
 * Supplies localized text by key from an in-memory table. The table is built from the built-in CSV
 * resource for the current language, with an optional external JSON table laid over it. Init picks
 * the language from a config file and builds the table, and Get also builds it lazily if Init has
 * not run. Changing the language or the external path rewrites a config file and rebuilds or
 * patches the table. Export methods serialize the built-in tables to JSON in a shape ReadExternal
 * accepts back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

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
            // An absent, unreadable or unknown language code falls back to zh.
            CurrentLang = Array.IndexOf(Langs, lang) >= 0 ? lang : "zh";
            Load();
        }

        private static void Load()
        {
            // An unknown language or missing resource gives an empty table, so Get then returns
            // keys unchanged.
            _table = ReadBuiltIn(CurrentLang) ?? new Dictionary<string, string>();
            _loaded = true;
            // 外部语言文件（nya lang load）盖在内置表上
            string err, ext = GetExternalPath();
            // A broken external file is silently skipped here; only SetExternalPath reports the
            // error.
            var table = ext != null ? ReadExternal(ext, out err) : null;
            if (table != null) foreach (var kv in table) _table[kv.Key] = kv.Value;
        }

        // 读取内置表；未知语言为 null
        private static Dictionary<string, string> ReadBuiltIn(string lang)
        {
            // The resource name is lang.<code>.csv; the stream is null when the assembly has no
            // such resource.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("lang." + lang + ".csv");
            if (s == null) return null;
            var table = new Dictionary<string, string>();
            using (var reader = new StreamReader(s, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int comma = line.IndexOf(',');
                    // Skips comment lines, lines with no comma and lines starting with a comma.
                    // Only the first comma splits, so values may contain commas.
                    if (comma <= 0 || line.StartsWith("#")) continue;
                    // Keys are trimmed but values are not, and a later line with the same key
                    // overwrites an earlier one.
                    table[line.Substring(0, comma).Trim()] = line.Substring(comma + 1).Replace("\\n", "\n");
                }
            }
            return table;
        }

        public static string Get(string key)
        {
            if (!_loaded) Load();
            string v;
            // A missing key returns the key itself, which callers such as the date easter egg use
            // to detect absent text.
            return key != null && _table.TryGetValue(key, out v) ? v : key;
        }

        public static string Get(string key, params object[] args)
        {
            string v = Get(key);
            // Text with mismatched braces or placeholders is returned unformatted instead of
            // throwing.
            try { return string.Format(v, args); }
            catch (FormatException) { return v; }
        }

        public static string[] GetList(string key)
        {
            // A missing key yields an array holding only the key, so random picks from the result
            // always find at least one element.
            return Get(key).Split('|');
        }

        public static void SetLang(string lang)
        {
            // Unknown codes are ignored without touching the saved choice.
            if (Array.IndexOf(Langs, lang) < 0) return;
            Directory.CreateDirectory(Path.GetDirectoryName(LangFile));
            File.WriteAllText(LangFile, lang);
            CurrentLang = lang;
            // The reload rebuilds from the built-in table and reapplies the external file for the
            // new language.
            Load();
        }

        public static string ExportCurrentLang() { return ExportLang(CurrentLang); }

        // 全部语言：{ "zh": {...}, "en": {...}, "ja": {...} }
        public static string ExportAllLangs()
        {
            var all = new Dictionary<string, object>();
            foreach (string l in Langs) all[l] = ReadBuiltIn(l) ?? new Dictionary<string, string>();
            return new JavaScriptSerializer().Serialize(all);
        }

        // 一种语言的内置表；未知代码为 null
        public static string ExportLang(string lang)
        {
            // The lookup is case-insensitive, so EN exports the en table.
            var table = Array.IndexOf(Langs, lang?.ToLowerInvariant()) >= 0 ? ReadBuiltIn(lang.ToLowerInvariant()) : null;
            return table == null ? null : new JavaScriptSerializer().Serialize(table);
        }

        // 载入导出的 JSON 表（盖在内置表上），路径存入 config/lang_path.dat；成功为 null，否则为原因
        public static string SetExternalPath(string path)
        {
            string err;
            var ext = ReadExternal(path, out err);
            // On failure nothing is saved and the current table is left as it is.
            if (ext == null) return err;
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(PathFile));
            File.WriteAllText(PathFile, path);
            // Patches the current table directly. The full path saved above lets Load reapply the
            // file on later starts.
            foreach (var kv in ext) _table[kv.Key] = kv.Value;
            return null;
        }

        public static string GetExternalPath()
        {
            try { return File.Exists(PathFile) ? File.ReadAllText(PathFile).Trim() : null; } catch { return null; }
        }

        public static void ResetExternalPath()
        {
            if (File.Exists(PathFile)) File.Delete(PathFile);
            Load();
        }

        private static string PathFile => Path.Combine(Constants.BaseDataDir, Constants.ConfigDir, "lang_path.dat");

        // 单语言表，或 all 导出里当前语言的那一张；值须全是字符串
        private static Dictionary<string, string> ReadExternal(string path, out string err)
        {
            err = null;
            if (!File.Exists(path)) { err = "file not found: " + path; return null; }
            object obj;
            try { obj = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path, Encoding.UTF8)); }
            catch (Exception e) { err = "not a JSON table: " + e.Message; return null; }
            var dict = obj as Dictionary<string, object>;
            // If the JSON has an object under the current language code, that inner object is
            // used. This lets an all-languages export serve as an external file.
            if (dict != null && dict.ContainsKey(CurrentLang) && dict[CurrentLang] is Dictionary<string, object>)
                dict = (Dictionary<string, object>)dict[CurrentLang];
            var table = dict != null ? new Dictionary<string, string>() : null;
            if (dict != null) foreach (var kv in dict)
            {
                // A single non-string value rejects the whole file.
                if (!(kv.Value is string)) { table = null; break; }
                table[kv.Key] = (string)kv.Value;
            }
            if (table == null) err = "not a table of texts: " + path;
            return table;
        }
    }
}
