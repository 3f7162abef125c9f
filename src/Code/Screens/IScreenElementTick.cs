namespace Assets.Code.Screens {
  /// <summary>A part of a forwarded screen that its forwarder ticks every frame.</summary>
  public interface IScreenElementTick {
    void tick();
  }
}
