// Level trigger that reports an analytics event the first time a body enters it.
using UnityEngine;

namespace Assets.Code.Init {
  public class AnalyticsOnTrigger : MonoBehaviour {
    // Set when the game's services start.
    public static LORVARELAnalytics analytics { get; set; }

    [SerializeField] string eventName;
    bool reported;

    public void OnTriggerEnter2D(Collider2D other) {
      if (reported || analytics == null) return;
      reported = true;
      analytics.report(new Event(eventName));
    }

    class Event : AnalyticsEvent {
      public Event(string name) : base("trigger", ("name", name)) { }
    }
  }
}
