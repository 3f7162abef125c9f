/*
 * Base for per-game add-ons, each set up once through init with the world, play screen and car.
 */
using Assets.Code.Screens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.GamePlugins {
  public abstract class BaseGamePlugin : MonoBehaviour {
    public abstract void init(WorldBinding world, PlayScreen playScreen, BaseCar car);
  }
}
