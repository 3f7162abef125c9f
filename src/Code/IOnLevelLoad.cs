namespace Assets.Code {
  /// <summary>A world's callback, run after the play screen of its level is active.</summary>
  public interface IOnLevelLoad {
    void run();
  }
}
