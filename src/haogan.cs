/*
 * Holds the affection score in an instance field kept within 0..Constants.MaxAffection, and moves
 * it through the encrypted affection file with load and save. One static non-repeating timer
 * drives idle chatter. speak sets the interval range and unmutes. Each elapsed callback either
 * queues a random event into the shared PendingEvent string or prints an idle line chosen by
 * affection band, then re-arms the timer. Access to the shared Random is locked around every draw.
 */
using System;
using System.Timers;

namespace 猫娘
{
    /// <summary>
    /// 好感度：存在 Constants.AffectionFile（加密），范围 0..Constants.MaxAffection。
    /// 静态 timer 驱动猫娘的闲聊。
    /// </summary>
    public class haogan
    {
        /// <summary>
        /// AutoReset is false, so the timer fires once per Start; Arm starts it again with a fresh
        /// random interval.
        /// </summary>
        public static Timer timer = new Timer { AutoReset = false };
        // 待处理的互动事件 "type|message"，由主循环处理
        public static string PendingEvent;
        private static readonly Random _rand = new Random();
        private int _value;

        public void initialization() { _value = 0; }

        public void load()
        {
            int v;
            // An unparsable or missing file leaves _value as it was. A stored 2000 is clamped down
            // to MaxAffection.
            if (int.TryParse(SaveHelper.LoadEncrypted(Constants.AffectionFile), out v)) _value = Clamp(v);
        }

        public void save() { SaveHelper.SaveEncrypted(Constants.AffectionFile, _value.ToString()); }

        public int get() { return _value; }

        // delta 照原样加上（负数即减少）
        public void change(int delta, bool flag)
        {
            // Task tracking and the window title are refreshed on every call, even for a delta of
            // 0. The flag argument does not affect the result.
            _value = Clamp(_value + delta);
            TaskManager.OnAffection(_value);
            ConsoleHelper.UpdateTitle();
        }

        /// <summary>
        /// Sets the score directly, without notifying tasks or refreshing the title.
        /// </summary>
        public void value(int v) { _value = Clamp(v); }

        private static int Clamp(int v) { return Math.Max(0, Math.Min(Constants.MaxAffection, v)); }

        // 问候用的时段词
        public static string time()
        {
            // Hours 0–4 give night, 5–10 morning, 11–12 noon, 13–17 afternoon and 18–23 evening.
            int h = DateTime.Now.Hour;
            if (h < 5) return LocManager.Get("time_night");
            if (h < 11) return LocManager.Get("time_morning");
            if (h < 13) return LocManager.Get("time_noon");
            if (h < 18) return LocManager.Get("time_afternoon");
            return LocManager.Get("time_evening");
        }

        // 闲聊间隔（毫秒）与禁言状态
        private static int _minMs, _maxMs;
        /// <summary>
        /// Starts muted, so Arm schedules nothing until speak is called.
        /// </summary>
        private static bool _muted = true;

        public void speak(int minMs, int maxMs)
        {
            _minMs = minMs; _maxMs = maxMs; _muted = false;
            Arm();
        }

        // false = 禁言（停表）；true = 恢复说话
        public void speak(bool on)
        {
            _muted = !on;
            if (on) Arm(); else timer.Stop();
        }

        private static void Arm()
        {
            // Muted, or never given a positive maximum, means the timer is left stopped.
            if (_muted || _maxMs <= 0) return;
            timer.Stop();
            // The upper bound is made inclusive: for example, 30000..60000 can yield 60000. minMs
            // must not exceed maxMs + 1, or Random.Next throws.
            lock (_rand) timer.Interval = _rand.Next(_minMs, _maxMs + 1);
            timer.Start();
        }

        // 计时线程：只说一句闲话或排一个互动事件，从不读输入
        public void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int roll; lock (_rand) roll = _rand.Next(100);
            // On a 20-in-100 roll an event is queued, but only when none is waiting; any other
            // roll, or a waiting event, gives an idle line instead.
            if (string.IsNullOrEmpty(PendingEvent) && roll < 20)
                PendingEvent = RandomEvents.Next();
            else
            {
                int v = get();
                // Bands are up to 40, 41–90, 91–150, and above 150.
                string[] lines = LocManager.GetList(v <= 40 ? "idle_lines_0" : v <= 90 ? "idle_lines_1" : v <= 150 ? "idle_lines_2" : "idle_lines_3");
                string line; lock (_rand) line = lines[_rand.Next(lines.Length)];
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.master));
            }
            // Re-arming after every fire keeps the chatter going until speak(false) stops the
            // timer.
            Arm();
        }
    }
}
