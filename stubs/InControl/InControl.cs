// Stand-in for InControl: player actions bound to keys answer from the engine's keyboard (UnityEngine.Input); no gamepad here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl {
  public enum Key { Escape, Space, Return, Backspace, LeftArrow, RightArrow, UpArrow, DownArrow, B }

  public abstract class PlayerActionSet {
    public PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
  }

  public class PlayerAction {
    // Each binding is a key combination: all its keys held.
    readonly List<KeyCode[]> combos = new List<KeyCode[]>();

    public PlayerAction(string name, PlayerActionSet owner) { }

    // A key the engine's KeyCode does not know stays unbound.
    public void AddDefaultBinding(params Key[] keys) {
      var codes = new List<KeyCode>();
      foreach (var k in keys) if (Enum.TryParse(k.ToString(), out KeyCode c)) codes.Add(c); else return;
      if (codes.Count > 0) combos.Add(codes.ToArray());
    }

    public bool IsPressed => combos.Any(c => c.All(Input.GetKey));
    public bool WasPressed => combos.Any(c => c.All(Input.GetKey) && c.Any(Input.GetKeyDown));
    public static implicit operator bool(PlayerAction action) => action.IsPressed;
  }
}
