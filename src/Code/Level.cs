using System;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The "Level" object of a level scene; its Start tells that the level scene is loaded.</summary>
  public class Level : MonoBehaviour {
    public static event Act<Level> onLevelStart;

    public WorldBindingLevelPart worldBindingLp;
    public bool useFinishDelay;
    public float finishDelaySeconds = 0.5f;
    // Played in the editor without the menu: EndlessLevel then starts the level itself.
    public bool isTestMode;
    // Height of the current part's floor; the death line and the camera floor follow it.
    [NonSerialized] public float bottomLineY;

    void Start() => onLevelStart?.Invoke(this);
  }
}
