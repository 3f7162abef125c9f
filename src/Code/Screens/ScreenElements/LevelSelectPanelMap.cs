/*
 * Map variant of the level panel; it only declares a button template and button anchors.
 */
using System.Collections.Generic;
using Assets.Code.Rendering;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
	public class LevelSelectPanelMap : LevelSelectPanelBase, IScreenElement {
		public LevelButton button;
		public List<RectTransform> buttonPositions;
	}
}
