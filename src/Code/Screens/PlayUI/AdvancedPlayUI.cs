/*
 * Runs the in-game HUD for one car. init connects reactive values from the car, the play screen
 * and the settings to animations, sounds, star icons and achievement rows, and starts a timer
 * coroutine. init must run before completedLevel, because both refresh the achievements that init
 * stores. The pause button, the back handler and the pause panel buttons all go through
 * togglePause, pause and resume. These share pauseState and a zero time-scale multiplier.
 * fixedUpdateControls merges the base input with the touch buttons, the arrow keys and optional
 * accelerometer tilt.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Forwarded;
using Assets.modules.module_sounds;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Logic;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using TypeSafe;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens.PlayUI {
  public class AdvancedPlayUI : PlayUI {
    public GameObject tiltControlsParent;
    public GameObject keyControlsParent;
    public GameObject tiltBar;
    public RectTransform
    tiltIndicator;
    public float tiltIndicatorMaxOffset;

    public Text text;
    public DOTweenAnimation wheelieAnim;
    public BackflipEffectBinding
    backFlipAnim, frontFlipAnim, headCrashAnim, starFoundAnim;

    public GameObject perfectRun;
    
    public GameObject pauseButton, pausePanel;
    public GameObject pausePanelResume, pausePanelRestart, pausePanelHome;
    public Text timer;
    
    
    private PauseState pauseState = PauseState.PLAYING;

    /// <summary>
    /// Has a factor of zero and starts inactive. pause activates it to stop game time, and resume
    /// deactivates it.
    /// </summary>
    TimeScaleMultiplier stopTime = TimeScaleMultiplier.a(0, false);

    public UIDownUp leftButton, rightButton, leftButton2, rightButton2;

    public SmallStarBinding[] stars;
    public AchievementInfoBinding achievement1, achievement2;

    public SoundInfo headHitFirst, headHitOther, 
               backFlipSound, frontFlipSound, starCollectSound, wheelieSound;
    public float headHitSoundDelay;

    private bool useAccelerometer;
    
    private PlayScreen playScreen;
    private AdvancedCar car;
    private WorldBinding.LevelAchievments achievements;

    public void init(
      PlayScreen playScreen, AdvancedCar car, WorldBinding.LevelAchievments achievements
    ) {
      this.playScreen = playScreen;
      this.car = car;
      this.achievements = achievements;
      
      // A true first tuple item selects the back flip effects; anything else selects the front
      // flip effects.
      car.flipPerformed.subscribe(gameObject, t => {
        var backFlip = t._1;
        if (backFlip) {
          backFlipAnim.runAnimations();
          playSoundIfExists(backFlipSound);
        }
        else {
          frontFlipAnim.runAnimations();
          playSoundIfExists(frontFlipSound);
        }
      });

      // Hides every star before the subscriptions run. The code uses index 0 for level completion,
      // 1 and 2 for the two achievements and 3 for the perfect run, so the array needs at least
      // four entries.
      foreach (var star in stars)
        star.setActive(false);

      car.wheelieState.subscribe(gameObject, (AdvancedCar.WheelieState state) => {
        if (state == AdvancedCar.WheelieState.BACK || state == AdvancedCar.WheelieState.FRONT) {
          wheelieAnim.gameObject.SetActive(true);
          wheelieAnim.DORestart(false);
          playSoundIfExists(wheelieSound);
        }
        else {
          wheelieAnim.gameObject.SetActive(false);
        }
      });
      
      car.perfectRun.subscribe(gameObject, val => {
        perfectRun.SetActive(val);
        // Star 3 follows the perfect-run flag. Losing it plays the crash animation and the
        // first-head-hit sound once per change to false.
        this.stars[3].setActive(val);
        if (!val) {
          headCrashAnim.runAnimations();
          playSoundIfExists(headHitFirst);
        }
      });
      
      playScreen.achievementStars.subscribe(gameObject, count => {
        if (count > 0) {
          starFoundAnim.runAnimations();
          playSoundIfExists(starCollectSound);
        }
      });

      {
        // Captured by the closure below and starts at float.MinValue, so the first hit always
        // plays. Example with headHitSoundDelay 0.5: hits at 10.0 and 10.3 give one sound, and a
        // hit at 10.6 plays again.
        var lastHeadHit = float.MinValue;
        car.headHit.subscribe(gameObject, _ => {
          if (Time.time - lastHeadHit > headHitSoundDelay) {
            playSoundIfExists(headHitOther);
            lastHeadHit = Time.time;
          }
        });
      }

      car.tilt.subscribe(gameObject, setTilt);
      Settings.accelerometerControls.subscribe(gameObject, setAccelerometer);

      // achievements
      car.backflips.subscribe(gameObject, _ => refreshAchievements());
      car.frontflips.subscribe(gameObject, _ => refreshAchievements());
      // A second subscriber to achievementStars. The one above plays the effect, and this one
      // updates the rows.
      playScreen.achievementStars.subscribe(gameObject, _ => refreshAchievements());

      //pause        
      pausePanel.SetActive(false);
      pauseButton.uiClick().subscribe(gameObject, _ => togglePause());
      pausePanelResume.uiClick().subscribe(gameObject, _ => resume());
      // Home and restart only resume here, which closes the panel and restarts game time.
      pausePanelHome.uiClick().subscribe(gameObject, _ => resume());
      pausePanelRestart.uiClick().subscribe(gameObject, _ => resume());

      StartCoroutine(ticker());
    }
    
    static void playSoundIfExists(SoundInfo sound) {
      if(sound) sound.play();
    }

    void refreshAchievements() {
      refreshAchievement(achievements.achievement1, stars[1], achievement1);
      refreshAchievement(achievements.achievement2, stars[2], achievement2);
    }
    
    void refreshAchievement(
      WorldBinding.Achievment achievement,
      SmallStarBinding star, AchievementInfoBinding view
    ) {
      // A TIME achievement counts as done only after completedLevel. The time is cut to an int
      // before the comparison, so 30.9 s against a value of 30 passes. STAR rows keep empty text.
      // A done row hides its text, shows the check mark and lights its star.
      var done = false;
      var text = "";
      switch (achievement.type) {
        case WorldBinding.AchievementType.TIME:
          if(levelCompleted)
            done = (int) levelTime <= achievement.value;
          text = LevelFinishedScreenAdvanced.timeFormat(achievement.value, false);
          break;
        case WorldBinding.AchievementType.STAR:
          done = playScreen.achievementStars.value >= 1;
          break;
        case WorldBinding.AchievementType.BACKFLIPS:
          done = car.backflips.value >= achievement.value;
          text = $"{car.backflips.value}/{achievement.value}";
          break;
        case WorldBinding.AchievementType.FRONTFLIPS:
          done = car.frontflips.value >= achievement.value;
          text = $"{car.frontflips.value}/{achievement.value}";
          break;
        default:
          // Any achievement type not listed here stops the refresh with an exception.
          throw new ArgumentOutOfRangeException();
      }

      view.text.text = text;
      view.setIconAchievement(achievement.type);
      view.text.enabled = !done;
      view.checkActive.SetActive(done);
      star.setActive(done);
    }      

    /// <summary>
    /// Set only by completedLevel; TIME achievements read them.
    /// </summary>
    bool levelCompleted;
    float levelTime;
    
    public override void completedLevel(float time) {
      levelCompleted = true;
      levelTime = time;
      stars[0].setActive(true);
      refreshAchievements();
    }

    /// <summary>
    /// Writes the formatted play time every frame and never exits on its own.
    /// </summary>
    IEnumerator ticker() {
      while (true) {
        timer.text = LevelFinishedScreenAdvanced.timeFormat(playScreen.getLevelPlayTime(), true);
        yield return null;
      }
    }

    /// <summary>
    /// Runs only from PLAYING, and resume runs only from PAUSED, so repeated calls do nothing.
    /// </summary>
    void pause() {
      if (pauseState == PauseState.PLAYING) {
        pauseState = PauseState.PAUSED;
        stopTime.active = true;
        pausePanel.SetActive(true);
      }
    }

    void resume() {
      if (pauseState == PauseState.PAUSED) {
        pauseState = PauseState.PLAYING;
        stopTime.active = false;
        pausePanel.SetActive(false);
      }
    }

    /// <summary>
    /// Shows either the tilt controls or the key controls, never both.
    /// </summary>
    void setAccelerometer(bool val) {
      useAccelerometer = val;
      tiltControlsParent.SetActive(val);
      keyControlsParent.SetActive(!val);
    }


    public override PlayScreen.CarInput fixedUpdateControls() {
      var input = base.fixedUpdateControls();
      
      bool goForward = false;
      bool goBack = false;
      var tilt = input.tilt;

      if (useAccelerometer) {
        // Replaces the base tilt with the negated, doubled x acceleration. For example, x = 0.25
        // gives a tilt of -0.5.
        tilt = -Input.acceleration.x*2;
      }

      // Either button of each pair counts. The keyboard keys are ORed in whether or not the
      // accelerometer is on.
      goForward = goForwardTouching();
      goForward |= Input.GetKey(KeyCode.UpArrow);
      goForward |= Input.GetKey(KeyCode.Space);

      goBack = goBackTouching();
      goBack |= Input.GetKey(KeyCode.DownArrow);

      return new PlayScreen.CarInput(goForward, goBack, tilt);
    }

    bool goForwardTouching() {
      return rightButton.isDown || rightButton2.isDown;
    }

    bool goBackTouching() {
      return leftButton.isDown || leftButton2.isDown;
    }

    /// <summary>
    /// Builds a paused sequence that is not auto-killed, so it can be replayed. It shows the
    /// object, plays the flip tween, waits two seconds and hides the object again.
    /// </summary>
    Sequence textTween(GameObject flipText, DOTweenAnimation flipAnim) {
      flipText.SetActive(true);
      flipText.SetActive(false);
      return DOTween.Sequence()
        .Pause()
        .SetAutoKill(false)
        .AppendCallback(() => flipText.SetActive(true))
        .Append(flipAnim.tween)
        .AppendInterval(2f)
        .AppendCallback(() => flipText.SetActive(false));
    }


    /// <summary>
    /// Eases the indicator toward -tilt × tiltIndicatorMaxOffset by deltaTime × 7 per call. Lerp
    /// clamps that factor to 1. Example: starting at 0 with a target of -50 and deltaTime 0.02, the
    /// indicator moves to -7.
    /// </summary>
    public void setTilt(float tilt) {
      var pos = tiltIndicator.anchoredPosition;
      pos.x = Mathf.Lerp(
        pos.x, -tilt * tiltIndicatorMaxOffset, Time.deltaTime * 7
      );
      tiltIndicator.anchoredPosition = pos;
    }

    /// <summary>
    /// Always reports the back press as handled, and uses it to toggle pause.
    /// </summary>
    public override bool handleBack() {
      togglePause();
      return true;
    }

    void togglePause() {
      if (pauseState == PauseState.PAUSED) {
        resume();
      } else if (pauseState == PauseState.PLAYING) {
        pause();
      }
    }
  }
}
