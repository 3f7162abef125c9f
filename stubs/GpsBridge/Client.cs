// Stand-in for the Play Games bridge (u3d_gps_bridge Client): Play services connect but no player is ever signed in; sign-in fails and every API call throws the "Not signed in" error.
using System;
using UnityEngine;


public class Client {
  public class Callbacks {
    public Action OnConnected, OnSignInFailed, OnSignIn;
  }

  public readonly Callbacks callbacks = new Callbacks();
  public bool supported => Application.platform == RuntimePlatform.Android;
  public bool connected { get; private set; }

  public void connect() {
    connected = true;
    callbacks.OnConnected?.Invoke();
    Log.d.info("[Play Games] connected, not signed in: sign-in failed");
    callbacks.OnSignInFailed?.Invoke();
  }
  public void disconnect() => connected = false;

  static void notSignedIn() => throw new AndroidJavaException("java.lang.IllegalStateException: Not signed in when calling API");
  public void submitScore(string leaderboardId, int score) => notSignedIn();
  public void unlockAchievement(string achievementId) => notSignedIn();
  public void showLeaderboard(string leaderboardId) => notSignedIn();
  public void showAchievements() => notSignedIn();
}
