// Link to the partner video service Voot: opens it and reports the link.
using Assets.Code.Init;
using UnityEngine;

namespace Assets.Code.Screens {
  public static class VootView {
    const string url = "https://www.voot.com/";

    public static void show(LORVARELAnalytics analytics) {
      Application.OpenURL(url);
      analytics.report(new AE_LinkClicked(url));
    }
  }
}
