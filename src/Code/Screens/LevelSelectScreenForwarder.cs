/*
 * Forwards the world's level select screen and republishes its level start events as levelClick.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code.Screens {
  public class LevelSelectScreenForwarder : ScreenForwarder<Forwarded.LevelSelectScreen> {
    private readonly Subject<LevelId> _levelClick = new Subject<LevelId>();
    public Observable<LevelId> levelClick => _levelClick;

    protected override Forwarded.LevelSelectScreen getScreen(WorldModel world) 
      => world.binding.levelSelectScreenPrefab;

    protected override string screenName => "Level Select";

    /// <summary>
    /// Bound to the screen's game object, so forwarding stops when that screen goes away.
    /// </summary>
    protected override ISubscription initScreen() =>
      currentScreen.levelStart.subscribe(currentScreen.gameObject, _levelClick.push);
  }
}
