/*
 * Wraps a world and exposes its completed-level count as a level id; converting to WorldLevelId
 * adds one, so a world with 3 completed levels yields level 4.
 */
using com.beltelor.LORVARELLib.Functional;
using Assets.Code.Endless;
using static Assets.Code.Endless.PlayerMissions;

namespace Assets.Code.Models {
  public struct HighestWorldLevelUnlocked {
    public readonly WorldModel world;

    public LevelId level {
      get { return new LevelId(world.levelsCompleted.value); }
    }

    public HighestWorldLevelUnlocked(WorldModel world) {
      this.world = world;
    }

    public static implicit operator WorldLevelId(HighestWorldLevelUnlocked d) =>
      new WorldLevelId(d.world.worldNr, (uint)(d.level.value + 1));
  }
}
