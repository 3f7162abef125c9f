// Analytics helpers: the device id and the moment the player leaves the app.
using UnityEngine;

namespace Assets.Code.Init {
  public static class DrasatorAnalytics {
    public static string androidID => SystemInfo.deviceUniqueIdentifier;

    // One stream per boot: a new boot (a new DrasatorPrefs instance) drops the last boot's subscribers.
    static Subject<Unit> abandoned;
    static DrasatorPrefs abandonedFor;
    static Subject<Unit> subject {
      get {
        if (abandonedFor != DrasatorPrefs.instance) { abandonedFor = DrasatorPrefs.instance; abandoned = new Subject<Unit>(); }
        return abandoned;
      }
    }
    public static IObservable<Unit> onAppAbandoned => subject;

    // Main tells when the app goes to the background.
    public static void appAbandoned() => subject.push(F.unit);
  }
}
