// Stand-in for UnityEngine's runtime services: Time, Input, KeyCode, Application, Debug, PlayerPrefs, Screen, SystemInfo, QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
  public static class Time {
    internal static double m_time, m_unscaled, m_fixedTime;
    internal static float m_dt, m_udt;
    internal static bool inFixed;
    public static float time => (float) (inFixed ? m_fixedTime : m_time);
    public static float deltaTime => inFixed ? fixedDeltaTime : m_dt;
    public static float unscaledTime => (float) m_unscaled;
    public static float unscaledDeltaTime => m_udt;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }
    /// <summary>
    /// Unlike Unity, where realtimeSinceStartup reads the real clock and moves within a frame, this
    /// stub returns the summed frame deltas, so the value only changes in beginFrame.
    /// </summary>
    public static float realtimeSinceStartup => (float) m_unscaled;
    internal static void beginFrame(float dt) {
      frameCount++;
      m_udt = dt; m_unscaled += dt;
      m_dt = dt * timeScale; m_time += m_dt;
    }
    internal static void reset() { m_time = m_unscaled = m_fixedTime = 0; m_dt = m_udt = 0; inFixed = false; timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; }
  }

  public enum KeyCode {
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
  }

  public static class Input {
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), want = new HashSet<KeyCode>(), pulses = new HashSet<KeyCode>();
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    /// <summary>
    /// Always zero here, unlike Unity, which reports the device accelerometer.
    /// </summary>
    public static Vector3 acceleration => Vector3.zero;
    // host: the key is down for the next frame only.
    public static void pressKey(KeyCode k) => pulses.Add(k);
    // host: the key is held from the next frame until released.
    public static void holdKey(KeyCode k, bool isHeld) { if (isHeld) want.Add(k); else want.Remove(k); }
    internal static void beginFrame() {
      var now = new HashSet<KeyCode>(want); now.UnionWith(pulses); pulses.Clear();
      down.Clear();
      foreach (var k in now) if (!held.Contains(k)) down.Add(k);
      held.Clear(); held.UnionWith(now);
    }
    internal static void reset() { held.Clear(); down.Clear(); want.Clear(); pulses.Clear(); }
  }

  public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }
  public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application {
    /// <summary>
    /// These values are fixed here: the platform is always Android, it is never the editor, and the
    /// network is always unreachable, whatever the host.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.Android;
    public static bool isEditor => false;
    public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
    public static int targetFrameRate { get; set; } = -1;
    // host: set by Quit.
    public static bool quitRequested;
    public static readonly List<string> openedUrls = new List<string>();
    /// <summary>
    /// Unlike Unity, Quit and OpenURL only record the request and log it; nothing closes and
    /// nothing opens.
    /// </summary>
    public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
    public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    internal static void log(string msg, string trace, LogType type) => logMessageReceived?.Invoke(msg, trace, type);
  }

  public static class Debug {
    // host: where log lines go.
    public static TextWriter output = Console.Error;
    public static bool isDebugBuild => false;
    static void write(LogType type, string msg, string trace = "") {
      output?.WriteLine(type == LogType.Log ? msg : "[" + type + "] " + msg);
      Application.log(msg, trace, type);
    }
    public static void Log(object message) => write(LogType.Log, message?.ToString() ?? "Null");
    public static void Log(object message, Object context) => Log(message);
    public static void LogWarning(object message) => write(LogType.Warning, message?.ToString() ?? "Null");
    public static void LogWarning(object message, Object context) => LogWarning(message);
    public static void LogError(object message) => write(LogType.Error, message?.ToString() ?? "Null");
    public static void LogError(object message, Object context) => LogError(message);
    public static void LogException(Exception exception) => write(LogType.Exception, exception.ToString(), exception.StackTrace ?? "");
    /// <summary>
    /// Both DrawLine overloads do nothing in this stub.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
  }

  public static class PlayerPrefs {
    static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
    static string file;
    // host: loads the prefs from that file (empty if missing) and writes every change to it.
    public static void useFile(string path) {
      file = path; prefs.Clear();
      if (!File.Exists(path)) return;
      foreach (var line in File.ReadAllLines(path, Encoding.UTF8)) {
        var p = line.Split('\t');
        if (p.Length != 3) continue;
        var k = unesc(p[1]); var v = unesc(p[2]);
        switch (p[0]) {
          case "i": prefs[k] = int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
          case "f": prefs[k] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
          default: prefs[k] = v; break;
        }
      }
    }
    static string esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
    static string unesc(string s) {
      var b = new StringBuilder();
      for (var i = 0; i < s.Length; i++) {
        if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
        var c = s[++i]; b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
      }
      return b.ToString();
    }
    /// <summary>
    /// Unlike Unity, which writes prefs to disk on Save or on quit, each Set here rewrites the
    /// whole file at once whenever useFile has set a path.
    /// </summary>
    static void set(string key, object v) { prefs[key] = v; Save(); }
    public static void Save() {
      if (file == null) return;
      var b = new StringBuilder();
      foreach (var kv in prefs) {
        var t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
        var v = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
        b.Append(t).Append('\t').Append(esc(kv.Key)).Append('\t').Append(esc(v)).Append('\n');
      }
      var dir = Path.GetDirectoryName(Path.GetFullPath(file));
      if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
      File.WriteAllText(file, b.ToString(), Encoding.UTF8);
    }
    public static bool HasKey(string key) => prefs.ContainsKey(key);
    public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => set(key, value);
    public static void SetFloat(string key, float value) => set(key, value);
    public static void SetString(string key, string value) => set(key, value ?? "");
  }

  public static class Screen {
    /// <summary>
    /// The size is fixed here, not read from a real display.
    /// </summary>
    public static int width => 1280;
    public static int height => 720;
  }

  public static class SystemInfo {
    public static int graphicsMemorySize => 1024;
    public static string deviceUniqueIdentifier => "standin-device";
  }
  public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }
  public class AndroidJavaException : Exception { public AndroidJavaException(string message) : base(message) { } }
  public static class QualitySettings {
    /// <summary>
    /// The body is empty here; Unity switches the quality level.
    /// </summary>
    public static void SetQualityLevel(int index) { }
  }
}
