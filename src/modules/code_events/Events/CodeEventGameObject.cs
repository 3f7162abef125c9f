using UnityEngine;

namespace Assets.modules.code_events.Events {
  /// <summary>A CodeEvent that is given the object that raised it, e.g. the car part in a trigger.</summary>
  public abstract class CodeEventGameObject : ScriptableObject {
    public static readonly CodeEventGameObject[] empty = new CodeEventGameObject[0];
    public abstract void invoke(GameObject go);
  }
}
