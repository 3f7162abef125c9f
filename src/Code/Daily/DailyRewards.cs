using System;
using System.Linq;
using Assets.Code.Currency;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Daily {
  /// <summary>
  /// The daily reward: shows the days of the streak with their coins, and Claim gives today's
  /// coins once, then goes back.
  /// </summary>
  public class DailyRewards : Screens.Screen {
    [SerializeField] Text days;
    [SerializeField] UIClickForwarder claim, close;
    DailyRewardsModel model;

    public void init(
      DailyRewardsModel model, GameCoinsView coinsView, GameCoinsModel coins, LORVARELAnalytics analytics,
      ScreenController sc, Fn<HighestWorldLevelUnlocked> highestWorldLevelUnlocked, AdsInitPart ads
    ) {
      this.model = model;
      claim.onClick.subscribe(gameObject, _ => {
        if (!model.isDailyRewardAvailable) return;
        var reward = model.getDailyRewardByDay(model.StreakLength + 1).reward;
        model.claimReward();
        reward.voidFold(c => coins.coins += c.amount, b => { });
        eventStream.push(ScreenEventBackClicked.once);
      });
      close.onClick.subscribe(gameObject, _ => eventStream.push(ScreenEventBackClicked.once));
    }

    public override void enable(IScreenChangeIntent intent) {
      base.enable(intent);
      play();
    }

    // Lists the week that holds today, e.g. days 8 to 14 on the 9th day of a streak; today is marked.
    public void play() {
      var today = model.StreakLength + (model.isDailyRewardAvailable ? 1 : 0);
      var first = (Mathf.Max(today, 1) - 1) / 7 * 7 + 1;
      days.text = string.Join("\n", Enumerable.Range(first, 7).Select(d =>
        $"Day {d}: {model.getDailyRewardByDay(d).reward.fold(c => c.amount, b => 0)} coins{(d == today ? " <" : "")}"
      ));
      claim.gameObject.SetActive(model.isDailyRewardAvailable);
    }
  }
}
