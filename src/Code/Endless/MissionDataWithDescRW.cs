/*
 * Turns a picked mission into bytes and back, writing the fields in one fixed order that
 * deserialize reads in the same order. Bad input yields none instead of throwing.
 */
using System;
using System.IO;
using WorldLevelId = Assets.Code.Endless.PlayerMissions.WorldLevelId;

namespace Assets.Code.Endless {
  /// <summary>Writes a picked mission as bytes: type, goal, reward, range, level and text.</summary>
  public class MissionDataWithDescRW : ISerializedRW<MissionDataWithDesc> {
    public byte[] serialize(MissionDataWithDesc a) {
      var ms = new MemoryStream();
      var w = new BinaryWriter(ms);
      var d = a.data;
      w.Write((int) d.type); w.Write(d.goal); w.Write(d.reward);
      w.Write(d.availableFrom.serialize()); w.Write(d.availableTo.serialize());
      w.Write(d.missionLevel.isSome);
      // The level is written even when absent, so every record keeps the same layout; the flag
      // above decides whether it is used.
      w.Write(d.missionLevel.getOrElse(default(WorldLevelId)).serialize());
      w.Write(a.description);
      w.Flush();
      return ms.ToArray();
    }

    public Option<MissionDataWithDesc> deserialize(byte[] bytes) {
      try {
        var r = new BinaryReader(new MemoryStream(bytes));
        var type = (MissionType) r.ReadInt32();
        // A type code not named in MissionType gives none.
        if (!Enum.IsDefined(typeof(MissionType), type)) return F.none<MissionDataWithDesc>();
        var goal = r.ReadInt32();
        var reward = r.ReadUInt32();
        // Each id is read as 8 bytes; .get throws when they don't parse, and the catch turns that
        // into none.
        var from = WorldLevelId.deserialize(r.ReadBytes(8)).value.get;
        var to = WorldLevelId.deserialize(r.ReadBytes(8)).value.get;
        var hasLevel = r.ReadBoolean();
        var level = WorldLevelId.deserialize(r.ReadBytes(8)).value.get;
        var data = new MissionData(
          type, goal, reward, hasLevel ? F.some(level) : F.none<WorldLevelId>(), from, to
        );
        return F.some(new MissionDataWithDesc(data, r.ReadString()));
      }
      catch (Exception) {
        // Truncated or malformed bytes end here.
        return F.none<MissionDataWithDesc>();
      }
    }
  }
}
