/*
 * Builds one button per world from a template, placing a custom icon on it when the world's
 * binding provides one. Clicks go through `worldClicked`: an unlocked world is pushed to
 * `worldClick`, while a locked one opens a dialog naming the previous world. `init` is called on
 * one instance with a `backing` instance. Click subscriptions and controller scrolling are tied to
 * `backing`'s game object and fields. `buttons` and `worlds` line up by index. `refresh` and
 * `initMission` walk the button list and update each button from that shared state.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Endless;
using Assets.Code.Models;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using Assets.Code.UI;
using com.beltelor.LORVARELGame.drasator;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class WorldSelectScreen : Screen {
    [SerializeField]
    GameObject grid;
    [SerializeField]
    WorldButton button;
    [SerializeField]
    ScrollRect scrollRect;
    [SerializeField, NotNull]
    CustomScrollRect customScrollRect;
    [SerializeField, NotNull] ControllerScrollingGameObject controllerScrolling;

    ImmutableArray<WorldModel> worlds;
    /// <summary>
    /// Entry i belongs to `worlds[i]`, and `refresh` relies on that order.
    /// </summary>
    readonly List<WorldButton> buttons = new List<WorldButton>();
    
    /// <summary>
    /// Exposed only as an `Observable`, so outside code can subscribe but cannot push.
    /// </summary>
    readonly Subject<WorldModel> _worldClick = new Subject<WorldModel>();

    public Observable<WorldModel> worldClick {
      get { return _worldClick; }
    }

    [SerializeField] GameObject[] noAdsObjectsToDisable;

    public void init(
      WorldSelectScreen backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse,
      ImmutableArray<WorldModel> worlds, DialogFactory dialogFactory
    ) {
      this.worlds = worlds;
      this.dialogFactory = dialogFactory;
      // Each world gets its own copy of the template button.
      for (int i = 0; i < worlds.Length; i++) {
        var worldButton = Instantiate(button);
        var worldBinding = worlds[i].binding as WorldBindingDrasator;
        
        // Only Drasator bindings that have an image get a custom icon. All other worlds keep the
        // template's icon.
        if (worldBinding != null && worldBinding.worldImage != null) {
          var worldImage = Instantiate(worldBinding.worldImage);
          
          // The binding sets the icon's size and place; for example, a scale of 2 makes the local
          // scale (2, 2, 2).
          worldButton.worldIcon.localScale = Vector3.one * worldBinding.worldImageScale;
          worldButton.worldIcon.localPosition = worldBinding.worldImageOffset;
          // Passing false keeps the image's local transform relative to the icon.
          worldImage.transform.SetParent(worldButton.worldIcon, false);
          // The UI layer and foreground sorting layer let the world's sprites draw within the UI
          // camera's view.
          worldImage.setLayerRecursively((int) SRLayers.UI);
          
          var spriteRenderers = worldImage.GetComponentsInChildren<SpriteRenderer>();
          foreach (var spriteRenderer in spriteRenderers) {
            spriteRenderer.sortingLayerName = SRSortingLayers.Foreground;
          }
        }
        
        worldButton.transform.SetParent(grid.transform, false);
        worldButton.gameObject.SetActive(true);
        // A `for` loop shares `i` across iterations, so each click handler needs its own copy of
        // the index.
        var number = i;
        worldButton.onClick.subscribe(backing.gameObject, _ => worldClicked(number));
        // Displayed indexes start at 1, so the first world shows 1.
        worldButton.setIndex(i + 1);
        buttons.Add(worldButton);
      }
      
      // Controller scrolling is switched on while `contentFitsHorizontal` is true and off while it
      // is false.
      var controllerScrolling = 
        new ControllerScrollingGameObject.Init(backing.controllerScrolling, canvasCamera, mouse, backing.customScrollRect.some());
      backing.customScrollRect.contentFitsHorizontal.subscribe(backing.gameObject, a => controllerScrolling.setEnabled(a));

      // The template is hidden only after the clones are made; each clone was activated on its
      // own.
      button.gameObject.SetActive(false);
      refresh();
    }

    public void initMission(
      Option<MissionDataWithDesc> missionOpt,
      PlayerMissions.WorldLevelId highestLevel) {
      // All mission labels are cleared first, so a missing mission leaves none shown.
      foreach (var button in buttons) {
        button.setMissionLabelActive(false);
      }
      
      foreach (var mission in missionOpt) {
        // Only missions with a mission level, or missions of type `CompleteHighestLevel`, can mark
        // a world.
        if (!mission.data.missionLevel.isSome && mission.data.type != MissionType.CompleteHighestLevel) continue;
        for (int i = 0; i < buttons.Count; i++) {
          // World numbers start at 1, so the button at index 0 is checked as world 1.
          var isWorldMission = mission.isMissionForWorld((uint) (i + 1), highestLevel);
          buttons[i].setMissionLabelActive(isWorldMission);
        }
      }
    }

    /// <summary>
    /// Rebinds every button on each enable, so lock state and display follow the current models.
    /// </summary>
    internal void OnEnable() {
      refresh();
    }

    public override bool handleBack() => base.handleBack();

    void worldClicked(int number) {
      var world = worlds[number];
      // A locked world names the world before it in the dialog; clicking index 3 shows the title
      // of `worlds[2]`.
      if(world.isUnlocked.value) {
        _worldClick.push(world);
      } else {
        dialogFactory.createShortInfo(string.Format(
          "To unlock this world finish {0}", worlds[number-1].binding.iapData.defaultLanguageListing.title
        ), "Close", ModalDialog.ButtonColor.ORANGE, 200f);
      }
    }

    public void centerAtWorld(uint worldNr) {
      // Worlds 0 to 2 scroll to the start, world 3 to 0.25, and world 4 to 0.65. World 5 and any
      // higher number scroll to the end.
      switch (worldNr) { //Suboptimal way of positioning
        case 0:
        case 1:
        case 2:
          scrollRect.horizontalNormalizedPosition = 0.0f;
          break;
        case 3:
          scrollRect.horizontalNormalizedPosition = 0.25f;
          break;
        case 4:
          scrollRect.horizontalNormalizedPosition = 0.65f;
          break;
        case 5:
        default:
          scrollRect.horizontalNormalizedPosition = 1;
          break;
      }
    }

    /// <summary>
    /// Reactivates each button and rebinds it to the world at the same index.
    /// </summary>
    public void refresh() {
      for (int i = 0; i < buttons.Count; i++) {
        buttons[i].gameObject.SetActive(true);
        buttons[i].setWorld(worlds[i]);
      }
    }

    /// <summary>
    /// Hides every object listed for the no-ads state.
    /// </summary>
    public void disableNoAds() {
      foreach (var obj in noAdsObjectsToDisable) {
        obj.SetActive(false);
      }
    }
  }
}
