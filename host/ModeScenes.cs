// The engine's part for the scenes' data of the other modes: the lottery and its surprise box offer; world 1 as a mode's
// world (--mode=MODE) with its car, play UI and level objects.
using System.Linq;
using Assets.Code;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Lottery;
using Assets.Code.Utils;
using Assets.Code.Firefighters;
using Assets.Code.GamePlugins;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.ScreenElements;
using Assets.modules.code_events_fkr.Triggers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.SceneBuilding;

namespace Host {
  public static partial class Scenes {
    // advanced, firefighter, rc, tank or boat: world 1 is that mode's world; null: a Drasator world as the others.
    public static string mode;

    static void modeWorld(WorldBinding w, Transform p) {
      BaseCar car = mode == "advanced" ? physicsCar<AdvancedCar>(p) : mode == "boat" ? physicsCar<BoatCar>(p) : physicsCar<Car>(p);
      w.carPhysics = car;
      switch (mode) {
        case "advanced": advanced(w, (AdvancedCar) car, p); break;
        case "firefighter":
          add<FirefighterCannon>("cannon", car.body.transform, false, 1, 0.3f);
          w.playUIPrefab = firefighterUI(p);
          w.gameObject.AddComponent<FirefightersOnLoad>();
          break;
        case "rc": w.playUIPrefab = rcUI((Car) car, p); break;
        case "tank": w.playUIPrefab = tankUI(car, p); break;
        case "boat":
          // It floats and splashes; mud splashed on it dirties the screen ("dirt!").
          w.playUIPrefab = add<StandardPlayUI>("Boat UI", p, true);
          set(car, "motorTrigger", box("motor", car.body.transform, -1, -0.5f, 0.6f, 0.6f, true).AddComponent<Trigger2DStay>());
          car.body.gameObject.AddComponent<WaterFloatSimple>();
          w.gameObject.AddComponent<ScreenDirt>().dirtPrefabs = new[] { label("dirt", holder("dirt", p), "dirt!") };
          break;
      }
      car.customGameUIPrefab = w.playUIPrefab;
    }

    // A level of the mode's world: the track and the mode's things on it.
    static void modeLevel() {
      level();
      var root = Object.FindObjectOfType<Level>().transform;
      switch (mode) {
        case "advanced":
          // A stunt pad throws the car up, spinning; a star waits further on.
          var pad = box("stunt pad", root, 14, 0.5f, 2, 1, true).AddComponent<ForceOnTrigger>();
          pad.force = new Vector2(0, 30);
          pad.torque = 10;
          box("star", root, 30, 5, 1, 1, true).AddComponent<AchievementStar>();
          break;
        case "firefighter": fire(root, 8); break;
        case "tank": box("backstop", root, -1, 2, 1, 6); break;
        case "boat":
          box("water", root, 20, 0.5f, 16, 1, true, "water");
          box("mud", root, 34, 0.5f, 4, 1, true, "mud");
          break;
      }
      fillBlanks(root.gameObject);
      // Two rivals that drive from the level's load: a fast one and a slow one (bodies only: no blanks for their wheels).
      if (mode == "rc")
        foreach (var (x, speed) in new[] { (6f, 22f), (4f, 10f) }) {
          var rival = add<BaseCar>("rival", root, false, x, 1);
          rival.body = rival.gameObject.AddComponent<Rigidbody2D>();
          rival.body.isKinematic = true;
          rival.body.velocity = new Vector2(speed, 0);
        }
    }

    // Each level's goals: a backflip, and the finish within 5 s (a star waits on the way). The play UI shows the flips,
    // wheelies, the perfect run and the stars of the goals met (★, else ☆); the finish screen the stars and goals won now
    // or before; the level select the world's stars and fog over the levels not reached.
    static void advanced(WorldBinding w, AdvancedCar car, Transform p) {
      w.advancedMode = true;
      w.achievements = Enumerable.Range(0, Levels).Select(_ => new WorldBinding.LevelAchievments {
        achievement1 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.BACKFLIPS, value = 1 },
        achievement2 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.TIME, value = 5 }
      }).ToArray();
      car.head = box("head", car.body.transform, 0, 0.5f, 0.6f, 0.4f).GetComponent<Collider2D>();
      set<BaseCar>(car, "tiltStrength", 10f);

      var ui = add<AdvancedPlayUI>("Stunt UI", p, true);
      w.playUIPrefab = ui;
      ui.wheelieAnim = label("wheelie", ui.transform, "Wheelie!").AddComponent<DOTweenAnimation>();
      BackflipEffectBinding effect(string name, string says) {
        var e = add<BackflipEffectBinding>(name, ui.transform, true);
        e.textImage = add<Image>("text", e.transform, true);
        text("says", e.textImage.transform, says);
        return e;
      }
      ui.backFlipAnim = effect("backflip", "Backflip!");
      ui.frontFlipAnim = effect("frontflip", "Frontflip!");
      ui.headCrashAnim = effect("headCrash", "Ouch!");
      ui.starFoundAnim = effect("starFound", "Star found!");
      ui.perfectRun = label("perfectRun", ui.transform, "Perfect run");
      ui.pauseButton = button("pause", ui.transform).gameObject;
      ui.pausePanel = go("paused", ui.transform, true);
      ui.pausePanelResume = button("resume", ui.pausePanel.transform).gameObject;
      ui.pausePanelRestart = button("restart", ui.pausePanel.transform).gameObject;
      ui.pausePanelHome = button("home", ui.pausePanel.transform).gameObject;
      ui.timer = text("timer", ui.transform, "");
      ui.stars = Enumerable.Range(1, 4).Select(i => {
        var star = add<SmallStarBinding>("star" + i, ui.transform, true);
        star.activeGO = label("on", star.transform, "★");
        star.inactiveGO = label("off", star.transform, "☆");
        return star;
      }).ToArray();
      T goal<T>(string name, Transform parent) where T : AchievementInfoBinding {
        var g = add<T>(name, parent, true);
        g.text = text("says", g.transform, "");
        g.checkActive = label("done", g.transform, "done");
        return g;
      }
      ui.achievement1 = goal<AchievementInfoBinding>("goal1", ui.transform);
      ui.achievement2 = goal<AchievementInfoBinding>("goal2", ui.transform);

      var select = levelSelectScreen(p);
      w.levelSelectScreenPrefab = select;
      add<WorldTotalStars>("totalStars", select.transform, true).text = text("says", select.transform, "");
      var fog = add<AdvancedMapFog>("fog", select.transform, true);
      fog.scrollContent = go("map", select.transform, true).GetComponent<RectTransform>();
      fog.blockDatas = new[] { (0, "fog over levels 2-6", 600), (1, "fog over levels 3-6", 800) }.Select(b => new AdvancedMapFog.FogBlockData {
        go = label("fog", fog.transform, b.Item2), minLevel = b.Item1, maxLevel = b.Item1, scrollWidth = b.Item3 }).ToArray();

      var f = finishScreen<LevelFinishedScreenAdvanced>(p, out var won, out var lost);
      w.finishScreenPrefab = f;
      // A star is seen once its tween has grown it.
      foreach (var name in new[] { "star1", "star2", "star3", "specialStar" }) {
        var star = add<StarWithParticlesBinding>(name, won, true);
        text("says", star.transform, "★");
        star.animation = grows(star, 1);
        set(f, name, star);
      }
      for (var i = 1; i <= 3; i++) {
        var g = goal<AchievementInfoEndLevelBinding>("goal" + i, won);
        g.checkActive.GetComponent<Text>().text = "done now";
        g.checkGotPreviously = label("before", g.transform, "done before");
        set(f, "achievement" + i, g);
      }
      foreach (var (name, parent) in new[] { ("timeText", won), ("bestTime", won), ("levelLabel", won), ("levelFailed", lost) })
        set(f, name, text(name, parent, ""));
      var record = add<Image>("newRecord", won, true);
      text("says", record.transform, "New record!");
      set(f, "newRecord", record);
    }

    // The turbo button speeds the car up for 2 s, then waits out its 4 s cooldown (its gauge fills); the finish tells the
    // car's place among the rivals.
    static RCPlayUI rcUI(Car car, Transform p) {
      var ui = add<RCPlayUI>("RC UI", p, true);
      set(ui, "turbo", button("turbo", ui.transform));
      set(ui, "turboParameters", turbo(car, 3));
      set(ui, "turboDuration", 2f);
      set(ui, "turboCooldown", 4f);
      set(ui, "finishCounter", ui.gameObject.AddComponent<FinishPlaceCounter>());
      var flames = add<ParticleSystem>("turbo flames", car.body.transform);
      set(flames.gameObject.AddComponent<RCTurboParticles>(), "particles", new[] { flames });
      return ui;
    }

    // The fire button shoots a burst of two shells (they fly straight for 5 s) from the gun, pushing the car back; then the
    // gun cools down 2 s.
    static TankPlayUI tankUI(BaseCar car, Transform p) {
      var ui = add<TankPlayUI>("Tank UI", p, true);
      set(ui, "fireClick", button("fire", ui.transform));
      var gun = car.gameObject.AddComponent<CarProjectileBinding>();
      gun.projectileCount = 2;
      gun.shotPosition = go("muzzle", car.body.transform, false, 1.4f, 0.3f).transform;
      var parts = holder("parts", car.transform);
      gun.particles = add<ParticleSystem>("smoke", parts);
      gun.projectilePrefab = add<ProjectileMovement>("shell", parts);
      gun.projectilePrefab.body = gun.projectilePrefab.gameObject.AddComponent<Rigidbody2D>();
      gun.projectilePrefab.body.gravityScale = 0;
      gun.projectilePrefab.gameObject.AddComponent<CircleCollider2D>().radius = 0.1f;
      label("says", gun.projectilePrefab.transform, "shell");
      return ui;
    }

    // The water button sprays while held; the monkey button sends a monkey (it says "monkey") at the fire.
    static FirefighterPlayUI firefighterUI(Transform p) {
      var ui = add<FirefighterPlayUI>("Firefighter UI", p, true);
      ui.water = button("water", ui.transform);
      ui.monkey = button("monkey", ui.transform);
      ui.mokeySpawnOffset = new Vector3(0, 1);
      var m = add<FirefighterMonkey>("helper", holder("templates", ui.transform));
      m.body = m.gameObject.AddComponent<Rigidbody2D>();
      m.gameObject.AddComponent<BoxCollider2D>();
      m.cannon = add<FirefighterCannon>("hose", m.transform);
      text("label", m.transform, "monkey");
      ui.monkeys = new[] { m.gameObject };
      return ui;
    }

    // A fire whose flames say "fire!" until it is put out.
    static void fire(Transform root, float x) {
      var f = box("fire", root, x, 2, 16, 6, true).AddComponent<FirefighterFire>();
      var flames = label("flames", f.transform, "fire!");
      flames.AddComponent<ParticleSystem>();
      f.fireExtinguished = new UnityEvent();
      f.fireExtinguished.AddListener(() => flames.SetActive(false));
    }

    // The offer's button (on the start screen), the offer popup, and the lottery's three boxes.
    static void lottery(Transform p, CurrencyModule cm) {
      cm.lotteryButton = add<BuyBoxButton>("lottery", p, true);
      var offer = cm.buyBoxScreen = add<BuyBoxScreen>("Buy Box", p, true);
      var b = offer.buySupriseBoxBinding = add<BuySupriseBoxBinding>("offer", offer.transform, true);
      b.boxGameObject = go("box", b.transform, true);
      b.delayStuff = go("details", b.transform, true);
      b.boxPriceText = text("price", b.delayStuff.transform, "");
      b.buyBoxButton = button("buy", b.delayStuff.transform);
      b.closeButton = button("close", b.transform);
      var l = cm.lotteryScreen = add<LotteryScreen>("Lottery", p, true);
      var box = l.prefab = add<LotteryBoxBinding>("box", holder("templates", l.transform), true);
      box.box = go("closed", box.transform, true);
      var car = box.carButton = add<CarButtonLottery>("car", box.transform, true);
      car.carName = text("name", car.transform, "");
      car.priceText = text("price", car.transform, "");
      car.carNameGO = car.carName.gameObject;
      car.priceTextGO = car.priceText.gameObject;
      set<CarButton>(car, "_uiDownScale", car.gameObject.AddComponent<UIDownScale>());
      l.targets = new[] { "left", "middle", "right" }.Select(n => go(n, l.transform, true).transform).ToArray();
      l.greatButton = button("great", l.transform);
    }
  }
}
