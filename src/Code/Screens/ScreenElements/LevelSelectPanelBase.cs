/*
 * Shared base for level-select panels: subclasses fill the buttons list, and each button's index
 * doubles as its level number. init stores the world, refresh (run on every enable) binds each
 * button to that world and level, and initMission turns on mission labels for the buttons a
 * mission points at.
 */
#region

using System.Collections.Generic;
using Assets.Code.Endless;
using Assets.Code.Models;
using Assets.Code.Rendering;
using Assets.Code.State;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace Assets.Code.Screens.ScreenElements {
	public abstract class LevelSelectPanelBase : UIBehaviour, IScreenElement {
		protected readonly List<LevelButton> buttons = new List<LevelButton>();
		[SerializeField] private WorldModel world;
		protected readonly Subject<LevelId> _levelButtonClick = new Subject<LevelId>();
		public Observable<LevelId> levelButtonClick { get { return _levelButtonClick; } }

		public void init(WorldModel world) {
			this.world = world;
		}

		/// <summary>
		/// Labels are cleared first, so every label ends off when there is no mission or when the
		/// mission has neither a level nor the CompleteHighestLevel type.
		/// </summary>
		public void initMission(Option<MissionDataWithDesc> missionOpt, PlayerMissions.WorldLevelId highestLevel) {
			// reset labels.
			foreach (var button in buttons) button.setMissionLabelActive(false);

			// Iterating the Option runs the body once when a mission is present and not at all
			// when it is absent.
			foreach (var mission in missionOpt) {
				if (mission.data.missionLevel.isSome || mission.data.type == MissionType.CompleteHighestLevel) {
					for (int i = 0; i < buttons.Count; i++) {
						var isVisible = mission.isMissionForWorldLevel(
							PlayerMissions.WorldLevelId.convertNrToWorldLevelId(world.worldNr, (uint) i), highestLevel
						);
						buttons[i].setMissionLabelActive(isVisible);
					}
				}
			}
		}

		protected override void OnEnable() {
			refresh();
		}

		protected void refresh() {
			for (int i = 0; i < buttons.Count; i++) {
				buttons[i].setWorld(world, new LevelId(i));
			}
		}
	}
}
