/*
 * Mirrors fuel in a block bar. The maximum is set once from the model, and each currentFuel value
 * fills the bar and shows the refill button only while fuel is below maximum.
 */
using Assets.Code.Models;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
	class WorldFuel : MonoBehaviour, IAdvancedScreenElement {
		public BlockBar bar;
		public GameObject refillButton;

		public void initAdvanced(AdvancedGameModel model) {
			bar.maxActions = (uint) model.maxFuel;
			model.currentFuel.subscribe(gameObject, f => {
				bar.activeActions = f;
				refillButton.SetActive(f < model.maxFuel);
			});
		}
	}
}
