/*
 * Defines the game's two permanent purchases, no ads and all content, each with its default title,
 * price and id given in its constructor. Serialized inspector values replace these defaults when
 * present. all pairs each purchase with a name built from the class and property names, such as
 * "GameIAPs.noAds". OnValidate runs each purchase's onValidate through that list, and
 * DataForGameType.allIAPs returns it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.GameType {
  // ReSharper disable InconsistentNaming
  [AdvancedInspector(verbose = true), Serializable]
  public class GameIAPs : IMB_OnValidate {
    [SerializeField, FormerlySerializedAs("noAds")] NoAdsIAP _noAds;
    [SerializeField, FormerlySerializedAs("fullGame")] FullGameIAP _fullGame;

    public NoAdsIAP noAds => _noAds;
    public FullGameIAP fullGame => _fullGame;

    [UsedImplicitly, AdvancedInspector(verbose = true), Serializable]
    public class NoAdsIAP : PermanentIAP {
      public NoAdsIAP() : base(
        new IAPListing { title = "Turn Ads Off - Forever!" }, new Price(149), "no_ads",
        Option<SweetPricingGroup>.None
      ) { }
    }

    [UsedImplicitly, AdvancedInspector(verbose = true), Serializable]
    public class FullGameIAP : PermanentIAP {
      public FullGameIAP() : base(
        new IAPListing { title = "Unlock All Content - Full Game Experience!" }, new Price(599), "all_content",
        Option<SweetPricingGroup>.None
      ) { }
    }

    /// <summary>
    /// A new array is built on each read; a purchase left out here is skipped by validation and by
    /// allIAPs.
    /// </summary>
    public UnvalidatedIAP[] all => new[] {
      new UnvalidatedIAP($"{nameof(GameIAPs)}.{nameof(noAds)}", noAds),
      new UnvalidatedIAP($"{nameof(GameIAPs)}.{nameof(fullGame)}", fullGame)
    };

    public void OnValidate() {
      foreach (var iap in all) iap.iap.onValidate();
    }
  }
}
