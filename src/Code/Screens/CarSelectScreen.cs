/*
 * Builds a car carousel with one car per page and a panel of boost upgrades, both paid for from a
 * shared coins model. init builds the pages from the current world's sorted cars, restores the
 * last chosen car from a per-world preference, and wires the prev, next and play buttons; each
 * page change swaps between the play and buy views. boostInit takes a model per boost type and
 * clones one binding per configured icon. It keeps each binding's lock state, level pips and plus
 * icons in step with the models and asks before spending coins. boostInit also stores the dialog
 * factory and coins model that buying a locked car later needs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Bindings;
using Assets.Code.Models;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Components.dispose;
using com.tinylabproductions.TLPLib.Components.ui;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens {
  public class CarSelectScreen : CarSelectScreenBase {
    [FormerlySerializedAs("ItemsPerPage")]
    [SerializeField]
    private int itemsPerPage = 4;

    [SerializeField] private GameObject grid;
    [SerializeField] private GameObject buyCarButtonView;
    [SerializeField] private GameObject playCarButtonView;
    [SerializeField] private GameObject raycastBlock;
    [SerializeField] private SinusoidMove forcingHand;
    [SerializeField, FormerlySerializedAs("button")]
    private CarButtonLockable buttonPrefab;
    [SerializeField] private UIClickForwarder nextButton;
    [SerializeField] private UIClickForwarder prevButton;
    [SerializeField] private UIClickForwarder playButton;
    [SerializeField] private com.tinylabproductions.TLPLib.Components.ui.Carousel carousel;
    [SerializeField] private List<BoostIconBinding> boostList;
    [SerializeField, FormerlySerializedAs("boostBinding")]
    private BoostBinding boostBindingPrefab;
    [SerializeField] private Transform boostsGrid;
    /// <summary>
    /// Set when a boost level is bought and cleared on every page change in refreshPage; it is
    /// public so other code can read it.
    /// </summary>
    public bool boostUpgraded;
    [SerializeField] private Text price;

    /// <summary>
    /// Holds the unique id of the last unlocked car sent to play, stored under a per-world key in
    /// initPages.
    /// </summary>
    private PrefVal<string> lastSku;
    private int currentPage = 0;
    private List<CarButtonLockable> buttons;
    private ImmutableArray<CarsSkinModel> cars;
    private bool initialized;
    private GameCoinsModel gameCoinsModel;

    /// <summary>
    /// Reads boostModels with the indexer, so every boost type in boostList needs a model or this
    /// throws.
    /// </summary>
    public void boostInit(
      Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> boostModels,
      Factories.DialogFactory dialogFactory,
      GameCoinsModel gameCoinsModel,
      string[] worldNames,
      IRxVal<bool> forceUpgrade
    ) {
      this.dialogFactory = dialogFactory;
      this.gameCoinsModel = gameCoinsModel;
      // Counts processed boost entries; after each increment it picks the world name shown in that
      // boost's locked text.
      int currentBoostNo = 0;
      forcingHand.gameObject.SetActive(false);
      // Stays a no-op until a BOOST entry is met; if several BOOST entries exist, the last one's
      // closure is kept.
      Action initiateForcing = () => { };

      foreach (var boostIconPrefab in boostList) {
        var boostModel = boostModels[boostIconPrefab.boostType];
        var boostBindingClone = boostBindingPrefab.clone(parent: boostsGrid);
        var boostInstance = Instantiate(boostIconPrefab);
        boostInstance.transform.SetParent(boostBindingClone.iconSpace, false);
        boostBindingClone.gameObject.SetActive(true);
        // Level pips stop at 15; higher levels are shown as a number instead, see the level
        // subscription below.
        boostBindingClone.levels.maxActions = 15;
        boostBindingClone.boostName.text = boostInstance.boostName;

        // Moves the forcing hand onto this boost's hand position and lifts the boost's canvas to
        // the foreground layer; a binding without a canvas only gets the hand.
        if (boostIconPrefab.boostType == DrasatorPlayUI.BoostType.BOOST)
          initiateForcing = () => {
            forcingHand.transform.SetParent(boostBindingClone.handPosition);
            forcingHand.customPos = Vector3.zero.some();
            var canvas = boostBindingClone.canvas;
            if (canvas == null) return;
            canvas.sortingLayerName = SRSortingLayers.Foreground;
            canvas.sortingOrder = -5;
          };

        // Runs on each unlock-state emission, and the level-up click handlers are wired only while
        // the value is true.
        boostModel.unlocked.subscribe(gameObject, b => {
          if (b) {
            boostBindingClone.unlockedGO.SetActive(true);
            boostBindingClone.lockedText.gameObject.SetActive(false);
            boostInstance.boostEnabledGradient.gameObject.SetActive(b);
            boostInstance.boostDisabledGradient.gameObject
              .SetActive(!b);
            boostBindingClone.levels
              .withEachElement(element => element.setState(b));

            // The inactive plus, the icon, the active plus and the whole binding all open the same
            // level-up question.
            boostBindingClone.plusIconInactive.gameObject
            .uiClick().join(boostInstance.gameObject.uiClick())
            .join(boostBindingClone.plusIconActive.gameObject.uiClick())
            .join(boostBindingClone.gameObject.uiClick())
            .subscribe(gameObject, _ => {
              // A boost that can no longer be upgraded ignores the click and shows no dialog.
              if (!boostModel.canUpgrade()) return;
              var msg = $"Do you want to level up {boostBindingClone.boostName.text} for {boostModel.priceForNextUpgrade()} coins?";
              var question = dialogFactory.createQuestion(msg, "Yes", "No");
              question.onComplete(result => {
                  if (!result) return;
                  // Price and balance are read again when the dialog closes, so a balance change
                  // while it was open is taken into account.
                  if (gameCoinsModel.coins < boostModel.priceForNextUpgrade())
                    eventStream.push(Events.ScreenEventNeedMoreCoins.instance);
                  else {
                    gameCoinsModel.coins -= boostModel.priceForNextUpgrade();
                    boostModel.upgradeLevel();
                    boostUpgraded = true;
                  }
                });
            });
          }
          else {
            boostBindingClone.unlockedGO.SetActive(false);
            boostBindingClone.lockedText.gameObject.SetActive(true);
          }
        });

        // Recomputes the row whenever the level or the coin balance changes. Example: level 18
        // lights all 15 pips and shows "18"; level 7 lights 7 pips and hides the number.
        boostModel.level.zip(gameCoinsModel.rx, F.t)
          .subscribe(boostBindingClone.gameObject, tpl => {
            var (level, coins) = tpl;
            // Skips the update once the binding has been destroyed, since a destroyed Unity object
            // tests as false.
            if (!boostBindingClone) return;
            boostBindingClone.levels.activeActions = Mathf.Min(level, boostBindingClone.levels.maxActions);
            bool canUpgrade = boostModel.canUpgrade();
            var canAfford = coins >= boostModel.priceForNextUpgrade();
            // Active plus when upgradable and affordable, inactive plus when upgradable but too
            // expensive, neither when no upgrade is left.
            boostBindingClone.plusIconActive.gameObject.SetActive(canUpgrade & canAfford);
            boostBindingClone.plusIconInactive.gameObject.SetActive(canUpgrade && !canAfford);
            boostBindingClone.levelNumber.enabled = level > boostBindingClone.levels.maxActions;
            if (level > boostBindingClone.levels.maxActions) {
              boostBindingClone.levelNumber.text = level.ToString();
            }
          });

        // On each selected boost type, marks exactly the model whose type matches as selected and
        // clears the rest.
        boostType.subscribe(gameObject, type => {
          foreach (var model in boostModels.Values)
            model.boostSelected.value = type == model.type;
        });

        currentBoostNo++;
        // Uses the counter after its increment, so the first boost names the world at index 1.
        boostBindingClone.lockedText.text = $"unlock world {worldNames[currentBoostNo]}";
      }
      
      // Every emission re-runs the forcing setup, then shows the hand and the raycast blocker only
      // while forcing is true.
      var res = forceUpgrade.subscribe(gameObject, force => {
        initiateForcing();
        forcingHand.gameObject.SetActive(force);
        raycastBlock.SetActive(force);
      });
      // Tracked by the hand's disposable tracker, so the subscription ends with the hand's object.
      forcingHand.gameObject.asDisposableTracker().track(res);
    }

    /// <summary>
    /// Pages are built first because the page subscription and the play handler both index cars by
    /// carousel page.
    /// </summary>
    protected override void init() {
      initPages();
      prevButton.onClick.subscribe(gameObject, _ => {
        analytics.report(new Init.AE_UIButtonClick("Car prev button"));
        carousel.prevPage();
      });
      nextButton.onClick.subscribe(gameObject, _ => {
        analytics.report(new Init.AE_UIButtonClick("Car next button"));
        carousel.nextPage();
      });
      carousel.movementComplete.subscribe(gameObject, _ => Log.d.debug("Carousel movement complete"));
      carousel.page.subscribe(gameObject, page => refreshPage(page));
      playButton.onClick.subscribe(
        gameObject, _ => { playButtonPushed(cars[carousel.page.value]); }
      );
    }
    
    /// <summary>
    /// Shows the play view for an unlocked car, otherwise the buy view with the car's price.
    /// </summary>
    private void refreshPage(int page){
      var unlocked = cars[page]._isUnlocked.value;
      playCarButtonView.SetActive(unlocked);
      buyCarButtonView.SetActive(!unlocked);
      price.text = $"{cars[page].price}";
      boostUpgraded = false;
    }

    public void initPages() {
      grid.SetActive(true);

      itemsPerPage = 1;
      // The key includes the world's prefix so each world keeps its own last car; the default
      // marks that none was saved.
      lastSku = PrefVal.player.str("lastCarSku|" + world.binding.prefix, "");
      cars = world.getSortedCarsSkinModels();
      // An unknown or unsaved sku maps to index 0, the first sorted car.
      var lastSelectedCarIndex = skuToIndex(lastSku.value);
      // With nothing saved, falls back to the unlocked car that find yields, if there is one.
      if (lastSku.value.Equals(""))
        foreach (var car in world.currentWorldCarsSkinModels.find(x => x.isUnlocked.value)) {
          lastSelectedCarIndex = skuToIndex(car.uniqueId);
        }

      currentPage = indexToPage(lastSelectedCarIndex);
      buttonPrefab.gameObject.SetActive(false);
      var grids = new List<CarouselGameObject>();

      buttons = new List<CarButtonLockable>();
      GameObject currentGrid = null;
      for (var index = 0; index < cars.Length; index++) {
        // Starts a new grid every itemsPerPage cars; with 1 per page, five cars give five grids
        // and five pages.
        if (index % itemsPerPage == 0) {
          currentGrid = Instantiate(grid);
          grids.Add((CarouselGameObject) currentGrid);
          currentGrid.transform.SetParent(carousel.transform, false);
        }

        var button = Instantiate(buttonPrefab);
        button.transform.SetParent(currentGrid.transform, false);
        button.gameObject.SetActive(true);
        button.setModel(cars[index]);
        button.playButtonText.text = cars[index].title;
        if (world.carsSkinModels[index].isUnlocked.value && currentPage == -1) currentPage = grids.Count;
        buttons.Add(button);
      }

      // Hides the template grid again so that only its clones are visible.
      grid.SetActive(false);
      // Destroys the pages the carousel held before and swaps in the newly built grids.
      carousel.editElements(
        elements => {
          foreach (var obj in elements) {
            Destroy(obj.gameObject);
          }

          elements.Clear();
          elements.AddRange(grids);
        }, false
      );
      // Keeps the restored page within the range of the built grids.
      currentPage = Mathf.Clamp(currentPage, 0, grids.Count - 1);
      carousel.setPageInstantly(currentPage);
      initialized = true;
      playButton.gameObject.SetActive(true);
      raycastBlock.SetActive(false);
    }

    /// <summary>
    /// Linear search by prefab unique id over the sorted cars, falling back to 0 when nothing
    /// matches.
    /// </summary>
    private int skuToIndex(string sku) {
      for (var i = 0; i < cars.Length; i++) {
        var car = cars[i];
        if (car.prefab.uniqueId == sku) return i;
      }

      return 0;
    }

    /// <summary>
    /// Integer division; for example index 5 at 4 per page gives page 1.
    /// </summary>
    private int indexToPage(int index) { return index / itemsPerPage; }

    /// <summary>
    /// Only unlocked cars are saved, so a locked car on screen when play is pressed is not restored
    /// next time.
    /// </summary>
    private void carSelected(CarsSkinModel car) {
      if (car.isUnlocked.value) saveLastCar(car.prefab.uniqueId);
    }

    /// <summary>
    /// Unlocked cars go out through carClick; locked ones open a purchase question that uses
    /// dialogFactory and gameCoinsModel from boostInit.
    /// </summary>
    private void playButtonPushed(CarsSkinModel car) {
      carSelected(car);
      if (car._isUnlocked.value) _carClick.push(car);
      else {
        var res = dialogFactory.createQuestion($"Do you want to buy this car for {car.price}?", "Yes", "No");
        res.onComplete(
          b => {
            if (b) {
              // The balance is checked on confirm; a short balance raises the need-more-coins
              // event instead of buying.
              if (gameCoinsModel.coins >= car.price) {
                car.unlockPermanently();
                gameCoinsModel.coins -= car.price;
                // Refreshes the current page so that the buy view turns into the play view.
                refreshPage(carousel.page.value);
              }
              else
                eventStream.push(Events.ScreenEventNeedMoreCoins.instance);
            }
          }
        );
      }
    }

    public void saveLastCar(string sku) { lastSku.value = sku; }

    /// <summary>
    /// Inclusive range of car indexes on a page; for example page 2 at 4 per page gives 8 to 11.
    /// </summary>
    private Range indexesForPage(int pageNumber) {
      var firstIndex = pageNumber * itemsPerPage;
      return new Range(firstIndex, firstIndex + itemsPerPage - 1);
    }

    protected override void OnEnable() {
      base.OnEnable();
    }
  }

  /// <summary>
  /// Exposes car clicks as a read-only observable while subclasses push into the protected subject.
  /// </summary>
  public abstract class CarSelectScreenBase : Forwarded.ForwardedScreen {
    public Observable<CarsSkinModel> carClick => _carClick;
    protected readonly Subject<CarsSkinModel> _carClick = new Subject<CarsSkinModel>();
  }
}
