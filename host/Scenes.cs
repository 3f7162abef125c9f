// The engine's part that scene files hold: the scenes' objects and data, art left blank (SceneBuilding.fillBlanks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Bindings;
using Assets.Code.Cars;
using Assets.Code.Currency;
using Assets.Code.Endless;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.Screens.Unlock;
using Assets.modules.camera_chase;
using Assets.modules.code_events_fkr.Triggers;
using DG.Tweening;
using UnityEngine;
using unity_setting_handles;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.SceneBuilding;
using BoostType = Assets.Code.Screens.PlayUI.DrasatorPlayUI.BoostType;
using WorldLevelId = Assets.Code.Endless.PlayerMissions.WorldLevelId;

namespace Host {
  public static partial class Scenes {
    const string MainScene = "Main", World = "Drasator World ";
    const int Worlds = 6, Levels = 6;
    // The loader's status text and slider, as the host watches them.
    public static Text loaderStatus;
    public static Slider loaderSlider;

    // Build order: Loader (0), Empty (1, SRScenes.Empty), the main scene, then every level scene.
    public static void register() {
      SceneManager.register("Loader", loader);
      SceneManager.register("Empty", () => { });
      SceneManager.register(MainScene, main);
      for (var w = 1; w <= Worlds; w++)
        for (var l = 1; l <= Levels; l++) SceneManager.register($"{World}{w} Level {l}", w == 1 && mode != null ? modeLevel : level);
    }

    // --- helpers
    static GameObject go(string name, Transform parent, bool ui = false, float x = 0, float y = 0) {
      var g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
      if (parent) g.transform.SetParent(parent, false);
      g.transform.localPosition = new Vector3(x, y);
      return g;
    }
    static T add<T>(string name, Transform parent, bool ui = false, float x = 0, float y = 0) where T : Component =>
      go(name, parent, ui, x, y).AddComponent<T>();
    // An inactive holder: what is under it is a prefab (an asset), not a live object.
    static Transform holder(string name, Transform parent) { var h = go(name, parent); h.SetActive(false); return h.transform; }
    // A value of a private serialized type, as the scene's data holds it: fields by name.
    static object data(Type owner, string type, params object[] fields) {
      var t = owner.GetNestedType(type, BindingFlags.NonPublic | BindingFlags.Public);
      var o = Activator.CreateInstance(t);
      for (var i = 0; i < fields.Length; i += 2) t.GetField((string) fields[i]).SetValue(o, fields[i + 1]);
      return o;
    }
    static Array array(Type owner, string type, IList<object> items) {
      var a = Array.CreateInstance(owner.GetNestedType(type, BindingFlags.NonPublic | BindingFlags.Public), items.Count);
      for (var i = 0; i < items.Count; i++) a.SetValue(items[i], i);
      return a;
    }
    // A reference the scene leaves empty: its blank placeholder goes.
    static void none<T>(ref T field) where T : Component { UnityEngine.Object.DestroyImmediate(field.gameObject); field = null; }
    static Text text(string name, Transform parent, string value) { var t = add<Text>(name, parent, true); t.text = value; return t; }
    static GameObject label(string name, Transform parent, string value) => text(name, parent, value).gameObject;
    static UIClickForwarder button(string name, Transform parent) => add<UIClickForwarder>(name, parent, true);
    // A settings switch: it says "on" or "off".
    static T toggle<T>(string name, Transform parent) where T : ToggleBinding {
      var t = add<T>(name, parent, true);
      t.whenEnabled = label("on", t.transform, "on");
      t.whenDisabled = label("off", t.transform, "off");
      return t;
    }
    static GameObject box(string name, Transform parent, float x, float y, float w, float h, bool trigger = false, string tag = null) {
      var c = add<BoxCollider2D>(name, parent, false, x, y);
      c.size = new Vector2(w, h);
      c.isTrigger = trigger;
      if (tag != null) c.gameObject.tag = tag;
      return c.gameObject;
    }
    // It grows in from nothing (scale) when played.
    static DOTweenAnimation grows(Component c, float duration) {
      var a = c.gameObject.AddComponent<DOTweenAnimation>();
      a.animationType = DOTweenAnimation.AnimationType.Scale;
      a.endValueV3 = Vector3.one;
      a.duration = duration;
      c.transform.localScale = Vector3.zero;
      return a;
    }
    // A component of the game's that only the game sees (internal), as a scene holds it.
    static Component internalType(GameObject g, string name) =>
      g.AddComponent(typeof(LevelButton).Assembly.GetType("Assets.Code.Screens.ScreenElements." + name));

    // --- the loader scene; its status text for each init stage, in InitStageName order
    public static readonly string[] stageTexts = {
      "Fetching configs", "Setting up", "Waiting for configs", "Reading configs", "Starting game services", "Loading worlds and cars",
      "Loading", "Starting ads", "Preparing ads", "Loading screens", "Loading the shop", "Almost there", "Cleaning up"
    };

    static void loader() {
      var root = go("Loader", null);
      var l = root.AddComponent<Loader>();
      var canvas = add<Canvas>("Canvas", root.transform);
      var prefabs = holder("Prefabs", root.transform);
      set(l, "mainScene", new RuntimeSceneRef { name = MainScene });
      set(l, "canvas", canvas);
      set(l, "slider", loaderSlider = add<Slider>("slider", canvas.transform));
      set(l, "status", loaderStatus = add<Text>("status", canvas.transform));
      set(l, "consentAndAgeGatePrefab", new ConsentAndAgeGate.Prefab { prefab = add<ConsentAndAgeGate>("ageGate", prefabs, true) });
      set(l, "gdprConsentPrefab", new GDPRConsentBinding.GDPRConsentBindingPrefab { prefab = add<GDPRConsentBinding>("gdprGate", prefabs, true) });
      var stages = Enum.GetValues(typeof(InitStageName)).Cast<InitStageName>()
        .Select(s => data(typeof(Loader), "InitStageText", "stage", s, "text", stageTexts[(int) s])).ToList();
      set(l, "texts", data(typeof(Loader), "Texts", "stageTexts", array(typeof(Loader), "InitStageText", stages),
        "startInitialization", "Starting", "loadingMainScene", "Loading the game", "loaded", "Ready"));
      fillBlanks(root);
    }

    // --- the main scene
    static readonly (string title, int price)[] cars = { ("Jeep", 0), ("Buggy", 500), ("Monster Truck", 1500) };
    static readonly (int amount, int cents)[] coinPacks = { (1000, 99), (5000, 399) };
    static string boostName(BoostType t) => t switch {
      BoostType.BOOST => "Boost", BoostType.BREAK => "Brake", BoostType.ROCKET => "Rocket", BoostType.JUMP => "Jump",
      BoostType.SANDS_OF_TIME => "Time Shift", _ => "None"
    };
    // In the order of the worlds that unlock them (world 2 unlocks the boost, ...).
    static readonly BoostType[] boosts = { BoostType.BOOST, BoostType.BREAK, BoostType.ROCKET, BoostType.JUMP, BoostType.SANDS_OF_TIME, BoostType.NONE };

    static void main() {
      var root = go("Main", null);
      var m = root.AddComponent<Main>();
      var canvas = m.canvas = add<Canvas>("Canvas", root.transform);
      var screens = m.screens = add<ScreensBinding>("Screens", canvas.transform, true);
      m.backgroundAudio = add<AudioSource>("backgroundAudio", root.transform);
      m.backgroundAudio.clip = new AudioClip { name = "menu ambience" };
      var p = holder("Prefabs", root.transform);

      var about = add<AboutScreen>("About", p, true);
      set(about, "dataCollection", toggle<DataCollectionToggle>("dataCollection", about.transform));
      set(about, "gdprPrefab", new GDPRConsentBinding.GDPRConsentBindingPrefab { prefab = add<GDPRConsentBinding>("privacy", p, true) });
      set(screens, "aboutScreenPrefab", about);
      screens.settings = add<SettingsScreen>("settings", screens.transform, true);
      toggle<MusicToggle>("music", screens.settings.transform);
      toggle<SoundToggle>("sound", screens.settings.transform);
      toggle<AccelerometerToggle>("tilt", screens.settings.transform).enablesAccelerometer = true;
      toggle<AccelerometerToggle>("buttons", screens.settings.transform);
      screens.settings.redeemField = add<InputField>("redeemField", go("redeemCodeLine", screens.settings.transform, true).transform, true);
      set(screens.settings, "redeemCodeLine", screens.settings.redeemField.transform.parent.gameObject);
      // The offer to buy everything at once, on a screen the code keeps but never opens.
      var unlock = add<NoAdsScreen>("No Ads", screens.transform, true);
      unlock.gameObject.SetActive(false);
      set(m, "_unlockScreens", new ItemUnlockScreen[] { unlock });
      missionPopup(screens, canvas.transform);
      worldButton(screens.worldSelect = add<WorldSelectScreen>("worldSelect", screens.transform, true));
      set(screens.carSelect = add<CarSelectScreenForwarder>("carSelect", screens.transform, true), "screenPrefab", carSelectScreen(p));
      screens.play = add<PlayScreen>("play", screens.transform, true);
      screens.play.gameObject.SetActive(false);
      set(screens.play, "coinPrefab", add<Rigidbody2D>("coin", p));

      var d = add<DataForGameTypeDrasator>("Data", p);
      m.gameData = d;
      d.gamePrefabs = add<GamePrefabs>("GamePrefabs", p, true);

      var carPrefabs = cars.Select(c => {
        var s = add<CarSprites>(c.title, p);
        s.title = c.title; s.uniqueId = c.title.ToLowerInvariant().Replace(' ', '-'); s.price = c.price;
        s.types = new[] { WorldCarType.Car };
        return s;
      }).ToArray();
      var group = ScriptableObject.CreateInstance<CarsGroup>();
      group.cars = carPrefabs.Skip(1).ToArray(); // the cars to buy; each world's first car (free) is its own
      d.availableCars = group;

      var physics = physicsCar<Car>(p);
      var levelSelect = levelSelectScreen(p);
      var finish = levelFinishedScreen(p);
      var playUI = drasatorPlayUI(p, physics);
      d.worlds = Enumerable.Range(1, Worlds).Select(n => {
        var w = add<WorldBindingDrasator>(World + n, p);
        w.prefix = World + n;
        w.numberOfLevels = Levels;
        w.iapData = new PermanentIAP(new IAPListing { title = World + n }, new Price(99), $"world_{n}", Option<SweetPricingGroup>.None);
        w.cars = carPrefabs;
        w.carPhysics = physics;
        w.levelSelectScreenPrefab = levelSelect;
        w.finishScreenPrefab = finish;
        w.playUIPrefab = playUI;
        w.backgroundEither = new WorldBinding.Background { prefab = add<SpriteRenderer>(World + n + " backdrop", p).gameObject };
        return (WorldBinding) w;
      }).ToArray();

      var cm = d.currencyModule = ScriptableObject.CreateInstance<CurrencyModule>();
      set(cm, "_buyCoins", coinPacks.Select((c, i) => new VirtualCurrencyIAP(
        new IAPListing { title = $"{c.amount} coins" }, new Price(c.cents), $"coins_{i + 1}", c.amount)).ToList());
      cm.GameEnergyView = add<GameEnergyView>("fuel", p, true);
      cm.gameCoinsView = add<GameCoinsView>("coins", p, true);
      cm.dailyRewards = add<Assets.Code.Daily.DailyRewards>("Daily Rewards", p, true);
      cm.shopScreen = shopScreen(p);
      lottery(p, cm);
      if (mode != null) modeWorld(d.worlds[0], p);
      set(d, "_refillFuel", new ConsumableIAP(new IAPListing { title = "Refill fuel" }, new Price(99), "refill_fuel", Option<SweetPricingGroup>.None));

      var missions = new PlayerMissions();
      set(missions, "missionFunnel", new[] {
        mission("Win", MissionType.CompleteHighestLevel, 0, 100, 1, 1, 1, 3),
        mission("Win", MissionType.CompleteHighestLevel, 0, 100, 1, 1, 1, 3),
      });
      set(missions, "missions", new[] {
        mission("Collect 5 coins", MissionType.CollectCoins, 5, 100, 1, 1, 6, 6),
        mission("Win", MissionType.CompleteHighestLevel, 0, 150, 1, 1, 6, 6),
        mission("Drive 40 m in", MissionType.GoXMetersInEndless, 40, 200, 1, 6, 6, 6, new WorldLevelId(1, 6)),
        mission("Win without a boost:", MissionType.DontUsePowerup, 0, 150, 1, 2, 6, 6, new WorldLevelId(1, 2)),
      });
      d.playerMissions = missions;
      fillBlanks(root);
      // Set at run time, not in the scene.
      none(ref physics.customGameUIPrefab);
      none(ref screens.play.playUI);
      foreach (var c in carPrefabs) none(ref c.cargoPrefab);
    }

    // A mission bound to a level counts only there (endless distance and no-boost missions need one).
    static MissionDataEditor mission(string text, MissionType type, int goal, uint reward, uint w0, uint l0, uint w1, uint l1, WorldLevelId? level = null) =>
      new MissionDataEditor { description = text, data = new MissionData(type, goal, reward, F.opt(level).map(l => l.Value),
        new WorldLevelId(w0, l0), new WorldLevelId(w1, l1)) };

    // The car that drives (a Car; a mode's world has its own kind): a body and two wheels on wheel joints.
    static T physicsCar<T>(Transform p) where T : BaseCar {
      var car = add<T>("Car", p);
      car.gameObject.AddComponent<DrasatorPhysicsBinding>();
      Rigidbody2D piece(string name, float x, float y, int layer) {
        var b = add<Rigidbody2D>(name, car.transform, false, x, y);
        b.gameObject.layer = layer;
        return b;
      }
      car.body = piece("body", 0, 0.6f, (int) Layers.Body);
      car.body.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2.4f, 0.6f);
      car.leftWheel = piece("leftWheel", -0.9f, 0, (int) Layers.Wheel);
      car.rightWheel = piece("rightWheel", 0.9f, 0, (int) Layers.Wheel);
      foreach (var wheel in new[] { car.leftWheel, car.rightWheel }) {
        wheel.transform.SetParent(car.body.transform, true); // on the body: moving the body (a revive) moves them
        wheel.gameObject.AddComponent<CircleCollider2D>().radius = 0.4f;
        var j = car.body.gameObject.AddComponent<WheelJoint2D>();
        j.connectedBody = wheel;
        j.anchor = wheel.transform.localPosition;
      }
      set<BaseCar>(car, "centerOfMass", go("centerOfMass", car.body.transform, false, 0, -0.2f).transform);
      return car;
    }

    static LevelSelectScreenDrasator levelSelectScreen(Transform p) {
      var s = add<LevelSelectScreenDrasator>("Level Select", p, true);
      var panel = add<LevelSelectPanelGrid>("levels", s.transform, true);
      s.levelSelectPanel = panel;
      set(panel, "grid", go("page", panel.transform, true));
      var button = add<LevelButton>("level", panel.transform, true);
      set(button, "label", text("label", button.transform, ""));
      set(button, "lockGO", label("lock", button.transform, "locked"));
      set(button, "missionLabel", label("mission", button.transform, "mission"));
      set(panel, "button", button);
      set(panel, "carousel", add<Carousel>("carousel", panel.transform, true));
      return s;
    }

    static BoostIconBinding icon(BoostType t, Transform parent) {
      var b = add<BoostIconBinding>(boostName(t), parent, true);
      b.boostType = t; b.boostName = boostName(t);
      return b;
    }

    // The car select screen: a page per car, and a panel to level up the boosts (one per world from the second on).
    static CarSelectScreen carSelectScreen(Transform p) {
      var s = add<CarSelectScreen>("Car Select", p, true);
      var templates = holder("templates", s.transform);
      set(s, "boostList", boosts.Take(5).Select(t => icon(t, templates)).ToList());
      set(s, "boostBindingPrefab", add<BoostBinding>("boost", templates, true));
      set(s, "boostsGrid", go("boosts", s.transform, true).transform);
      // The play button acts on the car of the carousel's page (next/prev pick it): it says Play, or Buy and the price.
      var play = button("playButton", s.transform);
      var buy = text("buy", play.transform, "Buy");
      set(s, "playButton", play);
      set(s, "playCarButtonView", label("play", play.transform, "Play"));
      set(s, "buyCarButtonView", buy.gameObject);
      set(s, "price", text("price", buy.transform, ""));
      return s;
    }

    // Won: restart, home, next; lost: restart, home.
    static T finishScreen<T>(Transform p, out Transform won, out Transform lost) where T : LevelFinishedScreenBase {
      var s = add<T>("Level Finished", p, true);
      won = text("won", s.transform, "Level complete!").transform;
      lost = text("lost", s.transform, "Try again!").transform;
      set(s, "wonGO", won.gameObject); set(s, "lostGO", lost.gameObject);
      set(s, "restartOnWin", button("restart", won)); set(s, "homeOnWin", button("home", won)); set(s, "next", button("next", won));
      set(s, "restartOnLose", button("restart", lost)); set(s, "homeOnLose", button("home", lost));
      return s;
    }
    // The counters, each after its label, and the world's stars (a star for each level won).
    static LevelFinishedScreenDrasator levelFinishedScreen(Transform p) {
      var s = finishScreen<LevelFinishedScreenDrasator>(p, out _, out _);
      Text labelled(string label) => text(label.ToLowerInvariant(), text(label + " label", s.transform, label).transform, "");
      set(s, "timeText", labelled("Time"));
      set(s, "coinsText", labelled("Score"));
      set(internalType(go("stars", s.transform, true), "WorldTotalStars"), "text", labelled("Stars"));
      return s;
    }

    // The race's controls: pause (and its panel), the boost picker, the boost icon templates; the boosts' values: the
    // turbo's speed (the car's, faster), and each boost's times.
    static DrasatorPlayUI drasatorPlayUI(Transform p, Car car) {
      var ui = add<DrasatorPlayUI>("Play UI", p, true);
      var templates = holder("templates", ui.transform);
      var popup = add<BoostPopup>("boostPopup", ui.transform, true);
      popup.buttons = boosts.Select(t => icon(t, popup.transform)).ToArray();
      set(ui, "boostPopup", popup);
      set(ui, "boostIcons", boosts.Select(t => icon(t, templates)).ToList());
      set(ui, "controlsTutorial", add<ControlsTutorial>("tutorial", templates, true));
      set(ui, "settingsButton", button("pause", ui.transform));
      var paused = go("paused", ui.transform, true);
      set(ui, "pausePanel", paused);
      ui.restartButton = button("restart", paused.transform);
      ui.homeButton = button("home", paused.transform);
      ui.resumeButton = button("resume", paused.transform);
      set(ui, "turboParameters", turbo(car, 2));
      foreach (var (f, v) in new[] { ("turboDuration", 2f), ("breakDuration", 1f), ("jumpSpeedReduction", 2f), ("timeShiftRecordDuration", 1.5f),
        ("timeShiftReverseDuration", 1f), ("rocketDuration", 1.5f), ("rocketSpeed", 25f) }) set(ui, f, v);
      return ui;
    }
    // The turbo: the car's top speed half as much again, its push force times over.
    static RCPlayUI.CarSpeedParameters turbo(Car car, float force) {
      var t = new RCPlayUI.CarSpeedParameters(car);
      set(t, "maxSpeed", car.maxSpeed * 1.5f);
      set(t, "forceRight", car.forceRight * force);
      return t;
    }

    static ShopScreen shopScreen(Transform p) {
      var s = add<ShopScreen>("Shop", p, true);
      set(s, "tabButtons", new[] { tabButton("coinsTab", s.transform, "Coins"), tabButton("fuelTab", s.transform, "Fuel") });
      var tab = add<BuyCoinsDialogBinding>("coinsPanel", s.transform, true);
      tab.buyCoinsButtons = coinPacks.Select((c, i) => add<BuyCoinsButton>($"pack{i + 1}", tab.transform, true)).ToList();
      set(s, "buyCoinsTab", tab);
      // The fuel tab: refill by purchase, refill by watching an ad, and the time to the next unit.
      var fuel = s.buyEnergyTab = add<BuyEnergyDialogBinding>("fuelPanel", s.transform, true);
      fuel.buyRefill = tabButton("refill", fuel.transform, "Refill $0.99");
      fuel.watchVideo = tabButton("watchAd", fuel.transform, "Watch ad: +2 fuel");
      var timer = internalType(go("timer", fuel.transform, true), "RefillTimer");
      set(timer, "prefix", "Next fuel in ");
      set(timer, "timer", text("time", timer.transform, ""));
      set(s, "timeTillNext", timer);
      return s;
    }
    // A shop's tab or option: a button that says what it is.
    static TabButton tabButton(string name, Transform parent, string label) {
      var t = add<TabButton>(name, parent, true);
      t.clickForwarder = t.gameObject.AddComponent<UIClickForwarder>();
      text("label", t.transform, label);
      return t;
    }

    // The mission popup: it grows in and shrinks away; in it the mission's text (in a race, on the results), its
    // title once judged, and the reward button (which shrinks away once taken).
    static void missionPopup(ScreensBinding screens, Transform canvas) {
      var m = screens.missionPopup = add<MissionPopup>("mission", canvas, true);
      GameObject hidden(GameObject g) { g.SetActive(false); return g; }
      var popup = go("popup", m.transform, true).transform;
      set(m, "popupAnimation", grows(popup, 0.3f));
      set(m, "descriptionText", text("description", popup, ""));
      set(m, "descriptionTextIngame", text("mission", popup, ""));
      set(m, "completedGO", hidden(label("completed", popup, "Mission complete!")));
      set(m, "failedGO", hidden(label("failed", popup, "Mission failed")));
      var reward = button("reward", popup);
      text("label", reward.transform, "Take reward");
      set(m, "rewardButton", reward);
      var grow = grows(reward, 0.3f);
      grow.autoPlay = true; // the popup restarts it before it wakes up
      set(m, "rewardButtonAnim", grow);
      hidden(reward.gameObject);
    }

    // The world button: its label on the button, and beside it the mark of the current mission.
    static void worldButton(WorldSelectScreen s) {
      var b = add<WorldButton>("world", s.transform, true);
      var click = button("worldClick", b.transform);
      set(b, "worldClick", click);
      set(b, "label", text("label", click.transform, ""));
      set(b, "missionLabel", text("mission", b.transform, "mission"));
      set(s, "button", b);
    }

    // --- a level scene: the track is made of parts, end to start; levels 1-5 drive a fixed track, level 6 is endless
    static EndlessPartBinding part(string name, Transform parent, float x, int coins, float ground = 40) {
      var b = add<EndlessPartBinding>(name, parent, false, x, 0);
      b.startPos = go("startPos", b.transform).transform;
      b.endPos = go("endPos", b.transform, false, 40, 0).transform;
      b.playerStartPos = go("playerStartPos", b.transform, false, 2, 1).transform;
      b.playerFinishPos = go("playerFinishPos", b.transform, false, 36, 0).transform;
      box("ground", b.transform, ground / 2, -1, ground, 2);
      for (var i = 0; i < coins; i++) box("coin", b.transform, 10 + i * 6, 1, 0.6f, 0.6f, true, "coin");
      return b;
    }
    // The fixed track's level objects, each a trigger the car's body drives through: the camera turns to a lookout ahead,
    // comes back to the car, then rises; the first race's checkpoints (DrasatorLevelEvents 1-3); an analytics checkpoint.
    static void trackObjects(Transform part1, Transform part2) {
      GameObject trigger(string name, Transform part, float x) => box(name, part, x, 2, 1, 6, true);
      void invokes<T>(string name, Transform part, float x, Func<T, UnityAction> call) where T : Component {
        var t = trigger(name, part, x);
        var e = new UnityEvent();
        e.AddListener(call(t.AddComponent<T>()));
        set(t.AddComponent<UnityEventOnTrigger>(), "unityEvent", e);
      }
      invokes<CameraChaseEvent>("camera chase", part1, 10, c => { c.target = go("lookout", part2, false, 38, 8).transform; return c.invoke; });
      invokes<CameraResetChaseEvent>("camera back", part2, 0, c => c.invoke);
      invokes<MoveCameraOffsetOverTime>("camera up", part2, 10, c => { c.offset = new Vector3(0, 4); return c.invoke; });
      foreach (var (id, part, x) in new[] { (1, part1, 15f), (2, part1, 30f), (3, part2, 20f) })
        trigger("checkpoint " + id, part, x).AddComponent<DrasatorLevelEvents>().eventId = id;
      set(trigger("halfway", part2, 5).AddComponent<AnalyticsOnTrigger>(), "eventName", "track_halfway");
    }
    static void level() {
      var root = go("Level", null);
      var lv = root.AddComponent<Level>();
      var endless = root.AddComponent<EndlessLevel>();
      go("Start Position", root.transform, false, 2, 1);
      var templates = holder("Templates", root.transform);
      var finish = box("finish", templates, 0, 2, 1, 6, true, "finish");
      var track = Enumerable.Range(0, 2).Select(i => part("part" + (i + 1), root.transform, i * 40, 3)).ToArray();
      trackObjects(track[0].transform, track[1].transform);
      var endlessParts = Enumerable.Range(0, 2).Select(i => part("endless" + (i + 1), templates, 0, 2 + i)).ToArray();
      set(endless, "level", lv);
      set(endless, "parts", endlessParts);
      // The endless level's part every 5-10 parts: its ground ends early, the car drives off into a pit, below the death
      // line, and the run ends after 42 m or more.
      set(endless, "partsWithEvents", new[] { part("endless pit", templates, 0, 1, 12) });
      // Level 3: a wall that only the Drasator's punch (a Drasator event, in reach just before it) takes away, then a
      // 40-unit gap: a car falls in, below the death line, and a revive puts it on the far part.
      var level3 = new[] { part("part3a", root.transform, 0, 3), part("part3b", root.transform, 80, 3) };
      var wall = box("wall", level3[0].transform, 25, 2, 1, 4);
      var e = box("punch spot", level3[0].transform, 19, 1, 10, 4, true).AddComponent<DrasatorEvent>();
      e.kind = DrasatorEvent.Kind.PUNCH;
      e.drasatorTarget = wall.transform;
      e.removeOnDone = new[] { wall };
      e.forcer = add<DrasatorEventForcer>("forcer", e.transform); // the race waits for the press
      set(endless, "levels", Enumerable.Range(0, Levels - 1).Select(i => new EndlessLevel.LevelFromParts { parts = i == 2 ? level3 : track }).ToArray());
      set(endless, "finishPrefab", finish);
      set(endless, "backgroundTerrainsPrefab", add<EndlessLevelBackgroundTerrains>("background", templates));
      fillBlanks(root);
    }
  }
}
