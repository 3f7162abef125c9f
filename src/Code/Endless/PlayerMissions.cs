/*
 * Chooses, stores and clears the player's current mission. currentMission returns the mission
 * saved in player prefs or, when none is saved, takes the next usable funnel entry and otherwise a
 * random pool mission, then saves whichever it picked. resetMission clears the saved mission and
 * remembers its type so the random pick can avoid repeating it. init must supply world names
 * before a description is built. WorldLevelId is an ordered world/level pair with byte-array and
 * network serialization.
 */
using System.Linq;
using AdvancedInspector;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using UnityEngine;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using UnityEngine.Networking;

namespace Assets.Code.Endless {
  [System.Serializable]
  public class PlayerMissions {

    [System.Serializable]
    public struct WorldLevelId : System.IComparable<WorldLevelId>, System.IEquatable<WorldLevelId> {
      public uint worldNr;
      public uint levelNr;

      public WorldLevelId(uint worldNr, uint levelNr) {
        this.levelNr = levelNr;
        this.worldNr = worldNr;
      }

      /// <summary>
      /// Adds one to the level, so a zero-based level index becomes levelNr: (2, 0) gives 2-1.
      /// </summary>
      public static WorldLevelId convertNrToWorldLevelId(uint worldNr, uint levelId) {
        return new WorldLevelId(worldNr, levelId + 1);
      }

      /// <summary>
      /// Produces 8 bytes, worldNr then levelNr, each in BitConverter's platform byte order;
      /// deserialize reads them back from offsets 0 and 4.
      /// </summary>
      public System.Byte[] serialize() => System.BitConverter.GetBytes(worldNr).concat(System.BitConverter.GetBytes(levelNr));

      /// <summary>
      /// An array too short for two uints makes BitConverter throw, which doTry turns into a failed
      /// Try instead of propagating.
      /// </summary>
      public static Try<WorldLevelId> deserialize(System.Byte[] bytes)
        => F.doTry(() => new WorldLevelId(System.BitConverter.ToUInt32(bytes, 0), System.BitConverter.ToUInt32(bytes, 4)));

      internal void serialize(NetworkWriter w) {
        w.Write(worldNr);
        w.Write(levelNr);
      }

      internal static WorldLevelId deserialize(NetworkReader r) => new WorldLevelId(r.ReadUInt32(), r.ReadUInt32());

      public bool Equals(WorldLevelId other) {
        return worldNr == other.worldNr && levelNr == other.levelNr;
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is WorldLevelId && Equals((WorldLevelId)obj);
      }

      /// <summary>
      /// Example: 1-2 hashes to 397 ^ 2 = 399.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          return ((int)worldNr * 397) ^ (int)levelNr;
        }
      }

      /// <summary>
      /// World decides first and level only breaks ties, so 1-9 sorts before 2-1.
      /// </summary>
      public int CompareTo(WorldLevelId other) {
        var wr = worldNr.CompareTo(other.worldNr);
        return wr != 0 ? wr : levelNr.CompareTo(other.levelNr);
      }

      public static bool operator <(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) < 0;
      }
      public static bool operator >(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) > 0;
      }
      public static bool operator <=(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) <= 0;
      }
      public static bool operator >=(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) >= 0;
      }
      public static bool operator ==(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) == 0;
      }
      public static bool operator !=(WorldLevelId lhs, WorldLevelId rhs) {
        return lhs.CompareTo(rhs) != 0;
      }

      public override string ToString() {
        return $"{worldNr}-{levelNr}";
      }
    }

    /// <summary>
    /// Funnel entries are used strictly in order, tracked by a persisted counter in DrasatorPrefs.
    /// </summary>
    [SerializeField] MissionDataEditor[] missionFunnel;
    [SerializeField] MissionDataEditor[] missions;

    /// <summary>
    /// Indexed by worldNr - 1 when building descriptions.
    /// </summary>
    string[] worldNames;

    [Inspect]
    void printMissions() {
      Debug.Log(missions.Select(m => m.ToString()).mkString("\n"));
    }

    public void init(string[] worldNames) {
      this.worldNames = worldNames;
    }

    /// <summary>
    /// A missing mission is written as -1; on read, any string that is not a defined MissionType
    /// code, -1 included, becomes none.
    /// </summary>
    readonly LazyVal<PrefVal<Option<MissionType>>> _lastMissionType = F.lazy(() => PrefVal.player.custom(
      "last_mission", F.none<MissionType>(), missionOpt => missionOpt.fold(-1, (MissionType mission) => (int)mission).ToString(),
      j => j.parseInt().rightValue.flatMap(code => System.Enum.IsDefined(typeof(MissionType), code) ? ((MissionType)code).some() : F.none<MissionType>()).some()
    ));

    PrefVal<Option<MissionType>> lastMissionType => _lastMissionType.strict;

    readonly LazyVal<PrefVal<Option<MissionDataWithDesc>>> _currentMission = F.lazy(() =>
      PrefVal.player.opt<MissionDataWithDesc>("current_mission", F.none<MissionDataWithDesc>(), new MissionDataWithDescRW())
    );

    /// <summary>
    /// If nothing is saved, the new pick is stored before returning; a none pick is stored too, so
    /// the next call tries again.
    /// </summary>
    public Option<MissionDataWithDesc> currentMission(WorldLevelId topLevelUnlocked) {
      var currentMission = _currentMission.strict.value;
      if (currentMission.isNone) {
        var funnelMatch = nextFunnelMission(topLevelUnlocked);
        var mission = funnelMatch || randomMission(topLevelUnlocked);
        if (Log.d.isInfo()) Log.d.info($"_currentMission.value {_currentMission.strict.value} , mission {mission}");
        _currentMission.strict.value = mission;
        return mission;
      }
      return currentMission;
    }

    public void resetMission() {
      // Runs at most once, only when a mission is saved.
      foreach (var mission in _currentMission.strict.value) {
        lastMissionType.value = mission.data.type.some();
      }
      _currentMission.strict.value = F.none<MissionDataWithDesc>();
    }

    Option<MissionDataWithDesc> nextFunnelMission(WorldLevelId topLevelUnlocked) {
      // The counter is incremented before the checks, so entries skipped here are consumed for
      // good.
      while (missionFunnel.Length > DrasatorPrefs.instance.missionFunnelMissionsCompleted.value) {
        var mission = missionFunnel[DrasatorPrefs.instance.missionFunnelMissionsCompleted.value++];
        if (!mission.data.inBounds(topLevelUnlocked)) continue;
        // Such entries fit only in world 1 at the level equal to the incremented counter: the
        // entry at index 2 needs top level 1-3.
        if (mission.data.type == MissionType.CompleteHighestLevel) {
          if (topLevelUnlocked.worldNr != 1) continue;
          if (topLevelUnlocked.levelNr != DrasatorPrefs.instance.missionFunnelMissionsCompleted.value) continue;
        }
        return missionDataWithDesc(topLevelUnlocked, mission).some();
      }
      return F.none<MissionDataWithDesc>();
    }

    Option<MissionDataWithDesc> randomMission(WorldLevelId topLevelUnlocked) {
      // Keeps enabled, in-bounds missions, drops CompleteLevel4 while the top level is the endless
      // level, and requires any fixed missionLevel to be already reached.
      var possibleMissions = missions.Where(mission =>
        mission.isEnabled &&
        mission.data.inBounds(topLevelUnlocked) &&
        (mission.data.type != MissionType.CompleteLevel4 || topLevelUnlocked.levelNr != EndlessLevel.ENDLESS_LVL) &&
        mission.data.missionLevel.fold(true, lvl => topLevelUnlocked >= lvl)
      ).ToList();
      var missionTypes =
        possibleMissions
          .Select(m => m.data.type).Distinct()
          .mapVal(types => {
            // With one or no distinct types the last type may repeat; otherwise it is removed.
            if (types.Count() <= 1) return types;

            foreach (var lastMissionType in this.lastMissionType.value) {
              return types.ToList().Where(t => t != lastMissionType);
            }
            return types;
          });
      // An empty type list yields none, so the loop below is skipped and none is returned.
      var type = missionTypes.ToArray().random();

      foreach (MissionType t in type) {
        var picked = possibleMissions.Where(m => m.data.type == t).ToArray().random();
        return picked.map(mission => missionDataWithDesc(topLevelUnlocked, mission));
      }
      return F.none<MissionDataWithDesc>();
    }

    MissionDataWithDesc missionDataWithDesc(WorldLevelId topLevelUnlocked, MissionDataEditor mission) {
      var desc = "";
      // CompleteHighestLevel describes the top unlocked level, other types their own missionLevel,
      // and missions without one get an empty description.
      if (mission.data.type == MissionType.CompleteHighestLevel) desc = getAddedDescription(topLevelUnlocked);
      else foreach (var lvl in mission.data.missionLevel) desc = getAddedDescription(lvl);
      return new MissionDataWithDesc(mission, desc);
    }

    string getAddedDescription(WorldLevelId levelId) {
      // worldNr is one-based; a world with no name at that index gives an empty description.
      foreach (var world in worldNames.get((int)levelId.worldNr - 1)) {
        return $" {world} Level {levelId.levelNr}";
      }
      return "";
    }

  }
}
