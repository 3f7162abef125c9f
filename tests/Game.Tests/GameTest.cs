using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.Init;
using Assets.Code.Screens;
using Host;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
  // Each test runs on a fresh engine with its own player prefs file, empty: no session counted yet.
  public abstract class GameTest : IDisposable {
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), $"game-test-{Guid.NewGuid():N}.prefs");

    protected GameTest() => restart();

    // Quits and starts again on the same prefs file.
    protected void restart() {
      Engine.reset();
      PlayerPrefs.useFile(prefsFile);
    }

    protected static void run(float seconds) {
      for (var t = 0f; t < seconds; t += 1f / 60) Engine.step();
    }

    public virtual void Dispose() {
      Engine.reset();
      File.Delete(prefsFile);
    }
  }

  // A test that plays the game through the host: what the host printed (seen), what the game logged (logs, errors).
  public abstract class HostTest : GameTest {
    protected readonly GameHost host = new GameHost();
    protected readonly List<string> seen = new List<string>(), logs = new List<string>(), errors = new List<string>();

    protected HostTest() {
      host.output = seen.Add;
      Application.logMessageReceived += logged;
    }
    void logged(string msg, string trace, LogType type) {
      logs.Add(msg);
      if (type == LogType.Error || type == LogType.Exception) errors.Add(msg);
    }
    public override void Dispose() {
      Application.logMessageReceived -= logged;
      Scenes.mode = null;
      TLPIAB.testCompletePurchases = LORVARELAds.testAvailable = false;
      base.Dispose();
    }

    // Boots (again) to the start screen on prefs set beforehand (pref key, value), through the age and GDPR gates
    // when they show (the first boot). The first boot is the first session; from the second, start shows the daily reward first.
    protected void boot(params (string key, int value)[] prefs) {
      foreach (var (k, v) in prefs) PlayerPrefs.SetInt(k, v);
      PlayerPrefs.Save();
      host.boot(prefsFile);
      if (!host.find("birthDate")) return;
      host.type("birthDate", "1990-01-01");
      host.click("accept");
      host.click("accept");
    }
    // Boots to world select; from the second session on, the daily reward shows first: closed.
    protected void toWorldSelect(params (string key, int value)[] prefs) {
      boot(prefs);
      host.click("start");
      if (screen == "Daily Rewards") host.click("close");
    }
    // From world select: level n of world 1 with the first car.
    protected void play(int level) {
      host.click("Drasator World 1");
      host.click("Level " + level);
      host.click("playButton");
    }
    protected static Main main => Object.FindObjectOfType<Main>();
    protected static PlayScreen ps => Object.FindObjectOfType<ScreensBinding>().play;
    protected string screen => host.screen.analyticsScreenName;
    protected string last => seen.Last();
    protected static int coins => PlayerPrefs.GetInt("currency-total");
  }
}
