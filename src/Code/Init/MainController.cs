/*
 * Coroutine that sets up the main menu in four reported stages: ads, screens, purchases, then the
 * rest. Each stage yields one frame after reporting its start. The stages run in this order
 * because the screens part is built from the ads part and the selected-world ref, and the
 * purchases part is built from the screens part. The last stage ties the background to the active
 * screen and music playback to a setting, then opens the start screen.
 */
namespace Assets.Code.Init {
  using System;
  using System.Collections;
  using System.Linq;
  using com.beltelor.LORVARELGame.Components.MouseCursor;
  using Code.GameType;
  using Code.Models;
  using Code.Screens;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Reactive;
  using com.beltelor.LORVARELLib.dispose;
  using UnityEngine;

  public class MainController {}

  public class MainController<AdsPart, ScreensPart, PurchasesPart> : MainController
  where AdsPart : AdsInitPart
  where ScreensPart : ScreensInitPart
  where PurchasesPart : PurchasesInitPart {
    public delegate ScreensPart CreateScreensPart(IRxRef<WorldModel> selectedWorld, AdsPart ads);
    public delegate PurchasesPart CreatePurchasesPart(ScreensPart screensPart);

    /// <summary>
    /// Must be driven as a coroutine, for example by StartCoroutine, because the stages only
    /// advance when the caller resumes the enumerator.
    /// </summary>
    protected static IEnumerator init(
      StageReporting<InitStageName> stageReporting, 
      DataForGameType gameData, ScreensBinding screensBinding, SpriteRenderer background, Ferr2DT_PathTerrain menuTerrain,
      AudioSource backgroundAudio, ModelsInitPart modelsInitPart, Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens,
      Fn<AdsPart> createAdsPart,
      CreateScreensPart createScreensPart,
      CreatePurchasesPart createPurchasesPart
    ) {
      // Initial selected world.
      var selectedWorld = RxRef.a(modelsInitPart.wModels[0]);
      // LINQ First throws InvalidOperationException if no world model has this exact name.
      var dholakpurWorld = modelsInitPart.wModels.First(a => a.name.Equals("Drasator World 5"));

      stageReporting.start(InitStageName.MainInitAds);
      // Yielding null lets a frame pass after the stage start is reported and before the stage's
      // work runs.
      yield return null;
      var adsPart = createAdsPart();
      adsPart.init();
      stageReporting.finish(InitStageName.MainInitAds);

      stageReporting.start(InitStageName.MainInitScreens);
      yield return null;
      var screensPart = createScreensPart(selectedWorld, adsPart);
      screensPart.init(
        cmcInScreens, screensBinding.worldSelect,
        canvasCamera, controllerMouseCursor.cursorPosition
      );
      stageReporting.finish(InitStageName.MainInitScreens);

      stageReporting.start(InitStageName.MainInitPurchases);
      yield return null;
      createPurchasesPart(screensPart).init();
      stageReporting.finish(InitStageName.MainInitPurchases);

      stageReporting.start(InitStageName.MainInitRest);
      yield return null;

      // Background.
      Option<GameObject> backgroundInst = F.none<GameObject>();
      // On each screen change, any earlier prefab instance and sprite are removed first.
      // PlayScreen then shows the selected world's background, and every other screen shows the
      // fixed world's background.
      screensPart.sc.active.subscribe(
        NeverDisposeDisposableTracker.instance,
        s => {
          // Kill and destruct current background.
          foreach (var go in backgroundInst) UnityEngine.Object.Destroy(go);
          backgroundInst = F.none<GameObject>();
          background.sprite = null;

          var gameBackground =
            s is PlayScreen
            ? selectedWorld.value.binding.backgroundEither.value
            : dholakpurWorld.binding.backgroundEither.value;

          gameBackground.voidFold(
            sprite => background.sprite = sprite,
            go => {
              // A prefab background becomes a sibling of the background renderer. With
              // worldPositionStays false it keeps its own local transform values.
              var inst = UnityEngine.Object.Instantiate(go);
              inst.transform.SetParent(background.transform.parent, worldPositionStays: false);
              backgroundInst = F.some(inst);
            }
          );
        }
      );

      Settings.musicEnabled.subscribe(NeverDisposeDisposableTracker.instance, b => {
        if (b) backgroundAudio.Play();
        else backgroundAudio.Stop();
      });

      // The start screen is opened only after the subscription above exists, so this switch
      // reaches the background handler.
      screensPart.sc.changeScreen(screensBinding.start);
      stageReporting.finish(InitStageName.MainInitRest);
    }
  }
}
