using System;
using System.IO;
using Assets.Code;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
  /// <summary>Each test runs on a fresh engine with its own player prefs file.</summary>
  public abstract class GameTest : IDisposable {
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), $"game-test-{Guid.NewGuid():N}.prefs");

    protected GameTest() {
      Engine.reset();
      PlayerPrefs.useFile(prefsFile);
      DrasatorPrefs.init();
    }

    /// <summary>Quits and starts again on the same prefs file.</summary>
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
}
