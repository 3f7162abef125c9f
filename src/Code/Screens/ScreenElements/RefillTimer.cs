/*
 * Shows a countdown to the next fuel refill. Enabling clears the text, ticks at once, then ticks
 * every second. Each tick writes the prefixed minutes:seconds while fuel is below maximum and
 * clears the text otherwise.
 */
#region

using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.ScreenElements {
	class RefillTimer : MonoBehaviour, IAdvancedScreenElement, IMB_OnEnable {
		public string prefix;
		public Text timer;

		private AdvancedGameModel model;
		public void initAdvanced(AdvancedGameModel model) {
			this.model = model;
		}

		bool tick() {
			if (model == null) {
				return true;
			}
			if (model.currentFuel.value < model.maxFuel) {
				timer.gameObject.SetActive(true);
				var time = model.timeTillRefill();
				// Seconds are zero-padded: 3 min 7 s gives the prefix followed by 3:07.
				timer.text = string.Format("{0}{1}:{2:D2}", prefix, time.Minutes, time.Seconds);
			}
			else {
				timer.text = "";
			}

			return true;
		}

		public void OnEnable() {
			timer.text = "";
			tick();
			ASync.EveryXSeconds(1, this, tick);
		}
	}
}
