/*
 * Connects the settings screen's buttons to analytics, billing and the screen event stream. The
 * restore purchases button is offered only on Android, and only after the billing check reports
 * support. Each `init` call also clears the redeem field and hides its line.
 */
using Assets.Code.Init;
using Assets.Code.Screens.Events;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;

namespace Assets.Code.Screens {
  public class SettingsScreen : Screen {
    [UnityEngine.SerializeField, NotNull] UIClickForwarder restorePurchases;
    [UnityEngine.SerializeField, NotNull] UIClickForwarder close;
    [UnityEngine.SerializeField, NotNull] UIClickForwarder about;
    [UnityEngine.SerializeField] UnityEngine.GameObject redeemCodeLine;
    public UnityEngine.UI.InputField redeemField;

    public void init(ITLPIAB iab) {
      // The button stays hidden on other platforms, and also when the billing result comes back
      // empty.
      restorePurchases.gameObject.SetActive(false);
      if (AppUtils.targetPlatform == AppTargetPlatform.Android) {
        iab.billingSupported.onComplete(iabOpt => {
          // Looping over the option runs zero or one times, so the click handler is attached only
          // when billing is supported.
          foreach (var supportedIab in iabOpt) {
            restorePurchases.onClick.subscribe(gameObject, _ => {
              analytics.report(new AE_UIButtonClick("Restore purchases"));
              supportedIab.restorePurchases();
            });
          }
          restorePurchases.gameObject.SetActive(iabOpt.isSome);
        });
      }
      // Close sends a back event and about sends an about-click event, both to this screen's event
      // stream.
      close.onClick.subscribe(gameObject, _ => eventStream.push(ScreenEventBackClicked.once));
      about.onClick.subscribe(gameObject, _ => eventStream.push(ScreenEventAboutButtonClick.instance));
      // Resets the redeem input on every init, so an earlier entry does not carry over.
      redeemField.text = "";
      redeemCodeLine.gameObject.SetActive(false);
    }
  }
}
