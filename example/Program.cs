using System;
using System.IO;

/// <summary>
/// Starts the game and reads commands, one a line, from standard input.
/// Usage: Example [--data DIR] &lt; commands.txt
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        string dataDir = Path.Combine(Path.GetTempPath(), "slime-save");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data")
                dataDir = args[i + 1];
        }
        Host.Start(dataDir);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.Write(Host.Execute(line));
            if (line.Trim() == "quit")
                break;
        }
    }
}
