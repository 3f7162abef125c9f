/*
 * Shows and hides map fog blocks based on the completed-level count. Each value from
 * levelsCompleted activates every block whose inclusive minLevel–maxLevel range holds it,
 * deactivates the others and resizes the scroll content.
 */
using System;
using Assets.Code.Models;
using Assets.Code.Models.Variables;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
	class AdvancedMapFog : MonoBehaviour, IScreenElement {

		[Serializable]
		internal class FogBlockData
		{
			public GameObject go;
			public int minLevel;
			public int maxLevel;
			public int scrollWidth;
		}
		public FogBlockData[] blockDatas;
		public RectTransform scrollContent;

		public void init(WorldModel world) {
			world.levelsCompleted.subscribe(gameObject, (level) => {
				foreach (var data in blockDatas) {
					var enable = level >= data.minLevel && level <= data.maxLevel;
					if (data.go) data.go.SetActive(enable);
					if (enable) {
						// If ranges overlap, the last matching entry in blockDatas decides the
						// width.
						scrollContent.sizeDelta = new Vector2(data.scrollWidth, scrollContent.sizeDelta.y);
					}
				}
			});
		}
	}
}
