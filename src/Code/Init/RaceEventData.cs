// Data of the race that race analytics events describe.
using System.Linq;

namespace Assets.Code.Init {
  public class RaceEventData {
    public readonly string worldTitle, carTitle;
    public readonly int levelNumber;
    public readonly bool isMissionLevel;

    public RaceEventData(string worldTitle, int levelNumber, bool isMissionLevel, string carTitle) {
      this.worldTitle = worldTitle;
      this.levelNumber = levelNumber;
      this.isMissionLevel = isMissionLevel;
      this.carTitle = carTitle;
    }

    // This race's values followed by an event's own.
    public (string, object)[] with(params (string, object)[] more) => new (string, object)[] {
      ("world", worldTitle), ("level", levelNumber), ("mission_level", isMissionLevel), ("car", carTitle)
    }.Concat(more).ToArray();
  }
}
