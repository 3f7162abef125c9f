using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code {
  /// <summary>Player settings, kept in player prefs.</summary>
  public static class Settings {
    public static readonly IRxRef<bool>
      soundsEnabled = PrefVal.player.boolean("settings|sounds", true),
      musicEnabled = PrefVal.player.boolean("settings|music", true),
      accelerometerControls = PrefVal.player.boolean("settings|accelerometer", false);
  }
}
