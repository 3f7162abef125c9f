/*
 * Adds string extensions that turn a screen name into a ScreensEnum value. The Either variant
 * keeps an error message for unknown names. The Option variant drops that message.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Functional;

namespace Assets.Code.Screens.enums {
  public static class ScreensEnumExts {
    /// <summary>
    /// Keeps only the right side, so an unknown name becomes None and its error text is lost.
    /// </summary>
    public static Option<ScreensEnum> parseScreensEnum(this string name) => 
      parseScreensEnumE(name).rightValue;

    public static Either<string, ScreensEnum> parseScreensEnumE(this string name) {
      // The names are matched exactly. Each "Forwarder" name maps to the same value as its plain
      // name, for example "Level Select Forwarder" gives LevelSelect. "Currency Dialogs" gives
      // Currency. Any other string, such as "Shop", gives Left("Unknown screen name 'Shop'").
      if (name == "Start") return Either<string, ScreensEnum>.Right(ScreensEnum.Start);
      else if (name == "Car Select") return Either<string, ScreensEnum>.Right(ScreensEnum.CarSelect);
      else if (name == "Car Select Forwarder") return Either<string, ScreensEnum>.Right(ScreensEnum.CarSelect);
      else if (name == "Level Select") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelSelect);
      else if (name == "Level Select Forwarder") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelSelect);
      else if (name == "World Select") return Either<string, ScreensEnum>.Right(ScreensEnum.WorldSelect);
      else if (name == "World Unlock") return Either<string, ScreensEnum>.Right(ScreensEnum.WorldUnlock);
      else if (name == "No Ads") return Either<string, ScreensEnum>.Right(ScreensEnum.NoAds);
      else if (name == "Play") return Either<string, ScreensEnum>.Right(ScreensEnum.Play);
      else if (name == "Level Finished") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelFinished);
      else if (name == "Level Finished Forwarder") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelFinished);
      else if (name == "Parental Gate") return Either<string, ScreensEnum>.Right(ScreensEnum.ParentalGate);
      else if (name == "Settings") return Either<string, ScreensEnum>.Right(ScreensEnum.Settings);
      else if (name == "Lottery") return Either<string, ScreensEnum>.Right(ScreensEnum.Lottery);
      else if (name == "Currency Dialogs") return Either<string, ScreensEnum>.Right(ScreensEnum.Currency);
      else return Either<string, ScreensEnum>.Left($"Unknown screen name '{name}'");
    }
  }
}
