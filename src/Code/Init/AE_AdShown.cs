// Analytics event: an ad was shown and how it ended.
using Assets.Code.Models;
using Screen = Assets.Code.Screens.Screen;

namespace Assets.Code.Init {
  public class AE_AdShown : AnalyticsEvent {
    public enum ShownAdType { Video, Interstitial }
    public enum ShownAdVideoType { Forced, Reward }
    /// <summary>
    /// This is what the player did or what happened to the ad, and it is sent as "action" next to
    /// the ad type and the video type.
    /// </summary>
    public enum ShownAdVideoAction { Watch, Skip, Click, Show, Completed, Closed }

    /// <summary>
    /// Builds the "ad_shown" event as a name plus name/value pairs handed to the AnalyticsEvent
    /// base. The car is mapped inside its Option to its title, so having no car stays an empty
    /// Option. The screen is sent by its analyticsScreenName, and the error message stays an
    /// Option.
    /// </summary>
    public AE_AdShown(
      int coins, HighestWorldLevelUnlocked highestLevel, Option<CarsSkinModel> car, Screen screen, bool isPayingUser,
      ShownAdType type, ShownAdVideoType videoType, ShownAdVideoAction action, Option<string> errorMessage, string adNetwork
    ) : base(
      "ad_shown", ("type", type), ("action", action), ("video_type", videoType), ("coins", coins),
      ("highest_level", highest(highestLevel)), ("car", car.map(c => c.title)), ("screen", screen.analyticsScreenName),
      ("paying_user", isPayingUser), ("error", errorMessage), ("ad_network", adNetwork)
    ) { }
  }
}
