/*
 * Binds a toggle to the global data-collection consent setting. The nested Init constructor sets
 * the toggle's initial state from the stored setting and handles its clicks. It asks for
 * confirmation before opting out, opts in at once, and saves each change.
 */
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using com.beltelor.TLPGame.user_consent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Options;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class DataCollectionToggle : ToggleBinding {
    DataCollectionToggle() {}

    public class Init {
      public Init(DataCollectionToggle backing, LazyVal<DialogFactory> dialogFactory) {
        var setting = GlobalConsent.dataCollectionAllowedGlobal;

        // The toggle does not subscribe to the setting, so it shows later changes only when
        // doStuff runs.
        backing.setEnabled(setting.value);

        backing.uiClick.subscribe(
          backing.gameObject,
          _ => {
            // Turning collection off needs a confirmed question dialog, and answering No leaves
            // both the setting and the toggle unchanged.
            if (setting.value) {

              var future = dialogFactory.strict.createQuestion(
                "Are you sure you want to opt-out of data collection?\n\nYou will get less relevant advertisments which may affect your experience.",
                "Yes", "No", new Vector2(950, 300)
              );

              future.onComplete(yes => {
                if (yes) {
                  doStuff(false);
                  dialogFactory.strict.createShortInfo(
                    "Opt-out successful.\n\nPlease restart the game for it to fully take effect.", "Close",
                    ModalDialog.ButtonColor.ORANGE, 400f, null
                  );
                }
              });

            } else {
              doStuff(true);
            }
          }
        );

        // Sets and saves the setting, then updates the toggle, so the stored value and the visual
        // state change together.
        void doStuff(bool enabled) {
          setting.value = enabled;
          setting.save();
          if (Log.d.isDebug()) Log.d.debug($"{nameof(DataCollectionToggle)} clicked, enabled = {enabled}", backing);
          backing.setEnabled(enabled);
        }
      }
    }
  }
}
