using System;

namespace Assets.Code.Endless {
  /// <summary>A mission as set up in the inspector: its text, data and whether it is offered.</summary>
  [Serializable]
  public class MissionDataEditor {
    public string description;
    public MissionData data;
    public bool isEnabled = true;

    public override string ToString() => $"{description}: {data}{(isEnabled ? "" : " (disabled)")}";
  }
}
