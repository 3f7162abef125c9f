// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  [Serializable]
  public abstract class UnityEventBase {
    [NonSerialized] internal List<Delegate> m_listeners = new List<Delegate>();
    public void RemoveAllListeners() => m_listeners.Clear();
    internal Delegate[] snapshot() => m_listeners.ToArray();
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => m_listeners.Add(call);
    public void RemoveListener(UnityAction call) => m_listeners.Remove(call);
    public void Invoke() { foreach (UnityAction a in snapshot()) a(); }
  }

  [Serializable]
  public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => m_listeners.Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in snapshot()) a(arg0); }
  }
}
