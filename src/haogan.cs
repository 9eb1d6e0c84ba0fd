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
        public static Timer timer = new Timer { AutoReset = false };
        // 待处理的互动事件 "type|message"，由主循环处理
        public static string PendingEvent;
        private static readonly Random _rand = new Random();
        private int _value;

        public void initialization() { _value = 0; }

        public void load()
        {
            int v;
            if (int.TryParse(SaveHelper.LoadEncrypted(Constants.AffectionFile), out v)) _value = Clamp(v);
        }

        public void save() { SaveHelper.SaveEncrypted(Constants.AffectionFile, _value.ToString()); }

        public int get() { return _value; }

        // delta 照原样加上（负数即减少）
        public void change(int delta, bool flag)
        {
            _value = Clamp(_value + delta);
            TaskManager.OnAffection(_value);
            ConsoleHelper.UpdateTitle();
        }

        public void value(int v) { _value = Clamp(v); }

        private static int Clamp(int v) { return Math.Max(0, Math.Min(Constants.MaxAffection, v)); }

        // 问候用的时段词
        public static string time()
        {
            int h = DateTime.Now.Hour;
            if (h < 5) return LocManager.Get("time_night");
            if (h < 11) return LocManager.Get("time_morning");
            if (h < 13) return LocManager.Get("time_noon");
            if (h < 18) return LocManager.Get("time_afternoon");
            return LocManager.Get("time_evening");
        }

        public void speak(int minMs, int maxMs) { }

        public void speak(bool on) { }

        public void Timer_Elapsed(object sender, ElapsedEventArgs e) { }
    }
}
