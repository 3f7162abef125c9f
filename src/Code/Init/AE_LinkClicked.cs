// Analytics event: a link was opened.
namespace Assets.Code.Init {
  public class AE_LinkClicked : AnalyticsEvent {
    public AE_LinkClicked(string url) : base("link_clicked", ("url", url)) { }
  }
}
