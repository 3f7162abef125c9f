/*
 * Game data of the edition with coins. It appends each of the currency module's coin packs to the
 * base list of purchases, numbering their ids from 1 in list order, so the third pack's id ends in
 * buyCoin3.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Extensions;

namespace Assets.Code.GameType {
  public class DataForGameTypeFKR : DataForGameType {
    public CurrencyModule currencyModule;

    public override IEnumerable<UnvalidatedIAP> allIAPs() {
      var ret = base.allIAPs();
      for (var i = 0; i < currencyModule.buyCoins.Count; i++) {
        var coin = currencyModule.buyCoins[i];
        ret = ret.Concat(
          new UnvalidatedIAP($"{nameof(DataForGameTypeAdvanced)}.buyCoin{i + 1}", coin)
        );
      }

      return ret;
    }
  }
}
