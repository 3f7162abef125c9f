// The start: boots the game and reads the player's commands from standard input, one a line.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host {
  public static class Program {
    const string Help = "commands: click NAME | key KEY | hold KEY|BUTTON SECONDS | type NAME TEXT | wait SECONDS | background SECONDS | look | console [GROUP/LABEL] | quit";

    public static int Main(string[] args) {
      // args: [--logs] [--mode=MODE] [PREFS_FILE]. Without a prefs file every start is a fresh install; logs go to a file unless
      // --logs. A mode (advanced, firefighter, rc, tank, boat) makes world 1 that mode's world.
      var logs = Array.IndexOf(args, "--logs") >= 0;
      Scenes.mode = Array.Find(args, a => a.StartsWith("--mode="))?.Substring(7);
      var keep = args.Length > 0 && !args[^1].StartsWith("--");
      var prefs = keep ? Path.GetFullPath(args[^1]) : Path.Combine(Path.GetTempPath(), $"drasator-{Environment.ProcessId}.prefs");
      Debug.output = logs ? Console.Out : new StreamWriter(Path.Combine(Path.GetTempPath(), "drasator-host.log")) { AutoFlush = true };
      try { return run(prefs); } finally { if (!keep) File.Delete(prefs); }
    }

    static int run(string prefs) {
      var host = new GameHost();
      host.boot(prefs);
      string line;
      while (!host.quit && (line = Console.ReadLine()) != null) {
        var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) continue;
        float seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        try {
          switch (w[0]) {
            case "click" when w.Length > 1: host.click(line.Trim().Substring(6).Trim()); break;
            case "key" when w.Length > 1: host.key(w[1]); break;
            case "hold" when w.Length > 2: host.hold(w[1], seconds(w[2])); break;
            case "type" when w.Length > 2: host.type(w[1], w[2]); break;
            case "wait" when w.Length > 1: host.wait(seconds(w[1])); break;
            case "background" when w.Length > 1: host.background(seconds(w[1])); break;
            case "look": Console.WriteLine(host.look()); break;
            case "console": Console.WriteLine(host.console(w.Length > 1 ? line.Trim().Substring(8).Trim() : null)); break;
            case "quit": return 0;
            default: Console.WriteLine(Help); break;
          }
        } catch (Exception e) when (e is FormatException || e is ArgumentException) { Console.WriteLine($"{e.Message}\n{Help}"); }
      }
      return 0;
    }
  }
}
