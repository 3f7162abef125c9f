using System;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Cars {
  /// <summary>
  /// A Drasator action in a level (put out a fire, punch a wall...), on an object with a trigger:
  /// while the car is in it the event button shows. Once done, removeOnDone objects go, coins
  /// fly out at drasatorTarget and onDone runs. With a forcer, entering freezes time until the press.
  /// </summary>
  public class DrasatorEvent : MonoBehaviour {
    public enum Kind { PUNCH, EXTINGUISH_FIRE, JUMP, RUN, HEAL }

    public Kind kind;
    public Transform drasatorTarget;
    public GameObject[] removeOnDone = new GameObject[0];
    public int coins;
    public DrasatorEventForcer forcer;
    public UnityEvent onDone;
    [NonSerialized] public bool done;
  }
}
