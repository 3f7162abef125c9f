/*
 * A level-select screen that adds one UIClickForwarder field, leaderboardForwarder.
 */
using com.tinylabproductions.TLPLib.Components;

namespace Assets.Code.Screens.Forwarded {
  public class LevelSelectScreenDrasator : LevelSelectScreen {
    public UIClickForwarder leaderboardForwarder;
  }
}
