/*
 * Handles the prank command. It shows a random reaction, increments a prank counter kept
 * encrypted, lowers affection by 2, spends one action and saves each change.
 */
using System;

namespace 猫娘
{
    public partial class Program
    {
        // 撅猫娘：她有反应，好感 -2，花一点行动值；次数存在 Constants.PrankCountFile（加密）
        private static void DoJue()
        {
            string[] resp = LocManager.GetList("jue_resp");
            ConsoleHelper.WriteCat(resp[rand.Next(0, resp.Length)].Replace("{0}", master));
            ConsoleHelper.WriteLine();
            int n;
            // A missing or undecryptable counter gives null, which parses as 0, so the first prank
            // records 1.
            int.TryParse(SaveHelper.LoadEncrypted(Constants.PrankCountFile), out n);
            n++;
            SaveHelper.SaveEncrypted(Constants.PrankCountFile, n.ToString());
            haogan.change(-2, false); haogan.save(); days.change_action(1); days.save();
            ConsoleHelper.WriteColoredLine(LocManager.Get("jue_count", n, 2), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }
    }
}
