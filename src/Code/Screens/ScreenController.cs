/*
 * Drives navigation between the app's screens and keeps a stack of earlier screens for back
 * navigation. The constructor initializes every screen with shared services and starts on the
 * loading screen. A per-frame check turns Escape or controller back presses into back(). back()
 * tries a modal dialog first, then registered handlers, then the active screen, and only then pops
 * history. Every screen change goes through the private changeScreen, which updates the active
 * value, reports the view to analytics and updates the background.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;
using com.beltelor.TLPGame.Analytics;
using com.beltelor.TLPGame.Components.Controller;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.Extensions;
using TypeSafe.Checked;
using UnityEngine;

namespace Assets.Code.Screens {
  public class ScreenController {
    readonly ScreensBinding binding;
    /// <summary>
    /// Holds the active screen together with the intent it was opened with; active and
    /// activeWithChangeData are read-only views of it.
    /// </summary>
    readonly IRxRef<ScreenChangeData> _active;
    readonly Stack<ScreenChangeData> history = new Stack<ScreenChangeData>();
    public readonly IRxVal<Screen> active;
    public IRxVal<ScreenChangeData> activeWithChangeData => _active;
    public readonly Subject<ScreenEvent> eventStream;
    readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Sets adShownFromCurrentScreen; the flag is cleared again on every screen change, so it only
    /// covers the current screen.
    /// </summary>
    public readonly Action setAdInvokedToTrue;
    public bool adShownFromCurrentScreen { get; private set; }
    readonly List<Fn<bool>> additionalBackHandlingFunctions = new List<Fn<bool>>();

    public ScreenController(
      ScreensBinding binding, IRxVal<WorldModel> selectedWorld,
      LORVARELAnalytics analytics, IRxRef<BoostType> boostType, 
      Act<MonoBehaviour> screenAction, DialogFactory dialogFactory
    ) {
      this.binding = binding;
      this.analytics = analytics;
      setAdInvokedToTrue = () => adShownFromCurrentScreen = true;
      eventStream = new Subject<ScreenEvent>();
      // Every screen gets the same eventStream instance.
      foreach (var screen in binding.allScreens)
        screen.init(
          selectedWorld, eventStream, analytics, boostType, 
          screenAction, dialogFactory
        );

      _active = new RxRef<ScreenChangeData>(
        new ScreenChangeData(binding.loading, DefaultIntent.instance)
      );
      active = _active.map(a => a.screen);
      analytics.report(new AE_ScreenView(active.value.analyticsScreenName));
      active.value.gameObject.SetActive(true);
      // Sets the background for the loading screen, as changeScreen does for later screens.
      refresh();
      ASync.EveryFrame(update);
    }

    public void subscribeBackCheck(Fn<bool> additionalBackCheck) {
      additionalBackHandlingFunctions.Add(additionalBackCheck);
    }

    bool update() {
      if (Input.GetKeyDown(KeyCode.Escape) || InputController.playerActions.b.WasPressed || InputController.playerActions.back.WasPressed) {
        back();
      }
      return true;
    }

    public void back() {
      if (!ModalDialog.handleBack()) {
        // Handlers run in subscription order; the first one that returns true consumes the back
        // press, and the rest are skipped.
        foreach (var checkFunction in additionalBackHandlingFunctions) {
          if (checkFunction())
            return;
        }

        if (!_active.value.screen.handleBack())
          realBack();
      }
    }

    /** Go back in history */
    public void realBack() {
      if (history.Count > 0)
        changeScreen(history.Pop(), skipHistory: true);
      else Application.Quit();
    }


    public void backTo(Screen screen, IScreenChangeIntent intent = null) =>
      backTo(new ScreenChangeData(screen, intent ?? DefaultIntent.instance));

    /** Pop history to first occurrence of transition. */
    public void backTo(ScreenChangeData data) {
      // If data is never reached, popping stops once history is empty, leaving the oldest entry
      // active.
      while (history.Count > 0 && _active.value != data)
        changeScreen(history.Pop(), skipHistory: true);
    }

    public void changeScreen(Screen screen, IScreenChangeIntent intent = null) =>
      changeScreen(new ScreenChangeData(screen, intent ?? DefaultIntent.instance));
    
    public void changeScreen(ScreenChangeData data) => changeScreen(data, skipHistory: false);

    void changeScreen(ScreenChangeData data, bool skipHistory) {
      // A duplicate is only logged; the change still goes ahead.
      foreach (var d in history) {
        if (d.screen == data.screen) {
          Log.d.error($"Screen [{data}] already exists in history [{history.asDebugString()}]");
          break;
        }
      }
      var current = _active.value;
      var currentScreen = current.screen;
      var newScreen = data.screen;
      // The current screen is stacked only if disable returns true and this is not a back move.
      if (currentScreen.disable(newScreen) && !skipHistory)
        history.Push(current);

      adShownFromCurrentScreen = false;
      // The new value is set before enable runs.
      _active.value = data;
      analytics.report(new AE_ScreenView(newScreen.analyticsScreenName));
      newScreen.enable(data.intent);
      refresh();
    }

    void refresh() {
      binding.background.SetActive(_active.value.screen.useBackground);
    }
  }
}
