// Stand-in for the maker's user-consent and age gates: the questions go through plain UI (Text, InputField, UIClickForwarder buttons) the player answers; nothing is assumed given.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public enum Gender {}

public readonly struct Age {
  public readonly int years;
  public Age(int years) { this.years = years; }
  public static Either<string, Age> calculate(DateTime bornOn, DateTime now) {
    if (bornOn > now) return Either<string, Age>.Left($"Birth date {bornOn:yyyy-MM-dd} is in the future");
    var years = now.Year - bornOn.Year;
    if (now < bornOn.AddYears(years)) years--;
    return Either<string, Age>.Right(new Age(years));
  }
  public override string ToString() => $"Age({years})";
}

// Asks the date of birth (typed as YYYY-MM-DD) and the consent to the terms (accept button).
public class ConsentAndAgeGate : MonoBehaviour {
  [Serializable] public class Prefab { public ConsentAndAgeGate prefab; }

  public Text question;
  public InputField birthDate;
  public UIClickForwarder accept;

  // Completes with the date of birth once the accept button is clicked with a valid date; the gate then hides.
  public Future<DateTime> ask() {
    gameObject.SetActive(true);
    question.text = "Please enter your date of birth (YYYY-MM-DD) and accept our Terms of Use and Privacy Policy.";
    var done = false;
    return Future.async<DateTime>(p => accept.onClick.subscribe(gameObject, _ => {
      if (done) return;
      if (DateTime.TryParseExact(birthDate.text?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var born)) {
        done = true;
        gameObject.SetActive(false);
        p.complete(born);
      }
      else question.text = "Please enter a valid date of birth as YYYY-MM-DD.";
    }));
  }
}

// The global data-collection law: the player may opt out at any time.
public class GlobalConsent {
  public readonly bool canConsent;
  public GlobalConsent(bool canConsent) { this.canConsent = canConsent; }

  static PrefVal<bool> _allowed;
  // One value per boot (DataCollectionConsent re-reads it), shared by the consent and the settings toggle.
  public static PrefVal<bool> dataCollectionAllowedGlobal =>
    _allowed ?? (_allowed = PrefVal.player.boolean("data-collection-allowed-global", true));
  internal static void reload() => _allowed = null;
}

// The GDPR law: data is collected only after the player said yes in the GDPR gate.
public class GDPRConsent {
  public readonly bool canConsent, needsGDPRConsent;
  public GDPRConsent(bool canConsent, bool needsGDPRConsent) {
    this.canConsent = canConsent;
    this.needsGDPRConsent = needsGDPRConsent;
  }

  static PrefVal<int> _answer;
  // The stored answer: -1 until the player answered, then 1 (yes) or 0 (no). One value per boot, as GlobalConsent's.
  internal static PrefVal<int> answer => _answer ?? (_answer = PrefVal.player.integer("gdpr-consent", -1));
  internal static void reload() => _answer = null;

  // Shows the GDPR question on the binding; completes with the answer, stores it and hides the binding.
  public static Future<bool> startGDPRGate(GDPRConsentBinding binding, Option<LORVARELAnalytics> analytics) {
    binding.gameObject.SetActive(true);
    binding.text.text =
      "We and our partners use your data to personalise ads and measure how the game is used. Do you agree?";
    var done = false;
    return Future.async<bool>(p => {
      void answered(bool yes) {
        if (done) return;
        done = true;
        answer.value = yes ? 1 : 0;
        foreach (var a in analytics)
          a.report(new FirebaseEvent("gdpr_consent", FirebaseEvent.createEmptyParams().addAnd("agreed", yes.ToString().firebaseParam())));
        binding.gameObject.SetActive(false);
        p.complete(yes);
      }
      binding.accept.onClick.subscribe(binding.gameObject, _ => answered(true));
      binding.decline.onClick.subscribe(binding.gameObject, _ => answered(false));
    });
  }
}

public class GDPRConsentBinding : MonoBehaviour {
  [Serializable] public class GDPRConsentBindingPrefab { public GDPRConsentBinding prefab; }
  public Text text;
  public UIClickForwarder accept, decline;
}

namespace com.beltelor.LORVARELGame.user_consent {
  // Which data laws apply to this player and what they allow. Location unknown (no geocoder) counts as under the GDPR.
  public class DataCollectionConsent {
    const string GDPR_COUNTRIES = "AT BE BG CY CZ DE DK EE ES FI FR GB GR HR HU IE IS IT LI LT LU LV MT NL NO PL PT RO SE SI SK";
    readonly Option<string> country;
    Option<Age> age;
    readonly IRxRef<bool> allowed = RxRef.a(false);

    public DataCollectionConsent(Option<string> country, Option<Age> age) {
      this.country = country;
      this.age = age;
      GlobalConsent.reload();
      GDPRConsent.reload();
      GDPRConsent.answer.subscribe(NeverDisposeDisposableTracker.instance, _ => refresh());
      GlobalConsent.dataCollectionAllowedGlobal.subscribe(NeverDisposeDisposableTracker.instance, _ => refresh());
    }

    bool gdprApplies => !country.exists(c => Array.IndexOf(GDPR_COUNTRIES.Split(' '), c.ToUpperInvariant()) < 0);
    bool olderThan(int years) => age.fold(true, a => a.years >= years);

    public Option<GDPRConsent> asGDPR => gdprApplies
      ? new GDPRConsent(olderThan(16), olderThan(16) && GDPRConsent.answer.value < 0).some()
      : Option<GDPRConsent>.None;
    public Option<GlobalConsent> asGlobal => new GlobalConsent(olderThan(13)).some();

    public IRxVal<bool> analyticsDataCollectionAllowed => allowed;
    public IRxVal<bool> dataMonetizationAllowed => allowed;
    public IRxVal<bool> adTargetingDataCollectionAllowed => allowed;

    public void setAge(DateTime bornOn) {
      age = Age.calculate(bornOn, DateTime.Now).rightValue;
      refresh();
    }

    void refresh() => allowed.value =
      GlobalConsent.dataCollectionAllowedGlobal.value && olderThan(13)
      && (!gdprApplies || olderThan(16) && GDPRConsent.answer.value == 1);
  }
}
