using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code {
  /// <summary>Player settings, kept in player prefs.</summary>
  public static class Settings {
    public static IRxRef<bool> soundsEnabled { get; private set; }
    public static IRxRef<bool> musicEnabled { get; private set; }
    public static IRxRef<bool> accelerometerControls { get; private set; }

    static Settings() => init();

    /// <summary>Read from the player prefs at each game start (DrasatorPrefs.init).</summary>
    public static void init() {
      soundsEnabled = PrefVal.player.boolean("settings|sounds", true);
      musicEnabled = PrefVal.player.boolean("settings|music", true);
      accelerometerControls = PrefVal.player.boolean("settings|accelerometer", false);
    }
  }
}
