// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  [Serializable]
  public class UnityEvent {
    [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void Invoke() { foreach (var a in listeners.ToArray()) a(); }
  }
}
