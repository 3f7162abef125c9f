using System;
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.enums;
using UnityEngine;
using BoostType = Assets.Code.Screens.PlayUI.DrasatorPlayUI.BoostType;

namespace Assets.Code.Screens {
  /// <summary>
  /// Base of every screen: ScreenController hands each one the shared services once, and then
  /// enables, disables and asks it about Back as the player moves between screens.
  /// </summary>
  public abstract class Screen : MonoBehaviour {
    protected IRxVal<WorldModel> selectedWorld;
    protected IObserver<ScreenEvent> eventStream;
    protected LORVARELAnalytics analytics;
    protected Act<MonoBehaviour> screenAction;
    protected DialogFactory dialogFactory;
    public IRxRef<BoostType> boostType { get; private set; }

    public void init(
      IRxVal<WorldModel> selectedWorld, IObserver<ScreenEvent> eventStream, LORVARELAnalytics analytics,
      IRxRef<BoostType> boostType, Act<MonoBehaviour> screenAction, DialogFactory dialogFactory
    ) {
      this.selectedWorld = selectedWorld;
      this.eventStream = eventStream;
      this.analytics = analytics;
      this.boostType = boostType;
      this.screenAction = screenAction;
      this.dialogFactory = dialogFactory;
      init();
    }

    protected virtual void init() { }

    string _baseScreenName;
    // Defaults to the class name in words without "Screen": WorldSelectScreen is "World Select".
    public string baseScreenName {
      get => _baseScreenName ??= Regex.Replace(GetType().Name.Replace("Screen", ""), "\\B([A-Z])", " $1");
      set => _baseScreenName = value;
    }
    public string nameSuffix { private get; set; }
    public string analyticsScreenName =>
      string.IsNullOrEmpty(nameSuffix) ? baseScreenName : $"{baseScreenName} {nameSuffix}";

    // The suffix is left out, so "Play" counts for every level.
    public bool isScreenNameInList(ImmutableArray<ScreensEnum> list) =>
      baseScreenName.parseScreensEnum().exists(list.Contains);

    public virtual bool useBackground => true;
    public virtual bool recordInHistory => true;
    public virtual bool handleBack() => false;

    public virtual void enable(IScreenChangeIntent intent) => gameObject.SetActive(true);
    public virtual void disable() => gameObject.SetActive(false);
    // True when this screen goes into history as the new one comes in.
    public virtual bool disable(Screen newScreen) {
      disable();
      return recordInHistory;
    }

    public virtual void tick() { }
    public void Update() => tick();
  }
}
