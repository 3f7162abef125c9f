// Stand-in for DOTween Pro's DOTweenAnimation component: holds its tween settings, builds the tween on Awake and plays it on command.
using UnityEngine;

namespace DG.Tweening {
  public class DOTweenAnimation : MonoBehaviour {
    public enum AnimationType { None, Scale }
    // None (a blank scene's default) makes a tween that only keeps time.
    public AnimationType animationType;
    public Vector3 endValueV3;
    public float duration = 1;
    // src's callers replay, rewind and play these backwards after they end, so they start paused and stay alive.
    public bool autoPlay;
    public Tween tween;

    public void Awake() => CreateTween();

    public void OnDestroy() { if (tween != null && tween.owner == this) tween.kill(); }

    public void CreateTween() {
      if (tween != null && tween.owner == this) tween.kill();
      var tw = animationType == AnimationType.Scale ? transform.DOScale(endValueV3, duration)
        : new TweenerCore<float>(this, () => 0, _ => { }, 0, duration, (a, b, e) => a);
      tw.owner = this;
      tween = tw.SetAutoKill(false);
      if (!autoPlay) tween.Pause();
    }

    public void DOPlay() => tween?.play(false);
    public void DOPlayBackwards() => tween?.play(true);
    public void DOPause() => tween?.Pause();
    public void DORestart(bool fromHere = false) => tween?.restart(true);
    public void DORewind() { if (tween != null && tween.free) { tween.rewind(); tween.playing = false; } }
    public void DOGoto(float time, bool andPlay = false) => tween?.goTo(time, andPlay);
  }
}
