// The engine's part for the scene data of a race's results: the finish screen's texts, the mission popup and marks, the endless pit, the shop's fuel tab.
using System;
using Assets.Code;
using Assets.Code.Endless;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.ScreenElements;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.SceneBuilding;

namespace Host {
  public static partial class Scenes {
    // The finish screen's counters, each after its label, and the world's stars (a star for each level won).
    static void results(LevelFinishedScreenDrasator s) {
      Text labelled(string label) => text(label.ToLowerInvariant(), text(label + " label", s.transform, label).transform, "");
      set(s, "timeText", labelled("Time"));
      set(s, "coinsText", labelled("Score"));
      set(internalType(go("stars", s.transform, true), "WorldTotalStars"), "text", labelled("Stars"));
    }

    // The mission popup: it grows in and shrinks away (scale); in it the mission's text (in a race, on the results), its
    // title once judged, and the reward button (which shrinks away once taken).
    static void missionPopup(ScreensBinding screens, Transform canvas) {
      var m = screens.missionPopup = add<MissionPopup>("mission", canvas, true);
      DOTweenAnimation grows(Component c) {
        var a = c.gameObject.AddComponent<DOTweenAnimation>();
        a.animationType = DOTweenAnimation.AnimationType.Scale;
        a.endValueV3 = Vector3.one;
        a.duration = 0.3f;
        c.transform.localScale = Vector3.zero;
        return a;
      }
      GameObject hidden(GameObject g) { g.SetActive(false); return g; }
      var popup = go("popup", m.transform, true).transform;
      set(m, "popupAnimation", grows(popup));
      set(m, "descriptionText", text("description", popup, ""));
      set(m, "descriptionTextIngame", text("mission", popup, ""));
      set(m, "completedGO", hidden(text("completed", popup, "Mission complete!").gameObject));
      set(m, "failedGO", hidden(text("failed", popup, "Mission failed").gameObject));
      var reward = add<UIClickForwarder>("reward", popup, true);
      text("label", reward.transform, "Take reward");
      set(m, "rewardButton", reward);
      var grow = grows(reward);
      grow.autoPlay = true; // the popup restarts it before it wakes up
      set(m, "rewardButtonAnim", grow);
      hidden(reward.gameObject);
    }

    // The world button: its label on the button, and beside it the mark of the current mission.
    static void missionMark(WorldSelectScreen s) {
      var b = add<WorldButton>("world", s.transform, true);
      var click = add<UIClickForwarder>("worldClick", b.transform, true);
      set(b, "worldClick", click);
      set(b, "label", text("label", click.transform, ""));
      set(b, "missionLabel", text("mission", b.transform, "mission"));
      set(s, "button", b);
    }

    // The endless level's part every 5-10 parts: its ground ends early, the car drives off into a pit, below the death line,
    // and the run ends after 42 m or more.
    static EndlessPartBinding pit(Func<string, Transform, float, int, EndlessPartBinding> part, Transform templates) {
      var b = part("endless pit", templates, 0, 1);
      var ground = b.transform.Find("ground").GetComponent<BoxCollider2D>();
      ground.transform.localPosition = new Vector3(6, -1);
      ground.size = new Vector2(12, 2);
      return b;
    }

    // The shop's fuel tab: refill by purchase, refill by watching an ad, and the time to the next unit.
    static void fuelTab(ShopScreen s) {
      var tab = add<BuyEnergyDialogBinding>("fuelPanel", s.transform, true);
      tab.buyRefill = tabButton("refill", tab.transform, "Refill $0.99");
      tab.watchVideo = tabButton("watchAd", tab.transform, "Watch ad: +2 fuel");
      s.buyEnergyTab = tab;
      var timer = internalType(go("timer", tab.transform, true), "RefillTimer");
      set(timer, "prefix", "Next fuel in ");
      set(timer, "timer", text("time", timer.transform, ""));
      set(s, "timeTillNext", timer);
    }

    // A shop's tab or option: a button that says what it is.
    static TabButton tabButton(string name, Transform parent, string label) {
      var t = add<TabButton>(name, parent, true);
      t.clickForwarder = t.gameObject.AddComponent<UIClickForwarder>();
      text("label", t.transform, label);
      return t;
    }

    // A component of the game's that only the game sees (internal), as a scene holds it.
    static Component internalType(GameObject g, string name) =>
      g.AddComponent(typeof(LevelButton).Assembly.GetType("Assets.Code.Screens.ScreenElements." + name));
  }
}
