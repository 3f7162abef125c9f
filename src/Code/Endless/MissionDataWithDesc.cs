using WorldLevelId = Assets.Code.Endless.PlayerMissions.WorldLevelId;

namespace Assets.Code.Endless {
  /// <summary>A picked mission with its full text, e.g. "Win" + " World 1 Level 3".</summary>
  public class MissionDataWithDesc {
    public readonly MissionData data;
    public readonly string description;

    public MissionDataWithDesc(MissionDataEditor editor, string desc)
      : this(editor.data, editor.description + desc) {}

    public MissionDataWithDesc(MissionData data, string description) {
      this.data = data;
      this.description = description;
    }

    /// <summary>
    /// A mission bound to a level counts on that level; "complete the highest level" counts on the
    /// highest unlocked level; the others count anywhere.
    /// </summary>
    public bool isMissionForWorldLevel(WorldLevelId current, WorldLevelId highest) =>
      data.missionLevel.fold(
        data.type != MissionType.CompleteHighestLevel || current == highest,
        level => level == current
      );

    /// <summary>worldNr is 1-based.</summary>
    public bool isMissionForWorld(uint worldNr, WorldLevelId highest) =>
      data.missionLevel.fold(
        data.type == MissionType.CompleteHighestLevel && highest.worldNr == worldNr,
        level => level.worldNr == worldNr
      );

    public override string ToString() => $"{description} ({data})";
  }
}
