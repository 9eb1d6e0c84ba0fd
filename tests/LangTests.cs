/*
 * Exercises the localization layer end to end. It exports string tables to JSON for the current
 * language, for all languages and for an unknown code. It loads an edited table from an external
 * path, keeps it across Init, refuses missing or non-table files and resets to built-in text. It
 * also rebuilds the command table in each language and checks that every zh key also exists in the
 * embedded en and ja CSV resources. Tests that load an external file undo it with
 * ResetExternalPath in a finally block, so later tests see built-in text.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace 猫娘.Tests
{
    public class LangTests
    {
        public LangTests() { Game.FreshDay(); }

        /// <summary>
        /// The folder the export command writes into, below Game.Dir; the export tests read their
        /// JSON files from here.
        /// </summary>
        static string Dir => Path.Combine(Game.Dir, "猫娘的小本本");

        /// <summary>
        /// Collects the key of each line in the embedded lang.&lt;lang&gt;.csv resource: the
        /// trimmed text before the first comma, so "cmd_pet, ..." gives "cmd_pet". Lines starting
        /// with '#' and lines with no comma or a comma at position 0 are skipped, and duplicate
        /// keys collapse in the set.
        /// </summary>
        static HashSet<string> Keys(string lang)
        {
            var keys = new HashSet<string>();
            using (var r = new StreamReader(typeof(LocManager).Assembly.GetManifestResourceStream("lang." + lang + ".csv"), Encoding.UTF8))
                for (string l; (l = r.ReadLine()) != null;)
                    if (l.IndexOf(',') > 0 && !l.StartsWith("#")) keys.Add(l.Substring(0, l.IndexOf(',')).Trim());
            return keys;
        }

        [Fact]
        public void ExportFormsAndUnknownCode()
        {
            // The exact JSON pair for cmd_pet in the current language's text; the en export must
            // lack this pair, which shows that it holds another language's text.
            string pet = "\"cmd_pet\":\"" + LocManager.Get("cmd_pet") + "\"";
            Game.Run("nya export");
            Assert.Contains(pet, File.ReadAllText(Path.Combine(Dir, "lang_zh.json")));
            Game.Run("nya export all");
            string all = File.ReadAllText(Path.Combine(Dir, "lang.json"));
            Assert.Contains("\"zh\":{", all); Assert.Contains("\"en\":{", all); Assert.Contains("\"ja\":{", all);
            Game.Run("nya export en");
            string en = File.ReadAllText(Path.Combine(Dir, "lang_en.json"));
            Assert.Contains("\"cmd_pet\":", en); Assert.DoesNotContain(pet, en);
            // An unknown code answers with the bad-language message and writes no file.
            Assert.Contains(LocManager.Get("sys_export_bad_lang", "xx"), Game.Run("nya export xx"));
            Assert.False(File.Exists(Path.Combine(Dir, "lang_xx.json")));
        }

        [Fact]
        public void LoadEditedExportShowsItsTextAndStaysAfterRestart()
        {
            string file = Path.Combine(Game.Dir, "edited.json");
            // Prefixes the exported ui_hello value with EDITED, so the loaded table is
            // recognizable by that one changed string.
            File.WriteAllText(file, LocManager.ExportCurrentLang().Replace("\"ui_hello\":\"", "\"ui_hello\":\"EDITED "));
            try
            {
                // SetExternalPath returns null on success and a message on failure, as the
                // missing-file test shows.
                Assert.Null(LocManager.SetExternalPath(file));
                Assert.Contains("EDITED", Game.Run(LocManager.Get("cmd_imback")));
                LocManager.Init();   // what a restart does
                // The external path outlives Init, so the edited text is still served.
                Assert.StartsWith("EDITED", LocManager.Get("ui_hello"));
                // the "all" export loads the current language's table
                Game.Run("nya export all");
                Assert.Null(LocManager.SetExternalPath(Path.Combine(Dir, "lang.json")));
                Assert.DoesNotContain("EDITED", LocManager.Get("ui_hello"));
            }
            finally { LocManager.ResetExternalPath(); }
        }

        [Fact]
        public void LoadMissingFileSaysSoAndKeepsBuiltIn()
        {
            // The error message names the file, and no external path is kept.
            Assert.Contains("nothere.json", LocManager.SetExternalPath(Path.Combine(Game.Dir, "nothere.json")));
            Assert.Null(LocManager.GetExternalPath());
        }

        [Fact]
        public void LoadFileThatIsNotATableIsRefused()
        {
            string file = Path.Combine(Game.Dir, "bad.json");
            // An array, non-JSON text and an object whose value is an object rather than a string;
            // each is refused with a message and leaves no external path.
            foreach (string text in new[] { "[1,2]", "hello", "{\"a\":{\"b\":1}}" })
            {
                File.WriteAllText(file, text);
                Assert.NotNull(LocManager.SetExternalPath(file));
                Assert.Null(LocManager.GetExternalPath());
            }
        }

        [Fact]
        public void LangPathBeforeAndAfterLoad()
        {
            // Before any load, the path command reports the built-in table.
            Assert.Contains("(built-in)", Game.Capture(() => Game.Call("DoNyaLangPath")));
            string file = Path.Combine(Game.Dir, "path.json");
            File.WriteAllText(file, LocManager.ExportCurrentLang());
            try
            {
                LocManager.SetExternalPath(file);
                Assert.Contains(file, Game.Capture(() => Game.Call("DoNyaLangPath")));
            }
            finally { LocManager.ResetExternalPath(); }
        }

        [Fact]
        public void LangResetGoesBackToBuiltIn()
        {
            string hello = LocManager.Get("ui_hello"), file = Path.Combine(Game.Dir, "reset.json");
            // A one-key table; after the reset, neither the current text nor a later Init picks it
            // up again.
            File.WriteAllText(file, "{\"ui_hello\":\"OTHER\"}");
            LocManager.SetExternalPath(file);
            LocManager.ResetExternalPath();
            Assert.Equal(hello, LocManager.Get("ui_hello"));
            Assert.Null(LocManager.GetExternalPath());
            LocManager.Init();
            Assert.Equal(hello, LocManager.Get("ui_hello"));
        }

        [Fact]
        public void CommandTableBuildsInEachLanguage()
        {
            // the indexer initializers overwrite a clash silently: every language must keep zh's count
            var field = typeof(Program).GetField("_exactCommands", BindingFlags.NonPublic | BindingFlags.Static);
            // -1 marks that nothing has been counted yet, so the first language's count becomes
            // the reference for the rest.
            int count = -1;
            try
            {
                foreach (string l in LocManager.Langs)
                {
                    // InitCommandDicts runs after SetLang so the command words are rebuilt from
                    // the new language's text.
                    LocManager.SetLang(l);
                    Game.Call("InitCommandDicts");
                    int c = ((IDictionary)field.GetValue(null)).Count;
                    Assert.Equal(count < 0 ? c : count, c); count = c;
                    Assert.Contains(LocManager.Get("ui_hello"), Game.Run(LocManager.Get("cmd_imback")));
                }
            }
            finally { LocManager.SetLang("zh"); Game.Call("InitCommandDicts"); }
        }

        [Fact]
        public void EveryZhKeyIsInEnAndJa()
        {
            var en = Keys("en"); var ja = Keys("ja");
            var missing = new List<string>();
            foreach (string k in Keys("zh"))
            {
                if (!en.Contains(k)) missing.Add("en:" + k);
                if (!ja.Contains(k)) missing.Add("ja:" + k);
            }
            // Reports at most the first eight missing entries, each prefixed with the language
            // that lacks it.
            Assert.True(missing.Count == 0, missing.Count + " missing, e.g. " + string.Join(" ", missing.GetRange(0, System.Math.Min(8, missing.Count))));
        }

        [Fact]
        public void ResetWithNoKeepsTheGame()
        {
            Game.Run(LocManager.Get("cmd_pet"));
            int aff = Program.haogan.get();
            // Answering n to the reset prompt must leave affection and the data folder untouched.
            string o = Game.Run(LocManager.Get("cmd_reset"), "n\n");
            Assert.Contains(LocManager.Get("reset_cancel"), o);
            Assert.Equal(aff, Program.haogan.get());
            Assert.True(Directory.Exists(Constants.DataDir));
        }
    }
}
