/*
 * Lists the mascot animation triggers and parses them from their exact lowercase names, returning
 * none for any other string.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.enums {
  public enum MascotTriggers {
    eyes,
    jump,
    sad,
    scale,
    talk
  }

  public class MascotTriggersParser {
    /// <summary>
    /// The match is exact and case-sensitive, so "jump" gives some(jump) while "Jump" or " jump"
    /// gives none.
    /// </summary>
    public static Option<MascotTriggers> getEnumFromString(string name) {
      if (name == "eyes") return F.some(MascotTriggers.eyes);
      else if (name == "jump") return F.some(MascotTriggers.jump);
      else if (name == "sad") return F.some(MascotTriggers.sad);
      else if (name == "scale") return F.some(MascotTriggers.scale);
      else if (name == "talk") return F.some(MascotTriggers.talk);
      else return F.none<MascotTriggers>();
    }
  }
}
