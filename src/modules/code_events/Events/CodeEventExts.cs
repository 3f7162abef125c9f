/*
 * Extensions over arrays of code events that treat a null array, or an empty or destroyed slot, as
 * absent.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public static class CodeEventExts {
    /// <summary>
    /// True when at least one slot holds a live event, so a null array or an array of only unset
    /// slots gives false.
    /// </summary>
    public static bool isSet(this CodeEvent[] events) {
      if (events != null) foreach (var e in events) if (e) return true;
      return false;
    }

    // Unset slots are skipped.
    public static void invoke(this CodeEvent[] events) {
      if (events != null) foreach (var e in events) if (e) e.invoke();
    }

    public static void invoke(this CodeEventGameObject[] events, GameObject go) {
      if (events != null) foreach (var e in events) if (e) e.invoke(go);
    }
  }
}
