/*
 * On level load, gives every FirefighterFire in the scene that lacks an extinguished sound this
 * shared one; fires with their own keep it.
 */
using Assets.Code.Models;
using Assets.modules.module_sounds;
using UnityEngine;

namespace Assets.Code.Firefighters {
  public class FirefightersOnLoad : MonoBehaviour, IOnLevelLoad {
    public SoundInfo extinguishedSound;

    public void run() {
      var fires = FindObjectsOfType<FirefighterFire>();
      foreach (var fire in fires) {
        if (!fire.extinguishedSound) {
          fire.extinguishedSound = extinguishedSound;
        }
      }
    }
  }
}
