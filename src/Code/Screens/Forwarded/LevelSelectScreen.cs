/*
 * A level-select screen with a level panel and mission popup wired in the inspector; levelStart
 * passes on the panel's level-button clicks and is virtual so a subclass can supply another
 * source.
 */
using Assets.Code.Endless;
using Assets.Code.LevelEditor;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.ScreenElements;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.Forwarded {
  [AdvancedInspector.AdvancedInspector(true)]
  public class LevelSelectScreen : ForwardedScreen {
    [SerializeField]
    public LevelSelectPanelBase levelSelectPanel;

    [SerializeField]
    public MissionPopupLevelSelect missionPopupLevelSelect;

    public virtual Observable<LevelId> levelStart =>
      levelSelectPanel.levelButtonClick;
  }
}
