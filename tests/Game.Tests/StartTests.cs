/*
 * Boots the game through the host test harness and checks the whole start-up path end to end. The
 * path runs through the birth-date gate, the optional data-consent gate, the init stages and the
 * start screen. Assertions read the lines the host recorded in `seen`, and live Unity objects for
 * audio, scenes and the cursor.
 */
using System;
using System.Linq;
using Assets.Code.Init;
using Assets.Code.Screens;
using Assets.modules.module_sounds;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests {
  public class StartTests : HostTest {
    /// <summary>
    /// `Single` throws unless exactly one player holds the menu music; the pattern plus Unity's
    /// object truth check yields false when the AudioSource is missing or destroyed.
    /// </summary>
    static bool menuMusicPlays => UnityEngine.Object.FindObjectsOfType<ContinuousSoundPlayer>()
      .Single(p => p.sound == main.gameData.menuMusic).GetComponent<AudioSource>() is AudioSource s && s && s.isPlaying;

    [Fact]
    public void theGameStartsThroughTheGatesAndTheInitStagesToTheStartScreen() {
      host.boot(prefsFile);
      Assert.StartsWith("gate: Please enter your date of birth", seen.Single());
      host.type("birthDate", "1990-01-01");
      host.click("accept");
      Assert.StartsWith("gate: We and our partners use your data", seen.Last());
      Assert.DoesNotContain(seen, l => l.StartsWith("loading:"));
      host.click("accept");

      Assert.IsType<StartScreen>(host.screen);
      Assert.Equal("screen: Start", seen.Last(l => l.StartsWith("screen:")));
      // Keeps only the text after the percent sign and its following character, so "loading: 40%
      // Ready" becomes "Ready".
      var texts = seen.Where(l => l.StartsWith("loading:")).Select(l => l.Substring(l.IndexOf('%') + 2)).Distinct().ToList();
      // Texts not found in `stageTexts` map to -1 and are dropped.
      var stages = texts.Select(t => Array.IndexOf(Scenes.stageTexts, t)).Where(i => i >= 0).ToList();
      // Sorted equals recorded only if stages appeared in ascending order.
      Assert.Equal(stages.OrderBy(i => i), stages);
      Assert.True(stages.Count >= 10);
      Assert.Equal((int) InitStageName.GC, stages.Last());
      Assert.Equal(new[] { "Starting", "Loading the game", "Ready" }, texts.Where(t => !Scenes.stageTexts.Contains(t)));
      Assert.False(SceneManager.GetSceneByName("Loader").IsValid());
      Assert.NotNull(GameObject.Find("Drasator World 5 backdrop(Clone)"));
      Assert.True(main.backgroundAudio.isPlaying);
      Assert.True(menuMusicPlays);
      Assert.True(main.canvas.GetComponentsInChildren<ControllerMouseCursor>(true).Single().gameObject.activeSelf); // once the loader is gone
      Assert.Empty(errors);

      host.key("Escape");
      Assert.Equal("dialog: Do you want to quit the game? [Yes] [No]", seen.Last());
    }

    [Fact]
    public void aChildSkipsTheGdprGateAndTheMusicStaysOffWhenSwitchedOff() {
      // Saved before boot so the game reads music as switched off.
      PlayerPrefs.SetInt("settings|music", 0);
      PlayerPrefs.Save();
      host.boot(prefsFile);
      host.type("birthDate", "2015-06-01");
      host.click("accept");
      Assert.IsType<StartScreen>(host.screen);
      Assert.DoesNotContain(seen, l => l.StartsWith("gate: We and our partners"));
      Assert.False(main.backgroundAudio.isPlaying);
      Assert.False(menuMusicPlays);
    }
  }
}
