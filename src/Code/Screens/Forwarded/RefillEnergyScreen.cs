/*
 * Turns clicks on the gas refill panel's four buttons into events on the screen's event stream.
 * Close sends the cached single-step back event. Free refill, buy and watch video each push a new
 * ScreenEventRefillClicked carrying the matching mode. All four subscriptions are set up in init
 * and take this screen's GameObject.
 */
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code.Screens.Forwarded {
  public class RefillEnergyScreen : Screen {
    public GasRefillPanelBinding gasRefillPanel;
    protected override void init() {
      gasRefillPanel.closeButton.uiClick()
        .subscribe(
          gameObject, _ => eventStream.push(ScreenEventBackClicked.once)
        );
      gasRefillPanel.freeRefill.uiClick()
        .subscribe(
          gameObject, _ => eventStream.push(
            new ScreenEventRefillClicked(
              ScreenEventRefillClicked.Mode.Free
            )
          )
        );
      gasRefillPanel.buyRefill.uiClick()
        .subscribe(
          gameObject, _ => eventStream.push(
            new ScreenEventRefillClicked(
              ScreenEventRefillClicked.Mode.Buy
            )
          )
        );
      gasRefillPanel.watchVideo.uiClick()
        .subscribe(
          gameObject, _ => eventStream.push(
            new ScreenEventRefillClicked(
              ScreenEventRefillClicked.Mode.WatchAd
            )
          )
        );
    }
  }
}
