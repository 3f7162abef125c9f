/*
 * Records how long one loader stage took, plus the running total, and turns that record into the
 * payload each analytics backend expects: a Google Analytics event, a pair of Google Analytics
 * timings, Firebase parameters and Flurry parameters. All four share the same event name and carry
 * the stage name as label or parameter.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Init {
  /**
   * One stage of the loader.
   */
  [PublicAPI]
  public class AE_Loader_StageTiming : IConvertableToGAEvent, IConvertableToGATimings, IFirebaseEvent, IFlurryEvent {
    public readonly string stageName;
    public readonly Duration elapsedStage;
    public readonly Duration elapsedTotal;

    /// <summary>
    /// Fixed for every stage, so the backends separate stages by the stage name, not by the event
    /// name.
    /// </summary>
    public string eventName { get { return "loader_timing"; } }

    public AE_Loader_StageTiming(string stageName, Duration elapsedStage, Duration elapsedTotal) {
      this.stageName = stageName;
      this.elapsedStage = elapsedStage;
      this.elapsedTotal = elapsedTotal;
    }

    GAEvent IConvertableToGAEvent.toGA() {
      return new GAEvent(eventName, null, stageName, null, null, null, Option<GAReferrer>.None);
    }

    /// <summary>
    /// Two timings under one category, told apart by the variable "total" or "stage", so both
    /// durations can be compared for the same stage label.
    /// </summary>
    IEnumerable<GATiming> IConvertableToGATimings.toGA() {
      return new[] {
        new GATiming(eventName, "total", elapsedTotal.millis, stageName),
        new GATiming(eventName, "stage", elapsedStage.millis, stageName)
      };
    }

    /// <summary>
    /// The stage name is trimmed to the 100-character limit, and millis are cast to long for the
    /// long slot of the parameter union.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams().addAnd(
        "stage_name",     stageName.firebaseParam(FirebaseEvent.Trim.MaxLength100)
      ).addAnd(
        "elapsed_stage",  FirebaseEvent.param((long) elapsedStage.millis)
      ).addAnd(
        "elapsed_total",  FirebaseEvent.param((long) elapsedTotal.millis)
      );
    }

    /// <summary>
    /// Unlike the Firebase version, the stage name goes in untrimmed and the durations are sent as
    /// strings.
    /// </summary>
    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams().addAnd(
        "stage_name",     stageName
      ).addAnd(
      "elapsed_stage",  elapsedStage.millis.ToString()
      ).addAnd(
      "elapsed_total",  elapsedTotal.millis.ToString()
      );
    }
  }
}
