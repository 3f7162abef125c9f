/*
 * Game data of the edition with fuel. It adds the optional fuel refill purchase to the base list
 * of purchases, under an id built from the class and field names.
 */
using System.Collections.Generic;
using Assets.Code.Currency;
using Assets.Code.Map.SimpleKingdomRush;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.Purchases.Analytics;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.GameType {
  public class DataForGameTypeAdvanced : DataForGameType {
    [CanBeNull] public IAP refillFuel;

    public override IEnumerable<UnvalidatedIAP> allIAPs() =>
      base.allIAPs().Concat(
        new UnvalidatedIAP($"{nameof(DataForGameTypeAdvanced)}.{nameof(refillFuel)}", refillFuel)
      );
  }
}
