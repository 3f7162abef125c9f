using InControl;

namespace Assets.Code.Screens {
  /// <summary>The keyboard and controller actions of the game.</summary>
  public static class InputController {
    public static readonly Actions playerActions = new Actions();

    public class Actions : PlayerActionSet {
      // a: the race's action button; b and back: Back; y and down: the boost; rightTrigger: go.
      public readonly PlayerAction a, b, back, down, left, right, rightTrigger, y;

      public Actions() {
        a = action("A", Key.Return);
        b = action("B", Key.Backspace);
        back = action("Back", Key.Escape);
        down = action("Down", Key.DownArrow);
        left = action("Left", Key.LeftArrow);
        right = action("Right", Key.RightArrow);
        rightTrigger = action("Right Trigger", Key.Space, Key.UpArrow);
        y = action("Y", Key.B);
      }

      PlayerAction action(string name, params Key[] keys) {
        var playerAction = CreatePlayerAction(name);
        // One binding per key: any of them triggers the action.
        foreach (var k in keys) playerAction.AddDefaultBinding(k);
        return playerAction;
      }
    }
  }
}
