// Analytics event: days since the first boot and since the last one.
using System;

namespace Assets.Code.Init {
  public class AE_Retention : AnalyticsEvent {
    public AE_Retention(DateTime firstBootUp, Option<DateTime> lastBootup) : base(
      "retention", ("days_since_first", (int) (DateTime.Now - firstBootUp).TotalDays),
      ("days_since_last", lastBootup.map(d => (int) (DateTime.Now - d).TotalDays))
    ) { }
  }
}
