/*
 * Writes colored, speaker-tagged lines to the console, draws small text decorations and runs a
 * key-by-key line editor with prefix completion. The plain write helpers save the current
 * foreground color, switch to the requested one and restore it in a finally block. Speaker tags
 * read the shared Program.name and Program.master fields, and UpdateTitle reads Program.haogan and
 * Program.days through LocManager. ReadLineWithCompletion captures the prompt row once at entry
 * and redraws that row, plus the row below it for hints, through the private RedrawInput,
 * ClearCurrentLine, ShowCompletionHint and ClearCompletionHint helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace 猫娘
{
    public static class ConsoleHelper
    {
        /// <summary>
        /// Prints a bracketed speaker tag and then the message, both in CatColor. The tag falls
        /// back to Constants.DefaultName while Program.name is null.
        /// </summary>
        public static void WriteCat(string message)
        {
            WriteColored("[" + (Program.name ?? Constants.DefaultName) + "] ", Constants.CatColor);
            WriteColoredLine(message, Constants.CatColor);
        }

        /// <summary>
        /// Uses the same two-part layout as WriteCat, but with Program.master and MasterColor and
        /// no fallback name.
        /// </summary>
        public static void WriteMaster(string message)
        {
            WriteColored("[" + Program.master + "] ", Constants.MasterColor);
            WriteColoredLine(message, Constants.MasterColor);
        }

        public static void WriteSystem(string message)
        {
            WriteColoredLine(message, Constants.SystemColor);
        }

        public static void WriteSuccess(string message)
        {
            WriteColoredLine(message, Constants.SuccessColor);
        }

        public static void WriteError(string message)
        {
            WriteColoredLine(message, Constants.ErrorColor);
        }

        public static void WriteHighlight(string message)
        {
            WriteColoredLine(message, Constants.HighlightColor);
        }

        /// <summary>
        /// Writes without a newline so the caller can continue the same line in another color. The
        /// finally block restores the previous color even if Write throws.
        /// </summary>
        public static void WriteColored(string text, ConsoleColor color)
        {
            ConsoleColor old = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.Write(text);
            }
            finally
            {
                Console.ForegroundColor = old;
            }
        }

        public static void WriteColoredLine(string text, ConsoleColor color)
        {
            ConsoleColor old = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.WriteLine(text);
            }
            finally
            {
                Console.ForegroundColor = old;
            }
        }

        public static void WriteLine()
        {
            Console.WriteLine();
        }

        // ===== 打字机效果 =====
        public static void Typewriter(string message, int delayMs = 30)
        {
            // Writes one character at a time and pauses after each one. A 10-character message at
            // the default 30 ms blocks the calling thread for about 300 ms before the closing
            // newline.
            foreach (char c in message)
            {
                Console.Write(c);
                Thread.Sleep(delayMs);
            }
            Console.WriteLine();
        }

        // 彩色打字机
        public static void TypewriterColored(string message, ConsoleColor color, int delayMs = 30)
        {
            // Sets the color once for the whole run and restores it only after the trailing
            // newline.
            ConsoleColor old = Console.ForegroundColor;
            Console.ForegroundColor = color;
            foreach (char c in message)
            {
                Console.Write(c);
                Thread.Sleep(delayMs);
            }
            Console.WriteLine();
            Console.ForegroundColor = old;
        }

        // ===== 窗口标题栏 =====
        public static void UpdateTitle()
        {
            // Returns silently until both the affection and day objects exist, because the title
            // needs values from each.
            if (Program.haogan == null || Program.days == null) return;
            string name = Program.name ?? LocManager.Get("default_name");
            // Passes the title arguments in this order: name, current affection, day number,
            // remaining actions. The format string comes from the language table.
            Console.Title = LocManager.Get("console_title", name, Program.haogan.get(), Program.days.day, Program.days.get_available_action());
        }

        // ===== 好感度颜色映射 =====
        public static ConsoleColor GetAffectionColor(int value)
        {
            // Checks thresholds in ascending order, so the first bound that fits wins. For
            // example, 20 gives DarkRed, 21 Red, 99 Cyan, 100 Magenta and 299 DarkMagenta. 300 or
            // more gives DarkCyan, and negative values give DarkRed.
            if (value <= 20) return ConsoleColor.DarkRed;
            if (value <= 40) return ConsoleColor.Red;
            if (value <= 60) return ConsoleColor.Yellow;
            if (value <= 80) return ConsoleColor.Green;
            if (value < 100) return ConsoleColor.Cyan;
            if (value < 150) return ConsoleColor.Magenta;
            if (value < 300) return ConsoleColor.DarkMagenta;
            return ConsoleColor.DarkCyan;
        }

        // ===== 装饰线 =====
        public static void DrawSeparator(char c = '─', int length = 40, ConsoleColor color = ConsoleColor.DarkGray)
        {
            // Prints the character repeated length times on its own line.
            WriteColoredLine(new string(c, length), color);
        }

        /// <summary>
        /// 显示宽度（中文2个半角位）
        /// </summary>
        private static int DisplayWidth(string s)
        {
            // Counts every char above code 127 as two columns, to approximate full-width CJK
            // glyphs. This counts any non-ASCII character, not only CJK, as two.
            int w = 0;
            foreach (char c in s)
                w += c > 127 ? 2 : 1;
            return w;
        }

        /// <summary>
        /// 美化边框标题（╔═══════╗ 三行）
        /// </summary>
        public static void DrawBox(string title, ConsoleColor color = ConsoleColor.Cyan)
        {
            int tw = DisplayWidth(title);
            // Makes the box at least 30 columns wide, and otherwise leaves 8 columns around the
            // title. A 6-column title gives inner 30, pad 22, left 11 and right 11. A 30-column
            // title gives inner 38, pad 6, left 3 and right 3.
            int inner = Math.Max(tw + 8, 30);
            int pad = inner - 2 - tw; // 留白
            int left = pad / 2;
            // When pad is odd, the extra space goes on the right.
            int right = pad - left;
            // inner includes both corner glyphs, so the horizontal run is inner minus 2. That
            // keeps it the same width as the middle row, which is 1 + left + title + right + 1.
            string top = "╔" + new string('═', inner - 2) + "╗";
            string mid = "║" + new string(' ', left) + title + new string(' ', right) + "║";
            string bot = "╚" + new string('═', inner - 2) + "╝";
            WriteColoredLine(top, color);
            WriteColoredLine(mid, color);
            WriteColoredLine(bot, color);
        }

        // ===== Tab 补全 + 历史 + 输入编辑 =====
        public static string ReadLineWithCompletion(List<string> completions)
        {
            // With a null list this falls back to an ordinary Console.ReadLine, with no editing or
            // completion.
            if (completions == null) return Console.ReadLine();

            string buffer = "";
            int cursor = 0;
            int tabState = -1;
            List<string> currentMatches = null;
            // Fixes the prompt row at entry. Every redraw writes "> " plus the buffer on this row
            // and hints on the row below.
            int promptRow = Console.CursorTop;

            while (true)
            {
                // Reads keys with intercept set to true, so nothing is echoed and all visible text
                // comes from the redraw calls.
                ConsoleKeyInfo ki = Console.ReadKey(true);

                if (ki.Key == ConsoleKey.Enter)
                {
                    ClearCompletionHint(promptRow);
                    Console.WriteLine();
                    // Trims the returned text; pressing Enter on an empty line returns an empty
                    // string.
                    return buffer.Trim();
                }

                if (ki.Key == ConsoleKey.Tab)
                {
                    // Tab does nothing while the buffer is empty.
                    if (string.IsNullOrEmpty(buffer)) continue;

                    string prefix = buffer.ToLowerInvariant();

                    // Rebuilds the match list only when no existing match still starts with the
                    // buffer. After Tab inserts a match, the buffer equals that match and still
                    // passes this test, so repeated Tabs cycle through the same list.
                    if (currentMatches == null || !currentMatches.Exists(m => m.ToLowerInvariant().StartsWith(prefix)))
                    {
                        currentMatches = new List<string>();
                        foreach (string cmd in completions)
                        {
                            // Matches without regard to case. A command exactly equal to the typed
                            // text is excluded, so a fully typed command offers no candidates for
                            // itself.
                            if (cmd.ToLowerInvariant().StartsWith(prefix) && cmd.ToLowerInvariant() != prefix)
                                currentMatches.Add(cmd);
                        }
                        // Sorts shortest candidates first, so the first Tab inserts the shortest
                        // completion.
                        currentMatches.Sort((a, b) => a.Length.CompareTo(b.Length));
                        tabState = -1;
                    }

                    if (currentMatches.Count == 0) continue;

                    // Steps through the matches in a cycle: with three matches, tabState goes 0,
                    // 1, 2, 0. A rebuild resets it to -1, so the next step lands on 0.
                    tabState = (tabState + 1) % currentMatches.Count;
                    string match = currentMatches[tabState];

                    ClearCurrentLine(promptRow);
                    buffer = match;
                    cursor = buffer.Length;
                    // Writes the "> " marker here itself, so anything the caller printed on this
                    // row is overwritten.
                    Console.SetCursorPosition(0, promptRow);
                    Console.Write("> " + buffer);

                    // Leaves the cursor on the prompt row just after the inserted text.
                    ShowCompletionHint(promptRow, currentMatches, tabState);
                    continue;
                }

                if (ki.Key == ConsoleKey.Backspace)
                {
                    if (cursor > 0)
                    {
                        // Removes the character to the left of the cursor. Every edit clears
                        // currentMatches, so the next Tab searches again from the new text.
                        buffer = buffer.Substring(0, cursor - 1) + buffer.Substring(cursor);
                        cursor--;
                        currentMatches = null;
                        RedrawInput(promptRow, buffer);
                    }
                    continue;
                }

                // Escape empties the buffer and resets all completion state.
                if (ki.Key == ConsoleKey.Escape)
                {
                    buffer = "";
                    cursor = 0;
                    currentMatches = null;
                    tabState = -1;
                    RedrawInput(promptRow, buffer);
                    continue;
                }

                if (ki.Key == ConsoleKey.LeftArrow)
                {
                    // The arrow keys move only the logical cursor; the console cursor stays where
                    // it is until the next redraw.
                    if (cursor > 0) cursor--;
                    continue;
                }

                if (ki.Key == ConsoleKey.RightArrow)
                {
                    if (cursor < buffer.Length) cursor++;
                    continue;
                }

                // Inserts any non-control character at the cursor. Keys such as Delete, Home or Up
                // arrow have a control or zero KeyChar and are ignored.
                if (!char.IsControl(ki.KeyChar))
                {
                    if (cursor == buffer.Length)
                        buffer += ki.KeyChar.ToString();
                    else
                        buffer = buffer.Substring(0, cursor) + ki.KeyChar + buffer.Substring(cursor);
                    cursor++;
                    currentMatches = null;
                    RedrawInput(promptRow, buffer);
                }
            }
        }

        /// <summary>
        /// Blanks the prompt row and the hint row, then rewrites the prompt and text. The console
        /// cursor ends after the text.
        /// </summary>
        private static void RedrawInput(int row, string text)
        {
            ClearCurrentLine(row);
            ClearCompletionHint(row);
            Console.SetCursorPosition(0, row);
            Console.Write("> " + text);
        }

        private static int SafeWinWidth()
        {
            // WindowWidth can throw when no console window is attached, and 80 is then assumed.
            // Widths under 40 are raised to 40.
            try { return Math.Max(40, Console.WindowWidth); }
            catch { return 80; }
        }

        private static void ClearCurrentLine(int row)
        {
            Console.SetCursorPosition(0, row);
            // Writes one fewer blank than the width so the blanks do not wrap onto the next row.
            Console.Write(new string(' ', SafeWinWidth() - 1));
            Console.SetCursorPosition(0, row);
        }

        private static void ShowCompletionHint(int promptRow, List<string> matches, int index)
        {
            int hintRow = promptRow + 1;
            // Skips the hint when the row below would be at or beyond WindowHeight.
            if (hintRow >= Console.WindowHeight) return;

            Console.SetCursorPosition(0, hintRow);
            Console.Write(new string(' ', SafeWinWidth() - 1));
            Console.SetCursorPosition(0, hintRow);

            ConsoleColor old = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.DarkGray;

            if (matches.Count == 1)
            {
                Console.Write("  [" + matches[0] + "]");
            }
            else
            {
                // With several matches, shows a position counter and then a window of up to six
                // names.
                Console.Write("  [" + (index + 1) + "/" + matches.Count + "] ");
                int shown = 0;
                int maxShow = Math.Min(matches.Count, 6);
                // Starts the window two entries before the selection and pulls it back so it never
                // runs past the end. With 10 matches and index 8, start is 6; 6 + 6 > 10, so start
                // becomes 4 and entries 4 through 9 are shown.
                int start = Math.Max(0, index - 2);
                if (start + maxShow > matches.Count)
                    start = Math.Max(0, matches.Count - maxShow);

                for (int i = start; i < Math.Min(start + maxShow, matches.Count); i++)
                {
                    if (shown > 0) Console.Write("  ");
                    if (i == index)
                    {
                        // Draws the selected candidate in white and the rest in dark gray.
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.Write(matches[i]);
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                    }
                    else
                    {
                        Console.Write(matches[i]);
                    }
                    shown++;
                }
            }

            Console.ForegroundColor = old;
            // Puts the cursor back after "> " plus the selected match, which is the text the
            // caller has just placed in the buffer.
            Console.SetCursorPosition(2 + (index < matches.Count ? matches[index].Length : 0), promptRow);
        }

        /// <summary>
        /// Blanks the hint row and returns the cursor to column 0 of the prompt row.
        /// </summary>
        private static void ClearCompletionHint(int promptRow)
        {
            int hintRow = promptRow + 1;
            if (hintRow >= Console.WindowHeight) return;

            Console.SetCursorPosition(0, hintRow);
            Console.Write(new string(' ', SafeWinWidth() - 1));
            Console.SetCursorPosition(0, promptRow);
        }
    }
}
