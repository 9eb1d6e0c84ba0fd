/*
 * Keeps the in-game day counter and the actions left today, persisted as two lines in a plain text
 * file. Actions are spent with change_action and refilled with RestoreAction. Callers then call
 * CheckDayEnd, which does nothing until actions reach 0. At 0 it advances the day, refills
 * actions, pays decor bonuses and runs each system's end-of-day step.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 游戏内的天数与当天行动值，存在 Constants.DaysFile（第一行天数，第二行剩余行动）。
    /// </summary>
    public class Days
    {
        public int day = 1;
        private int _action;

        /// <summary>
        /// Computed on each read, so a change in the decor bonus takes effect at the next refill.
        /// </summary>
        private static int FullAction => Constants.MaxAction + RoomDecor.DailyActionBonus;

        public void initialization() { day = 1; _action = FullAction; }

        public void load()
        {
            string raw = SaveHelper.ReadAllText(Constants.DaysFile);
            if (raw == null) return;
            string[] p = raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int v;
            // Missing, non-numeric or non-positive values leave the current fields unchanged, and
            // a negative stored action count is raised to 0.
            if (p.Length > 0 && int.TryParse(p[0], out v) && v > 0) day = v;
            if (p.Length > 1 && int.TryParse(p[1], out v)) _action = Math.Max(0, v);
        }

        public void save() { SaveHelper.WriteAllText(Constants.DaysFile, day + "\n" + _action); }

        public int get_available_action() { return _action; }

        /// <summary>
        /// Spending more than is left stops at 0; for example, 1 left and n = 3 gives 0.
        /// </summary>
        public void change_action(int n) { _action = Math.Max(0, _action - n); ConsoleHelper.UpdateTitle(); }

        /// <summary>
        /// Not capped at FullAction, so restores can push actions above the daily maximum.
        /// </summary>
        public void RestoreAction(int n) { _action += n; ConsoleHelper.UpdateTitle(); }

        // 行动用完时结束这一天：新的一天行动值回满，家具每日加成，各系统的日终处理
        public void CheckDayEnd()
        {
            if (_action > 0) return;
            day++;
            _action = FullAction;
            // Saved before any output or bonus, so the new day and refilled actions are stored
            // before the other systems run.
            save();
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteHighlight(LocManager.Get("day_end", day, _action));
            if (RoomDecor.DailyCoinBonus > 0) ShopManager.AddCoins(RoomDecor.DailyCoinBonus);
            if (RoomDecor.DailyAffBonus > 0) { Program.haogan.change(RoomDecor.DailyAffBonus, true); Program.haogan.save(); }
            if (RoomDecor.DailyCoinBonus + RoomDecor.DailyAffBonus > 0)
                ConsoleHelper.WriteSuccess(LocManager.Get("day_decor_bonus", RoomDecor.DailyCoinBonus, RoomDecor.DailyAffBonus));
            ConsoleHelper.WriteLine();
            TaskManager.RefreshDaily();
            GardenSystem.OnDayEnd();
            NpcVisitor.ConsumeStay();
            // Receives the day number that has already been advanced.
            NpcVisitor.CheckAppear(day);
            GrowthStage.CheckTransition();
            CatDiary.TryWriteDiary();
            ConsoleHelper.UpdateTitle();
        }
    }
}
