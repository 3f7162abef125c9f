/*
 * Hosts one forwarded screen instance chosen by the selected world and swaps it whenever that
 * world changes. On each change it drops the previous initScreen subscription, destroys the old
 * instance, and builds and initializes the new one from getScreen's prefab. It then caches the new
 * instance's tick elements. tick and handleBack forward to the current instance.
 */
using System;
using Assets.Code.Components;
using Assets.Code.Models;
using Assets.Code.Models.Logic;
using Assets.Code.Models.Settings;
using Assets.Code.Screens.Forwarded;
using Facebook.MiniJSON;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using TypeSafe;
using UnityEngine;
using ShopScreen = Assets.Code.Screens.Coins.ShopScreen;

namespace Assets.Code.Screens {
  /** Takes care of choosing a valid forwarded screen instance. **/
  public abstract class ScreenForwarder<Scr> : Screen where Scr : ForwardedScreen {
    /// Forwarded screen for currently selected world type.
    [NonSerialized] public Scr currentScreen;

    /// <summary>
    /// Returns a template that init clones with Instantiate, so the returned object itself is never
    /// parented or initialized.
    /// </summary>
    protected abstract Scr getScreen(WorldModel world);

    /// <summary>
    /// Called only after currentScreen is instantiated and initialized, so it may use it; the
    /// returned subscription is cancelled on the next world change.
    /// </summary>
    protected abstract ISubscription initScreen();

    protected abstract String screenName { get; }

    /// <summary>
    /// Starts empty so that tick does nothing before the first world arrives.
    /// </summary>
    IScreenElementTick[] tickElements = new IScreenElementTick[0];

    protected override void init() {
      this.baseScreenName = screenName;
      var lastSub = Option<ISubscription>.None;
      selectedWorld.subscribe(gameObject, w => {
        lastSub.each(it => it.unsubscribe());
        if (currentScreen) Destroy(currentScreen.gameObject);
        currentScreen = Instantiate(getScreen(w));
        // Passing false keeps the prefab's local position, rotation and scale under this screen.
        currentScreen.transform.SetParent(transform, false);
        currentScreen.init(
          selectedWorld.value, eventStream, analytics, boostType, dialogFactory
        );
        lastSub = initScreen().some();
        // The true argument also collects elements on inactive children.
        tickElements = currentScreen.GetComponentsInChildren<IScreenElementTick>(true);
        screenAction(currentScreen);
      });
    }

    public override void tick() {
      foreach (var it in tickElements) it.tick();
    }

    public override bool handleBack() {
      // Requires that a world has already been selected, since currentScreen is only assigned
      // inside the subscription.
      return currentScreen.handleBack();
    }
  }
}
