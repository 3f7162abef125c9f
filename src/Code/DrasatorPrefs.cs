using com.tinylabproductions.TLPLib.Data;

namespace Assets.Code {
  /// <summary>Session and player counters kept in player prefs.</summary>
  public class DrasatorPrefs {
    /// <summary>0: the LORVAREL config is set up while loading, not at a later level load.</summary>
    public static int initLORVARELConfigAtNthLevelLoad = 0;

    static DrasatorPrefs _instance;
    public static DrasatorPrefs instance => _instance ?? (_instance = new DrasatorPrefs());

    /// <summary>Called once per game start: counts the session and reads the settings.</summary>
    public static void init() {
      Settings.init();
      _instance = new DrasatorPrefs();
      _instance.sessions.value++;
    }

    readonly PrefVal<int> sessions = PrefVal.player.integer("drasator|sessions", 0);
    readonly PrefVal<int> races = PrefVal.player.integer("drasator|races", 0);
    readonly PrefVal<bool> payingUser = PrefVal.player.boolean("drasator|paying-user", false);
    readonly PrefVal<bool> homeExited = PrefVal.player.boolean("drasator|home-exited", false);
    public readonly PrefVal<int> missionFunnelMissionsCompleted =
      PrefVal.player.integer("drasator|mission-funnel-completed", 0);

    public int sessionNumber => sessions.value;
    public bool isFirstSession => sessions.value <= 1;
    public bool isPayingUser => payingUser.value;
    public int racesSinceInstallation => races.value;
    public bool isFirstHome => !homeExited.value;

    public void newRace() => races.value++;
    public void userMadeAnIAP() => payingUser.value = true;
    public void firstHomeExited() => homeExited.value = true;
  }
}
