using UnityEngine;

namespace Assets.modules.code_events.Events {
  /// <summary>An event asset a level component raises, e.g. from a trigger; subclasses say what it does.</summary>
  public abstract class CodeEvent : ScriptableObject {
    public static readonly CodeEvent[] empty = new CodeEvent[0];
    public abstract void invoke();
  }
}
