using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 猫娘.Tests
{
    /// <summary>
    /// Drives the game as Main joins it: one temp folder for the whole run, LocManager.Init,
    /// Program.InitData, then commands through ProcessPrefixCommand/ProcessCommand.
    /// </summary>
    public static class Game
    {
        static readonly Type P = typeof(Program);
        static bool _started;
        public static string Dir;

        public static void Start()
        {
            if (_started) return;
            _started = true;
            Dir = Path.Combine(Path.GetTempPath(), "nyatest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            LocManager.Init();
            Call("ParseArgs", (object)new[] { "-n" });
            // win7 keeps InitData from fetching the updater; switched back after start-up
            SetField("win7", true);
            Capture(() => Call("InitData"));
            SetField("win7", false);
            Program.haogan.speak(false);
        }

        public static object Call(string method, params object[] args)
        {
            try { return P.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static void SetField(string field, object value)
        {
            P.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>Runs one typed command, answering Console.ReadLine with stdin; returns the output.</summary>
        public static string Run(string input, string stdin = "")
        {
            Start();
            return Capture(() =>
            {
                if (EasterEggs.TryTrigger(input)) return;
                if ((bool)Call("ProcessPrefixCommand", input)) return;
                Call("ProcessCommand", input);
            }, stdin);
        }

        public static string Capture(Action action, string stdin = "")
        {
            var oldOut = Console.Out; var oldIn = Console.In;
            var sw = new StringWriter();
            Console.SetOut(sw); Console.SetIn(new StringReader(stdin));
            try { action(); }
            finally { Console.SetOut(oldOut); Console.SetIn(oldIn); }
            return sw.ToString();
        }

        /// <summary>Gives enough actions that a test does not end the day by accident.</summary>
        public static void FreshDay()
        {
            Start();
            Program.days.RestoreAction(50 - Program.days.get_available_action());
        }
    }
}
