// Stand-in for the maker's logger: Log.d writes to UnityEngine.Debug; debug messages are off (level Info).
using UnityEngine;

public interface ILog {
  bool isDebug();
  bool isInfo();
  bool isWarn();
  void debug(object msg, Object context = null);
  void info(object msg, Object context = null);
  void warn(object msg, Object context = null);
  void error(object msg, Object context = null);
  void error(object msg, System.Exception e);
}

public static class Log {
  public static readonly ILog d = new UnityLog();
  public static ILog @default => d;

  class UnityLog : ILog {
    public bool isDebug() => false;
    public bool isInfo() => true;
    public bool isWarn() => true;
    public void debug(object msg, Object context = null) { }
    public void info(object msg, Object context = null) => Debug.Log($"[INFO] {msg}", context);
    public void warn(object msg, Object context = null) => Debug.LogWarning($"[WARN] {msg}", context);
    public void error(object msg, Object context = null) => Debug.LogError($"[ERROR] {msg}", context);
    public void error(object msg, System.Exception e) => Debug.LogError($"[ERROR] {msg}: {e}");
  }
}
