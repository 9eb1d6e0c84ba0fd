// Stand-in for the maker's updater updata.exe (issue 7). It downloads nothing: it appends the
// arguments it was started with to updata-args.txt in the current folder and exits.
using System;
using System.IO;

static class Updater
{
    static void Main(string[] args)
    {
        string line = DateTime.Now.ToString("s") + " " + string.Join(" ", args);
        File.AppendAllText("updata-args.txt", line + Environment.NewLine);
        Console.WriteLine("[updata stand-in] " + line);
    }
}
