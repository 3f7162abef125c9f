/*
 * Writes each totalStars value from the world model into a text label as a decimal number.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements
{
	class WorldTotalStars : MonoBehaviour, IScreenElement
	{
		public Text text;

		public void init(WorldModel world) {
			world.totalStars.subscribe(gameObject, (num) => { text.text = num.ToString(); });
		}
	}
}
