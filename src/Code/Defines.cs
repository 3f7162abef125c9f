// The game's own build switches (scripting defines), all off: unlock and purchase checks stay in force.
namespace Assets.Code {
  public static class Defines {
    public static readonly bool ALL_CONTENT_UNLOCKED = false, ALL_WORLDS_UNLOCKED = false, FIRE_TV = false;
  }
}
