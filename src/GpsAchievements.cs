/*
 * Wraps a games-services client, exposing futures for connection, sign-in and sign-in failure, and
 * submitting scores, unlocking achievements and showing UI per world. At construction it connects
 * if the client is supported and the player has not declined, a flag kept in a player preference.
 * Every client call goes through wrap, which sets that flag when the API reports the player is not
 * signed in. Calls made by the player clear the flag and reconnect.
 */
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.u3d_gps_bridge;
using UnityEngine;

public class GpsAchievements {
    public readonly Future<Unit> onConnected, onSignInFailed, onSignIn;

    private readonly string[] endlessLeaderboardIds = {
        "LEADERBOARD_ID_1", "LEADERBOARD_ID_2", "LEADERBOARD_ID_3",
        "LEADERBOARD_ID_4", "LEADERBOARD_ID_5", "LEADERBOARD_ID_6"
    };
    // AchievementXX is paying for XX+1 world.
    private readonly string[] worldUnlockAchievementIds = {
        "ACHIEVEMENT_ID_1", "ACHIEVEMENT_ID_2",
        "ACHIEVEMENT_ID_3", "ACHIEVEMENT_ID_4",
        "ACHIEVEMENT_ID_5"
    };

    private readonly PrefVal<bool>
        playerDeclinedGps = PrefVal.player.boolean("declined_gps", false);


    private readonly Client client = new Client();

    public GpsAchievements() {
        // Handlers are attached only on Android, so on other platforms these futures never
        // complete; each callback completes its promise on the main thread.
        onConnected = Future.async<Unit>(p => {
            if (Application.platform == RuntimePlatform.Android)
                client.callbacks.OnConnected += () => ASync.OnMainThread(() => {
                    p.tryComplete(F.unit);
                    Log.d.debug($"{nameof(GpsAchievements)} Gps connected");
                });
        });

        onSignInFailed = Future.async<Unit>(p => {
            if (Application.platform == RuntimePlatform.Android)
                client.callbacks.OnSignInFailed += () => ASync.OnMainThread(() => {
                    p.tryComplete(F.unit);
                    Log.d.debug($"{nameof(GpsAchievements)} Gps sign in failed");
                });
        });

        onSignIn = Future.async<Unit>(p => {
            if (Application.platform == RuntimePlatform.Android)
                client.callbacks.OnSignIn += () => ASync.OnMainThread(() => {
                    p.tryComplete(F.unit);
                    Log.d.debug($"{nameof(GpsAchievements)} Gps Sign-In");
                });
        });

        // Connecting comes after the handlers are attached, so an early callback still reaches
        // them.
        if (!client.supported) return;
        if (!playerDeclinedGps.value) userActionConnect();
    }

    /// <summary>
    /// On the not-signed-in exception it marks the player as declined and disconnects; with repeat
    /// it reconnects and runs the action once more, and a failure there propagates. Other Android
    /// exceptions are rethrown.
    /// </summary>
    void wrap(System.Action act, bool repeat = false) {
        try {
            act();
        }
        catch (AndroidJavaException e) {
            if (e.Message.Contains("Not signed in when calling API")) {
                playerDeclinedGps.value = true;
                client.disconnect();
                if (repeat) {
                    client.connect();
                    act();
                }
            }
            else {
                throw;
            }
        }
    }

    // World number starts from 1
    public void submitScore(uint worldNr, float score) {
        // get yields at most one id, so the loop runs zero or one time: world 1 uses index 0, and
        // a world past the six ids submits nothing. A score of 12.7 is sent as 12.
        foreach (var id in endlessLeaderboardIds.get((int) worldNr - 1)) {
            if (client.connected)
                wrap(() => client.submitScore(id, Mathf.FloorToInt(score)));
        }
    }

    // World number starts from 1
    public void submitWorldUnlockAchievement(uint worldNr) {
        // The offset is 2, so world 2 uses index 0 and world 6 index 4; worlds 1 and 7 or more
        // unlock nothing.
        foreach (var id in worldUnlockAchievementIds.get((int) worldNr - 2)) {
            if (client.connected)
                wrap(() => client.unlockAchievement(id));
        }
    }

    public void showLeaderboard(uint worldNr, bool isUserAction) {
        // Only a player-triggered call clears the declined flag and reconnects.
        if (isUserAction) userActionConnect();
        foreach (var id in endlessLeaderboardIds.get((int) worldNr - 1)) {
            if (client.connected)
                wrap(() => client.showLeaderboard(id), repeat: true);
        }
    }

    public void showAchievements() {
        userActionConnect();
        if (client.connected) wrap(() => client.showAchievements(), repeat: true);
    }

    /// <summary>
    /// Clearing the flag first lets later automatic starts connect again.
    /// </summary>
    void userActionConnect() {
        playerDeclinedGps.value = false;
        if (!client.connected) client.connect();
    }
}
