// Start-up legal gate: asks the player's date of birth and consent once (the consent and age gate) and remembers the answer.
using System;
using Assets.Code;

namespace Assets.modules.legal_gates {
  public static class LegalGatesInitProcess {
    // The date of birth given at the gate; default until the gate was answered.
    static PrefVal<DateTime> bornOn => PrefVal.player.dateTime("legal-gates|born-on", default(DateTime));

    public static IRxVal<Option<Age>> age =>
      bornOn.map(d => d == default(DateTime) ? Option<Age>.None : Age.calculate(d, DateTime.Now).rightValue);

    // Completes with the date of birth: the remembered one, or the one the player gives at the gate made by createGate.
    public static Future<DateTime> startConsentAndAgeGate(Fn<ConsentAndAgeGate> createGate, LORVARELAnalytics analytics) {
      var pref = bornOn;
      if (pref.value != default(DateTime)) return Future.successful(pref.value);
      var gate = createGate();
      return gate.ask().map(d => {
        pref.value = d;
        analytics.report(new Answered(Age.calculate(d, DateTime.Now).rightValue));
        UnityEngine.Object.Destroy(gate.gameObject);
        return d;
      });
    }

    class Answered : AnalyticsEvent {
      public Answered(Option<Age> age) : base("consent_and_age_gate", ("age", age.map(a => a.years))) { }
    }
  }
}
