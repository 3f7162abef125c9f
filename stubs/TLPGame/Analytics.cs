// Stand-in for the maker's analytics (Firebase/Flurry/GA/Facebook, geocoder, session data): no server, each reported event is written to the log.
using System;
using System.Collections.Generic;
using System.Linq;

public interface IFirebaseEvent {
  string eventName { get; }
  IDictionary<string, OneOf<string, long, double>> firebaseParams();
}
public interface IFlurryEvent {}
public interface IConvertableToGAEvent { GAEvent toGA(); }
public interface IConvertableToGATimings { IEnumerable<GATiming> toGA(); }

// Also a plain event the library itself reports (consent answers).
public class FirebaseEvent : IFirebaseEvent {
  public enum Trim { MaxLength100 }
  public string eventName { get; }
  readonly IDictionary<string, OneOf<string, long, double>> @params;
  public FirebaseEvent(string eventName, IDictionary<string, OneOf<string, long, double>> @params) {
    this.eventName = eventName;
    this.@params = @params;
  }
  public IDictionary<string, OneOf<string, long, double>> firebaseParams() => @params;
  public static IDictionary<string, OneOf<string, long, double>> createEmptyParams() =>
    new Dictionary<string, OneOf<string, long, double>>();
  public static OneOf<string, long, double> param(long value) => value;
}

public static class FlurryEvent {
  public static IDictionary<string, string> createEmptyParams() => new Dictionary<string, string>();
}

public static class FirebaseParamExts {
  // Firebase takes string params of at most 100 characters.
  public static OneOf<string, long, double> firebaseParam(this string s, FirebaseEvent.Trim trim = FirebaseEvent.Trim.MaxLength100) =>
    s != null && s.Length > 100 ? s.Substring(0, 100) : s;
}

public class GAReferrer {}

public class GAEvent {
  public GAEvent(
    string category, string action = null, string label = null, int? value = null,
    IDictionary<int, string> dimensions = null, IDictionary<int, float> metrics = null,
    Option<GAReferrer> referrer = default
  ) {}
}

public class GATiming {
  public GATiming(string category, string variable, int millis, string label) {}
}

// The analytics stack: writes each event, its name and params, to the log.
public class LORVARELAnalytics {
  readonly ILog log;
  readonly Fn<bool> collectionAllowed;
  public LORVARELAnalytics(ILog log, Fn<bool> collectionAllowed = null) {
    this.log = log;
    this.collectionAllowed = collectionAllowed ?? (() => true);
  }
  public void report(IFirebaseEvent e) {
    var ps = string.Join(", ", e.firebaseParams().Select(kv => $"{kv.Key}={kv.Value}"));
    log.info($"[{GetType().Name}] {e.eventName} {{{ps}}}{(collectionAllowed() ? "" : " (data collection off: not sent)")}");
  }
}

public class LORVARELAnalyticsStackDevel : LORVARELAnalytics {
  public LORVARELAnalyticsStackDevel(Option<LORVARELAnalytics> crunchy, ILog log) : base(log) {}
}

public class LORVARELAnalyticsSettings {
  public static readonly LORVARELAnalyticsSettings instance = new LORVARELAnalyticsSettings();
}

public static class LORVARELGameAnalytics {
  // No advertising id on this platform.
  public static readonly Option<string> androidAdvertisingIdClientInfo = Option<string>.None;

  public static LORVARELAnalytics stack(
    Option<DeviceGeocodingResult> geocoding, Future<Option<string>> experimentName, LORVARELAnalyticsSettings settings,
    ILog log, Fn<CurrentScreenInfo> currentScreen, Option<FacebokAnalytics> facebook, IRxVal<bool> dataCollectionAllowed
  ) => new LORVARELAnalytics(log, () => dataCollectionAllowed.value);

  public static LORVARELAnalytics crunchy(
    Option<DeviceGeocodingResult> geocoding, Future<Option<string>> experimentName, Fn<CurrentScreenInfo> currentScreen
  ) => new LORVARELAnalytics(Log.d);
}

// No data-monetization partner here.
public static class LORVARELGameDataMonetization {
  public static void init(
    bool analyticsConsent, DateTime dateOfBirth, Option<Gender> gender, LORVARELAnalytics analytics,
    Option<string> androidAdvertisingIdClientInfo
  ) {}
}

public class CurrentScreenInfo {
  public CurrentScreenInfo(string screenName, Option<string> context) {}
}

public static class LORVARELSettings {
  public class ConfigurationUrls {
    public readonly string lorvarelGame = "https://config.invalid/lorvarel-game.json";
    public readonly string xpromo = "https://config.invalid/xpromo.json";
  }
  public static readonly ConfigurationUrls configurationUrls = new ConfigurationUrls();
  // Analytics name of the active screen; reset on every game start.
  public static Option<string> currentScreen { get; set; }
}

public class FacebokAnalytics {}

public class FacebookCoreWrapper {
  public static readonly FacebookCoreWrapper instance = new FacebookCoreWrapper();
  public void setIsDebugEnabled(bool enabled) {}
  // Facebook is not available.
  public Option<FacebokAnalytics> activateApp() => Option<FacebokAnalytics>.None;
}

public class DeviceGeocodingResult {
  // ISO country code.
  public readonly string result;
}

public class LORVARELGeocoder {
  public static readonly LORVARELGeocoder instance = new LORVARELGeocoder();
  // No geocoding service: the location is unknown.
  public Future<Option<DeviceGeocodingResult>> geocode() => Future.successful(Option<DeviceGeocodingResult>.None);
}

public class LastSessionData {
  public readonly DateTime lastBootup, lastActivity;
  public LastSessionData(DateTime lastBootup, DateTime lastActivity) {
    this.lastBootup = lastBootup;
    this.lastActivity = lastActivity;
  }
  public static LastSessionData now => new LastSessionData(DateTime.Now, DateTime.Now);
  public LastSessionData withLastBootup(DateTime t) => new LastSessionData(t, lastActivity);
  public LastSessionData withLastActivity(DateTime t) => new LastSessionData(lastBootup, t);
  // Both times as ticks, 8 bytes each.
  public static readonly ISerializedRW<LastSessionData> serializedRW = new RW();
  class RW : ISerializedRW<LastSessionData> {
    public byte[] serialize(LastSessionData a) {
      var res = new byte[16];
      BitConverter.GetBytes(a.lastBootup.Ticks).CopyTo(res, 0);
      BitConverter.GetBytes(a.lastActivity.Ticks).CopyTo(res, 8);
      return res;
    }
    public Option<LastSessionData> deserialize(byte[] bytes) => bytes.Length != 16
      ? Option<LastSessionData>.None
      : new LastSessionData(new DateTime(BitConverter.ToInt64(bytes, 0)), new DateTime(BitConverter.ToInt64(bytes, 8))).some();
  }
  public override string ToString() => $"LastSessionData(lastBootup: {lastBootup:O}, lastActivity: {lastActivity:O})";
}
