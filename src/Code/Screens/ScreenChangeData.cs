using System;

namespace Assets.Code.Screens {
  /// <summary>
  /// One entry of the screen history: a screen and the intent it was opened with. Two entries
  /// are equal when both hold the same screen and equal intents.
  /// </summary>
  public readonly struct ScreenChangeData : IEquatable<ScreenChangeData> {
    public readonly Screen screen;
    public readonly IScreenChangeIntent intent;

    public ScreenChangeData(Screen screen, IScreenChangeIntent intent) {
      this.screen = screen;
      this.intent = intent;
    }

    public bool Equals(ScreenChangeData o) => ReferenceEquals(screen, o.screen) && Equals(intent, o.intent);
    public override bool Equals(object o) => o is ScreenChangeData d && Equals(d);
    public override int GetHashCode() => HashCode.Combine(screen, intent);
    public static bool operator ==(ScreenChangeData a, ScreenChangeData b) => a.Equals(b);
    public static bool operator !=(ScreenChangeData a, ScreenChangeData b) => !a.Equals(b);
    public override string ToString() => $"{nameof(ScreenChangeData)}[{(screen ? screen.name : "none")}, {intent}]";
  }
}
