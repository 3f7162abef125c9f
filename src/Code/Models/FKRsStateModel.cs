/*
 * Creates and holds the coin model and the daily-rewards model, passing ad availability to the
 * first and boost models to the second. Each one registers its debug console commands when
 * constructed.
 */
using System.Collections.Immutable;
using Assets.Code.Configuration;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code.Models {
  public class FKRsStateModel {
    public readonly GameCoinsModel gameCoins;
    public readonly DailyRewardsModel dailyRewardsModel;

    public FKRsStateModel(
      IRxVal<bool> incentivizedAdAvailable, ImmutableArray<DrasatorBoostModel> boostModels
    ) {
      gameCoins = new GameCoinsModel(incentivizedAdAvailable);
      dailyRewardsModel = new DailyRewardsModel(boostModels);
    }
  }
}
