using System;
using UnityEngine;
using WorldLevelId = Assets.Code.Endless.PlayerMissions.WorldLevelId;

namespace Assets.Code.Endless {
  /// <summary>
  /// A mission: its type, a numeric goal (coins, object id, meters or seconds), the reward in
  /// coins, the level it is bound to (if any) and the range of highest unlocked levels in which
  /// it is offered.
  /// </summary>
  [Serializable]
  public class MissionData {
    public MissionType type;
    public int goal;
    public uint reward;
    public WorldLevelId availableFrom, availableTo;
    [SerializeField] bool hasMissionLevel;
    [SerializeField] WorldLevelId _missionLevel;

    public MissionData() {}

    public MissionData(
      MissionType type, int goal, uint reward, Option<WorldLevelId> missionLevel,
      WorldLevelId availableFrom, WorldLevelId availableTo
    ) {
      this.type = type; this.goal = goal; this.reward = reward;
      hasMissionLevel = missionLevel.isSome;
      _missionLevel = missionLevel.getOrElse(default(WorldLevelId));
      this.availableFrom = availableFrom; this.availableTo = availableTo;
    }

    public Option<WorldLevelId> missionLevel => hasMissionLevel ? F.some(_missionLevel) : F.none<WorldLevelId>();

    /// <summary>Offered only while the highest unlocked level lies within its range.</summary>
    public bool inBounds(WorldLevelId topLevelUnlocked) =>
      topLevelUnlocked >= availableFrom && topLevelUnlocked <= availableTo;

    /// <summary>What analytics reports of the current mission.</summary>
    public struct Report {
      public readonly Option<MissionType> type;
      public readonly bool completed;

      public Report(Option<MissionType> type, bool completed) {
        this.type = type;
        this.completed = completed;
      }

      public override string ToString() => type.fold("None", t => t.ToString());
    }

    public static Report fromMissionData(Option<MissionDataWithDesc> mission, bool completed) =>
      new Report(mission.map(m => m.data.type), completed && mission.isSome);

    public override string ToString() =>
      $"{type} goal={goal} reward={reward} level={missionLevel} in [{availableFrom}, {availableTo}]";
  }
}
