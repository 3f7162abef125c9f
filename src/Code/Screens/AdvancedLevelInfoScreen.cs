/*
 * Shows a level's achievement count and completed-achievement count, and lets the player switch
 * between tilt and button controls. Clicking either control object flips the shared
 * Settings.accelerometerControls flag. The subscription to that flag shows exactly one of the two
 * objects.
 */
using Assets.Code.Models;
using Rackspace.Collections.Immutable;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
	public class AdvancedLevelInfoScreen : Screen {
		/// <summary>
		/// This screen is kept out of the screen history.
		/// </summary>
		public override bool recordInHistory { get { return false; } }

		public GameObject controlsTilt, controlsButtons;
		public Text achevmenText, starsText;

		protected override void init() {
			controlsTilt.uiClick().subscribe(gameObject, changeControls);
			controlsButtons.uiClick().subscribe(gameObject, changeControls);

			Settings.accelerometerControls.subscribe(gameObject, accel =>
			{
				// When accel is true the tilt object shows and the buttons object hides, and the
				// reverse when it is false.
				controlsTilt.SetActive(accel);
				controlsButtons.SetActive(!accel);
			});
		}

		public AdvancedLevelInfoScreen refresh(LevelId levelId) {
			// Reads the current selected world, then fills both labels; returning this lets
			// callers chain the call.
			var world = selectedWorld.value;
			var levelAchievments = world.binding.getAchievements(levelId);
			var completedAchievements = world.getCompletedAchievements(levelId);

			achevmenText.text = levelAchievments.ToString();
			starsText.text = completedAchievements.ToString();

			return this;
		}

		private static void changeControls(Unit a) {
			// Inverting the flag triggers the subscription set up in init, which swaps which
			// control object is visible.
			Settings.accelerometerControls.value = !Settings.accelerometerControls.value;
		}
	}
}
