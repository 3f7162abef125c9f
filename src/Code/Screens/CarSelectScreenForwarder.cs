using System;
using System.Collections.Generic;
using Assets.Code.Models;
using Assets.Code.Screens.Factories;
using UnityEngine;
using BoostType = Assets.Code.Screens.PlayUI.DrasatorPlayUI.BoostType;

namespace Assets.Code.Screens {
  /// <summary>
  /// Shows the car select screen for the selected world: one prefab, cloned anew for each world,
  /// with the boost panel set up again on every clone.
  /// </summary>
  public class CarSelectScreenForwarder : ScreenForwarder<CarSelectScreenBase> {
    [SerializeField] CarSelectScreenBase screenPrefab;

    readonly Subject<CarsSkinModel> _carClick = new Subject<CarsSkinModel>();
    public Observable<CarsSkinModel> carClick => _carClick;
    Act<CarSelectScreen> setUpBoosts = _ => { };

    protected override CarSelectScreenBase getScreen(WorldModel world) => screenPrefab;
    protected override string screenName => "Car Select";

    protected override ISubscription initScreen() {
      if (currentScreen is CarSelectScreen s) setUpBoosts(s);
      return currentScreen.carClick.subscribe(currentScreen.gameObject, _carClick.push);
    }

    public void initBoosts(
      Dictionary<BoostType, DrasatorBoostModel> boostModels, DialogFactory dialogFactory, GameCoinsModel coins,
      string[] worldNames, IRxVal<bool> tips
    ) {
      setUpBoosts = s => s.boostInit(boostModels, dialogFactory, coins, worldNames, tips);
      if (currentScreen is CarSelectScreen s) setUpBoosts(s);
    }
  }
}
