/*
 * Defines the events that screens push onto their event stream. Events without data are singletons
 * behind private constructors and are compared by reference; events with data are created per
 * push. Classes deriving from ScreenEventSimpleButtonClicked also carry the ScreenButtonClickEvent
 * marker, so they can be told apart from other events. ScreenEventOpenUrl alone compares by value.
 */
using System;
using Assets.Code.Endless;
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Concurrent;

namespace Assets.Code.Screens.Events {
  public abstract class ScreenEventSimple : ScreenEvent {
    /// <summary>
    /// Prints the runtime type name in brackets, for example "[ScreenEventRestartClicked]" for that
    /// singleton.
    /// </summary>
    public override string ToString() => $"[{GetType().Name}]";
  }
  public abstract class ScreenEventSimpleButtonClicked
  : ScreenEventSimple, ScreenButtonClickEvent {}

  public class ScreenEventRestartClicked : ScreenEventSimpleButtonClicked {
    ScreenEventRestartClicked() {}
    public static ScreenEventRestartClicked instance =
      new ScreenEventRestartClicked();
  }
  public class ScreenEventBuyBoxClicked :  ScreenEventSimpleButtonClicked {
    ScreenEventBuyBoxClicked(){ }
    public static ScreenEventBuyBoxClicked instance = new ScreenEventBuyBoxClicked();
  }
  public class ScreenEventNeedMoreCoins : ScreenEventSimpleButtonClicked {
    ScreenEventNeedMoreCoins(){ }
    public static ScreenEventNeedMoreCoins instance = new ScreenEventNeedMoreCoins();
  }

  public class ScreenEventCancelRevive : ScreenEventSimple {
    ScreenEventCancelRevive() { }
    /// <summary>
    /// Derives from ScreenEventSimple but not the button-click base, so it lacks the click marker.
    /// </summary>
    public static ScreenEventCancelRevive instance = new ScreenEventCancelRevive(); 
  }

  public class ScreenEventRevive : ScreenEventSimple {
    public enum ReviveType { AD, COINS }
    public readonly ReviveType type;
    public ScreenEventRevive(ReviveType type) { this.type = type; }
  }

  public class ScreenEventOpenReviveScreen : ScreenEventSimple {
    public readonly int reviveCount;
    /// <summary>
    /// reviveCount is passed through as given; nothing here limits its range.
    /// </summary>
    public ScreenEventOpenReviveScreen(int reviveCount) {
      this.reviveCount = reviveCount;
    }
  }

  public class ScreenEventMissionLevelSelect : ScreenEventSimple {
    public readonly MissionDataWithDesc data;
    public ScreenEventMissionLevelSelect(MissionDataWithDesc data) {
      this.data = data;
    }
  }
  
  public class
  ScreenEventMission : ScreenEventSimple {
    public readonly PopupMode mode;
    public readonly MissionDataWithDesc data;

    public ScreenEventMission(PopupMode mode, MissionDataWithDesc data) {
      this.mode = mode;
      this.data = data;
    }

    /// <summary>
    /// Chooses how the mission popup opens: show, complete, failed or summary.
    /// </summary>
    public enum PopupMode { ShowMission, Complete, Failed, Summary }
  }


  public class
  ScreenEventOpenShop : ScreenEventSimpleButtonClicked {
    public enum Tab { Coins, Energy }
    public readonly Tab tab;
    public ScreenEventOpenShop(Tab tab) { this.tab = tab; }
  }


  /// <summary>
  /// These three derive straight from ScreenEvent, so they lack the bracketed type-name ToString of
  /// ScreenEventSimple.
  /// </summary>
  public class ScreenEventClaimDailyReward : ScreenEvent {
    ScreenEventClaimDailyReward() { }
    public static ScreenEventClaimDailyReward instance =
      new ScreenEventClaimDailyReward();
  }

  public class ScreenEventBackToStarAndShowAnimation : ScreenEvent {
    ScreenEventBackToStarAndShowAnimation() { }
    public static ScreenEventBackToStarAndShowAnimation instance =
      new ScreenEventBackToStarAndShowAnimation();
  }

  public class ScreenEventRefillClicked : ScreenEvent {
    public enum Mode { Free, Buy, WatchAd }
    public readonly Mode mode;
    public ScreenEventRefillClicked(Mode mode) { this.mode = mode; }
    /// <summary>
    /// Prints the mode as well, for example "ScreenEventRefillClicked[mode: Buy]".
    /// </summary>
    public override string ToString() => $"{nameof(ScreenEventRefillClicked)}"
      + $"[{nameof(mode)}: {mode}]";
  }
  public class ScreenEventCarSelectClicked : ScreenEventSimpleButtonClicked{
    ScreenEventCarSelectClicked(){ }
    public static ScreenEventCarSelectClicked instance = new ScreenEventCarSelectClicked();
  }

  public class ScreenEventBackClicked : ScreenEventSimpleButtonClicked {
    /// <summary>
    /// Cached event for a single back step; the public constructor serves other counts.
    /// </summary>
    public static ScreenEventBackClicked once = new ScreenEventBackClicked(1);
    public readonly int times;
    public ScreenEventBackClicked(int times) { this.times = times; }
  }

  public class
  ScreenEventNextLevelClicked : ScreenEventSimpleButtonClicked {
    private ScreenEventNextLevelClicked() { }
    public static ScreenEventNextLevelClicked instance =
      new ScreenEventNextLevelClicked();
  }


  public class ScreenEventHomeClicked : ScreenEventSimpleButtonClicked {
    ScreenEventHomeClicked(){ }
    public static ScreenEventHomeClicked instance = new ScreenEventHomeClicked();
  } 

  public class ScreenEventPauseClicked : ScreenEventSimpleButtonClicked {
    public readonly bool forceAd;
    ScreenEventPauseClicked(bool forceAd){
      this.forceAd = forceAd;
    }
    /// <summary>
    /// Two cached instances cover both flag values, so no other pause event can be built.
    /// </summary>
    public static ScreenEventPauseClicked
      instanceSkipAd = new ScreenEventPauseClicked(false);
    public static ScreenEventPauseClicked
      instanceForceAd = new ScreenEventPauseClicked(true);
  }
  public class StartScreenBack : ScreenEventSimpleButtonClicked{
    StartScreenBack(){ }
    public static StartScreenBack instance = new StartScreenBack();
  }

  public class ScreenEventWorldUnlocked : ScreenEventSimpleButtonClicked {
    public readonly uint worldNr;
    public ScreenEventWorldUnlocked(uint worldNr) {
      this.worldNr = worldNr;
    }
  }

  public class
  ScreenEventOpenUrl : ScreenEventSimpleButtonClicked, IEquatable<ScreenEventOpenUrl> {
    public readonly string url;
    public readonly string callSource;

    public ScreenEventOpenUrl(string url, string callSource) {
      this.url = url;
      this.callSource = callSource;
    }

    public override string ToString() =>
      $"ScreenEventOpenUrl(url: {url}, callSource: {callSource})";
    /// <summary>
    /// Combines both strings, each null taken as 0; with hashes a and b the result is a*397 ^ b,
    /// and unchecked lets the multiply wrap instead of throwing.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ (url != null ? url.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (callSource != null ? callSource.GetHashCode() : 0);
        return hashCode;
      }
    }
    /// <summary>
    /// Two events are equal when url and callSource match by string value, which keeps this
    /// consistent with GetHashCode.
    /// </summary>
    public bool Equals(ScreenEventOpenUrl other) =>
      string.Equals(url, other.url) && string.Equals(
        callSource, other.callSource
      );

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // A different type, including another ScreenEvent, is never equal.
      return obj is ScreenEventOpenUrl && Equals((ScreenEventOpenUrl) obj);
    }

    public static bool
    operator ==(ScreenEventOpenUrl left, ScreenEventOpenUrl right) =>
      Equals(left, right);
    public static bool
    operator !=(ScreenEventOpenUrl left, ScreenEventOpenUrl right) =>
      !Equals(left, right);
  }

  public class ScreenEventAboutButtonClick : ScreenEventSimpleButtonClicked {
    ScreenEventAboutButtonClick(){ }
    public static readonly ScreenEventAboutButtonClick instance = new ScreenEventAboutButtonClick();
  }
}
