/*
 * Plays the game's other modes through the host, namely the lottery and the firefighter, advanced,
 * rc, tank and boat worlds, by setting Scenes.mode before entering World 1. It also tests single
 * level components in small scenes that the tests build themselves. The mode tests read state
 * straight off scene objects, such as particle rates, body velocities and car speed, next to
 * host.look texts. The scene tests register a builder with SceneManager, load it and step the
 * engine before asserting. Many asserts depend on the time run between them, so each wait length
 * is part of its check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AdvancedInspector;
using Assets.Code;
using Assets.Code.Firefighters;
using Assets.Code.Models;
using Assets.Code.Performance;
using Assets.Code.Pony;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.Unlock;
using Assets.modules.code_events.Events;
using Assets.modules.code_events_fkr.Triggers;
using Host;
using Spine.Unity;
using UnityEngine;
using unity_setting_handles;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests {
  // The other modes from the host (its lottery, its --mode worlds); the level components in small scenes built here.
  public class ModesTests : HostTest {
    // World 1 as the mode's world (as the host's --mode=MODE), its level 1 played with the first car.
    void play(string mode) {
      // The mode has to be set before toWorldSelect, because the world is entered after it.
      Scenes.mode = mode;
      toWorldSelect();
      play(1);
      Assert.Equal("Play Drasator World 1 Level 1", screen);
    }
    static T find<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Reads the saved car unlock straight from PlayerPrefs, where 1 marks a permanent unlock.
    /// </summary>
    static bool unlocked(string car) => PlayerPrefs.GetInt("car-permanent|" + car) == 1;

    [Fact]
    public void theSurpriseBoxOpensTheLotteryWhereTheFirstBoxWinsACarAndExtraCarsCostCoins() {
      boot(("currency-total", 150));
      host.click("lottery");
      host.wait(1);
      Assert.Equal("Buy Box", screen);
      // The first box is priced at 100. Closing its screen returns to Start without spending.
      Assert.Contains("texts: 100", host.look());
      host.click("close");
      Assert.Equal("Start", screen);

      host.click("lottery");
      host.wait(1);
      host.click("buy");
      Assert.Equal("Lottery", screen);
      host.click("left/box");
      // Buying the box takes 150 − 100 = 50 coins, and opening it unlocks exactly one of the two
      // cars, as Assert.Single requires.
      Assert.Equal(50, coins);
      Assert.Single(new[] { "buggy", "monster-truck" }, unlocked);
      host.wait(3);
      // The other car costs 200, more than the 50 left, which brings up the not-enough-coins
      // dialog.
      host.click("car \"200\"");
      Assert.Equal("dialog: Not enough coins. Do you want to buy more? [Yes] [No]", last);
      host.click("No");
      host.console("GameCoinsModel/Add coins");
      host.click("car \"200\"");
      // The debug console command adds coins. After buying the 200 car the total is 2350, so 50 +
      // 2500 − 200 = 2350, and both cars are now unlocked.
      Assert.Equal(2350, coins);
      Assert.True(unlocked("buggy") && unlocked("monster-truck"));
      host.click("great");
      host.wait(1);
      Assert.Equal("Start", screen);

      // With the coins removed, buying another box fails: No on the dialog leaves the screen on
      // Buy Box.
      host.console("GameCoinsModel/Remove Coins");
      host.click("lottery");
      host.wait(1);
      host.click("buy");
      Assert.Equal("dialog: Not enough coins. Do you want to buy more? [Yes] [No]", last);
      host.click("No");
      Assert.Equal("Buy Box", screen);
      Assert.Empty(errors);
    }

    [Fact]
    public void theWaterCannonAimsAndWearsAFireDownAndTheMonkeyRunsSpraysItOutAndComesBack() {
      play("firefighter");
      var fire = find<FirefighterFire>();
      var flames = fire.GetComponentInChildren<ParticleSystem>();
      host.hold("water", 0.5f);
      var rate = flames.emission.rate.constantMax;
      // Half a second of water brings the flame emission rate down into 5..9. Without water it
      // holds that rate for the next half second rather than growing back.
      Assert.InRange(rate, 5, 9);
      host.wait(0.5f);
      Assert.Equal(rate, flames.emission.rate.constantMax);
      // Holding water also turns the cannon away from zero on z.
      Assert.NotEqual(0, find<FirefighterCannon>().transform.eulerAngles.z);

      host.click("monkey");
      host.click("monkey");
      // Two clicks on monkey still give a single monkey.
      var monkey = Assert.Single(Object.FindObjectsOfType<FirefighterMonkey>());
      host.wait(0.3f);
      // The monkey first runs right toward the fire. After two more seconds the fire is out: its
      // emission is 0, its collider is off and "fire!" no longer shows. The monkey then runs back
      // left with its scale flipped.
      Assert.True(monkey.body.velocity.x > 0);
      host.wait(2);
      Assert.Equal(0, flames.emission.rate.constantMax);
      Assert.False(fire.GetComponent<Collider2D>().enabled);
      Assert.DoesNotContain("fire!", host.look());
      Assert.True(monkey.body.velocity.x < 0 && monkey.transform.localScale.x < 0);
      Assert.Empty(errors);
    }

    [Fact]
    public void aWheelieABackflipAndTheStarMeetTheStuntGoalsWhoseStarsTheFinishMapAndInfoShow() {
      play("advanced");
      // Short left then right presses lift the front wheel, which the level reports as "Wheelie!".
      host.hold("LeftArrow", 0.1f);
      host.hold("RightArrow", 0.1f);
      Assert.Contains("Wheelie!", host.look());
      host.hold("Space", 1.5f);
      // One held jump of 1.5 s gives a backflip, finds the star and keeps a perfect run. The look
      // lists these messages, the run time, the star row and the mission state in this order.
      Assert.Contains("Backflip! | Star found! | Perfect run | 0:01.8 | ☆ | ★ | ☆ | ★ | done | 0:05", host.look());
      host.hold("Space", 4);
      host.wait(3);
      // At the finish all four stars are filled, and every goal of the level shows "done now" on
      // this first run, with a new record.
      Assert.Contains("★ | ★ | ★ | ★ | Do 1 backflips | done now | Finish in 5 seconds | done now | Perfect Run | done now", host.look());
      Assert.Contains("New record!", host.look());
      host.wait(3);
      host.click("restart");
      host.hold("Space", 0.3f);
      host.wait(11);
      // On the restarted run the backflip goal is again done now, but the time goal reads "done
      // before", since it was met on the first run.
      Assert.Contains("★ | ★ | ★ | ★ | Do 1 backflips | done now | Finish in 5 seconds | done before", host.look());

      host.wait(2);
      host.click("home");
      host.click("start");
      host.click("Drasator World 1");
      // World 1's level map now shows level 1 done, level 2 with the mission, and levels 3–6
      // locked under the fog.
      Assert.Contains("texts: 1 | 2 | mission | 3 | locked | 4 | locked | 5 | locked | 6 | locked | 4 | fog over levels 3-6", host.look());
      // The level info screen and panel of level 1, on the world's model.
      var world = (IRxVal<WorldModel>) typeof(Assets.Code.Screens.Screen).GetField("selectedWorld", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.screen);
      // The panel is added to an inactive object, so Unity runs its Awake only when the object is
      // activated, after fillBlanks has filled its fields.
      var hidden = new GameObject("hidden");
      hidden.SetActive(false);
      var info = new GameObject("info").AddComponent<AdvancedLevelInfoScreen>();
      var panel = hidden.AddComponent<LevelInfoPanelBinding>();
      foreach (var c in new Component[] { info, panel }) SceneBuilding.fillBlanks(c.gameObject);
      hidden.SetActive(true);
      info.init(world, null, null, null, null, null);
      info.refresh(new LevelId(0));
      // The info screen lists level 1's two goals and shows all four stars as got, matching the
      // finish screen above.
      Assert.Equal("[Do 1 backflips, Finish in 5 seconds]", info.achevmenText.text);
      Assert.Equal("(True,True,True,True)", info.starsText.text);
      Engine.click(info.controlsButtons);
      // Clicking controlsButtons switches to tilt controls: the accelerometer setting turns on,
      // the tilt control shows and the buttons hide.
      Assert.True(Settings.accelerometerControls.value && info.controlsTilt.activeSelf && !info.controlsButtons.activeSelf);
      panel.setLevel(new LevelId(0), world.value);
      Assert.Equal(new[] { "Level 1", "Level Completed", "Do 1 backflips", "Finish in 5 seconds", "Perfect Run" },
        panel.GetComponentsInChildren<Text>().Select(t => t.text));
      // The panel lists the level's name, state and three goals, and all four achievement checks
      // are shown as done.
      Assert.All(new[] { panel.achievement1, panel.achievement2, panel.achievement3, panel.achievement4 }, a => Assert.True(a.checkActive.activeSelf));
      Assert.Empty(errors);
    }

    /// <summary>
    /// The first BaseCar with no parent transform, which skips BaseCar objects placed under another
    /// object.
    /// </summary>
    static BaseCar car => Object.FindObjectsOfType<BaseCar>().First(c => !c.transform.parent);

    [Fact]
    public void theRcTurboSpeedsTheCarUpForItsTimeThenCoolsDownAndTheFinishTellsThePlace() {
      play("rc");
      var place = Option<FinishPlace>.None;
      // Records the finish place from the play screen's finished event, so the race result can be
      // checked after the drive.
      ps.finished.subscribe(NeverDisposeDisposableTracker.instance, d => place = d.finishPlaceOpt);
      var rc = (Car) car;
      var normal = rc.maxSpeed;
      host.click("turbo");
      // Turbo raises maxSpeed by half, and after 1.7 s it is back to normal. A second click right
      // after has no effect while the turbo cools down.
      Assert.Equal(normal * 1.5f, rc.maxSpeed);
      host.hold("Space", 1.7f);
      Assert.Equal(normal, rc.maxSpeed);
      host.click("turbo");
      Assert.Equal(normal, rc.maxSpeed);
      host.hold("Space", 2);
      // Two more seconds of driving finish the race in first place.
      Assert.Equal(1u, place.get.place);
      Assert.Empty(errors);
    }

    [Fact]
    public void theTankFiresABurstOfShellsWithRecoilThenItsGunCoolsDown() {
      play("tank");
      host.click("fire");
      // One click fires two shells. The car recoils backward (negative x) while every shell flies
      // forward faster than 10.
      Assert.Equal(2, Object.FindObjectsOfType<ProjectileMovement>().Length);
      Assert.True(car.body.velocity.x < 0 && Object.FindObjectsOfType<ProjectileMovement>().All(s => s.body.velocity.x > 10));
      host.click("fire");
      // A second click at once adds no shells because the gun is cooling down. After 2 s it fires
      // two more, making 4 in all, and within 5 s more they are all gone.
      Assert.Equal(2, Object.FindObjectsOfType<ProjectileMovement>().Length);
      host.wait(2);
      host.click("fire");
      Assert.Equal(4, Object.FindObjectsOfType<ProjectileMovement>().Length);
      host.wait(5);
      Assert.Empty(Object.FindObjectsOfType<ProjectileMovement>());
      Assert.Empty(errors);
    }

    [Fact]
    public void theBoatFloatsAndDrivesOnWaterRightsItselfAndMudDirtiesTheScreen() {
      play("boat");
      car.body.rotation = 180;
      host.wait(3.5f);
      // Turned upside down, the boat is still near 180 after 3.5 s and has righted itself to 0..1
      // within the next 2 s.
      Assert.InRange(car.body.rotation, 179, 181);
      host.wait(2);
      Assert.InRange(car.body.rotation, 0, 1);
      host.hold("Space", 1);
      // Driving on water keeps the boat above 1.2 in height. Driving on into mud puts "dirt!" on
      // the screen.
      Assert.True(car.body.position.y > 1.2f);
      host.hold("Space", 1);
      Assert.Contains("dirt!", host.look());
      Assert.Empty(errors);
    }

    // --- small scenes built here, as the host builds scenes: a level's parts without the race
    class Count : CodeEvent { public int n; public override void invoke() => n++; }
    static Count count() => ScriptableObject.CreateInstance<Count>();
    /// <summary>
    /// Wraps an action in a UnityEvent, for trigger fields that take a UnityEvent.
    /// </summary>
    static UnityEvent counted(Action onEvent) { var e = new UnityEvent(); e.AddListener(() => onEvent()); return e; }
    /// <summary>
    /// An object of type T at x with a trigger BoxCollider2D on it.
    /// </summary>
    static T trigger<T>(float x) where T : Component {
      var g = new GameObject(typeof(T).Name);
      g.transform.position = new Vector3(x, 0);
      g.AddComponent<BoxCollider2D>().isTrigger = true;
      return g.AddComponent<T>();
    }
    // A body that shows up at x (in a trigger there), on a layer, with a tag.
    static Rigidbody2D at(float x, int layer = (int) Layers.Body, string tag = "Untagged") {
      var b = new GameObject("body") { layer = layer, tag = tag }.AddComponent<Rigidbody2D>();
      b.gameObject.AddComponent<BoxCollider2D>();
      b.position = new Vector2(x, 0);
      return b;
    }

    [Fact]
    public void levelTriggersPushOrSetWhatTheirLayerAndTagRulesLetInAfterTheirCooldownAndRaiseTheirEventsOnceOrPerEntry() {
      // Gravity is off, so any velocity below comes only from the triggers. These are placed 10
      // apart from x 0 to 70, each with its own bodies.
      Physics2D.gravity = Vector2.zero;
      trigger<ForceOnTrigger>(0);
      trigger<ForceOnTriggerLayer>(10).layerMask = 1 << (int) Layers.Wheel;
      trigger<ForceOnTriggerTag>(20).tag = "crate";
      trigger<VelocityOnTrigger>(30);
      int once = 0, each = 0, enter = 0, exit = 0;
      SceneBuilding.set(trigger<UnityEventOnTrigger>(40), "unityEvent", counted(() => once++));
      var perEntry = trigger<UnityEventOnTrigger>(50);
      SceneBuilding.set(SceneBuilding.set(perEntry, "onlyOnce", false), "unityEvent", counted(() => each++));
      var enterExit = trigger<UnityEventOnTriggerEnterExit>(60);
      SceneBuilding.set(enterExit, "onlyOnce", false);
      SceneBuilding.set(SceneBuilding.set(enterExit, "onEnterUnityEvent", counted(() => enter++)), "onExitUnityEvent", counted(() => exit++));
      var precise = trigger<UnityEventOnTriggerEnterExitPrecise>(70);
      Count preciseIn = count(), preciseOut = count();
      SceneBuilding.set(SceneBuilding.set(precise, "onEnterCodeEvent", new CodeEvent[] { preciseIn }), "onExitCodeEvent", new CodeEvent[] { preciseOut });

      Rigidbody2D body = at(0), other = at(0, 0), wheel = at(10, (int) Layers.Wheel), bodyOnWheelPad = at(10), crate = at(20, 0, "crate"), crateOnVelocityPad = at(30, 0, "crate");
      Rigidbody2D hit1 = at(40), hit2 = at(50), miss = at(50, (int) Layers.Wheel), in1 = at(60), in2 = at(60), inPrecise = at(70);
      run(0.1f);
      // ForceOnTrigger pushes the Body-layer body to (0, 10), but not the one on layer 0. The
      // layer pad takes only Wheel, so it pushes the wheel and not the body. The tag pad pushes
      // the crate, while the velocity pad at 30 lets the layer-0 crate through untouched.
      Assert.Equal(new Vector2(0, 10), body.velocity);
      Assert.Equal(Vector2.zero, other.velocity);
      Assert.Equal(new Vector2(0, 10), wheel.velocity);
      Assert.Equal(Vector2.zero, bodyOnWheelPad.velocity);
      Assert.Equal(new Vector2(0, 10), crate.velocity);
      Assert.Equal(Vector2.zero, crateOnVelocityPad.velocity);
      var tooSoon = at(0);
      run(0.9f);
      // A body arriving 0.1 s after the first push is not pushed within the next 0.9 s. One
      // arriving after that is pushed, since the pad's cooldown has passed.
      Assert.Equal(Vector2.zero, tooSoon.velocity);
      var later = at(0);
      run(0.1f);
      Assert.Equal(new Vector2(0, 10), later.velocity);
      var fast = at(30);
      fast.velocity = new Vector2(50, 0);
      run(0.02f);
      // The velocity pad replaces the body's velocity: (50, 0) becomes (0, 10).
      Assert.Equal(new Vector2(0, 10), fast.velocity);

      at(40); at(50);
      run(0.1f);
      // With the two new bodies, the once-only event at 40 has still fired only once. The
      // per-entry event at 50 has fired twice: once for hit2 and once for the new body, while
      // miss, on the Wheel layer, counts for nothing.
      Assert.Equal((1, 2), (once, each));
      Assert.Equal((1, 0, 1, 0), (enter, exit, preciseIn.n, preciseOut.n));
      in1.position = new Vector2(100, 0);
      run(0.1f);
      // Enter fired once for the two bodies at 60. Exit waits until the last of them leaves, so
      // moving in1 out does not fire it, and moving in2 out does. The precise trigger counts the
      // same way.
      Assert.Equal((1, 0), (enter, exit));
      in2.position = inPrecise.position = new Vector2(100, 0);
      run(0.1f);
      Assert.Equal((1, 1, 1, 1), (enter, exit, preciseIn.n, preciseOut.n));
    }

    // Builds a scene as the host does (Awake and OnEnable once the builder is done) and loads it.
    static void scene(Action build) {
      // The builder is registered under "test" and loaded. One engine step lets the new scene's
      // components run before the test reads them.
      SceneManager.register("test", build);
      SceneManager.LoadScene("test");
      Engine.step();
    }
    // An object of the scene (blanks filled: its art).
    static T add<T>(string name, Transform parent = null) where T : Component {
      // Every object gets a RectTransform, so UI components work on it. A null parent leaves it at
      // the scene root.
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      var c = go.AddComponent<T>();
      SceneBuilding.fillBlanks(go);
      return c;
    }
    /// <summary>
    /// A 64×64 sprite with its pivot at the centre, for fields that need some art.
    /// </summary>
    static Sprite sprite() => Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.one / 2);

    [Fact]
    public void thePonySkinDrawsItsCurrentSkeletonsMeshItsTrailWidensWithSpeedAndItsTabShowsItsState() {
      PonySkinHelper skin = null;
      SkeletonAnimation pony = null, unicorn = null;
      PonyTrailSizer trail = null;
      PonyTabButton tab = null;
      scene(() => {
        skin = add<PonySkinHelper>("skin");
        skin.gameObject.AddComponent<MeshFilter>();
        skin.gameObject.AddComponent<MeshRenderer>().enabled = false;
        (pony, unicorn) = (add<SkeletonAnimation>("pony"), add<SkeletonAnimation>("unicorn"));
        trail = add<PonyTrailSizer>("trail");
        trail.trailWidthRange = new RangeFloat { min = 0.1f, max = 0.5f };
        (trail.maxMoveSpeed, trail.changeSpeed) = (30, 10);
        tab = add<PonyTabButton>("tab");
        (tab.active, tab.inactive) = (sprite(), sprite());
      });
      var mesh = skin.GetComponent<MeshFilter>();
      skin.setAnimation(pony);
      Engine.step();
      // After one step with the pony skeleton set, the skin's renderer is on and its mesh filter
      // holds a mesh.
      Assert.True(skin.GetComponent<MeshRenderer>().enabled && mesh.sharedMesh);
      skin.setAnimation(unicorn);
      unicorn.enabled = false;
      mesh.sharedMesh = null;
      Engine.step();
      // A disabled skeleton gives the skin no mesh, so the cleared mesh stays empty until the
      // unicorn is enabled again.
      Assert.Null(mesh.sharedMesh);
      unicorn.enabled = true;
      Engine.step();
      Assert.NotNull(mesh.sharedMesh);

      // The trail starts at its minimum width of 0.1.
      Assert.Equal(0.1f, trail.trail.startWidth);
      for (var i = 0; i < 60; i++) { trail.transform.position += new Vector3(0.5f, 0); Engine.step(); }
      // Moving 0.5 per frame for 60 frames widens the trail to near its 0.5 maximum. A second at
      // rest narrows it back to near 0.1.
      Assert.InRange(trail.trail.startWidth, 0.45f, 0.5f);
      run(1);
      Assert.InRange(trail.trail.startWidth, 0.1f, 0.15f);
      Time.timeScale = 0; // paused: no time passes, the width holds
      Engine.step();
      Time.timeScale = 1;
      Engine.step();
      Assert.InRange(trail.trail.startWidth, 0.1f, 0.15f);
      tab.setActive(true);
      // The tab's background shows the active sprite when set active and the inactive one
      // otherwise.
      Assert.Same(tab.active, tab.back.sprite);
      tab.setActive(false);
      Assert.Same(tab.inactive, tab.back.sprite);
    }

    [Fact]
    public void theRefillScreenPushesItsEventsAndTheUnlockScreensShowTheirBuyButtonsOncePricedAndDropTheNoAdsOffer() {
      RefillEnergyScreen refill = null;
      CarUnlockScreen unlock = null;
      NoAdsScreen noAds = null;
      scene(() => {
        refill = add<RefillEnergyScreen>("refill");
        unlock = add<CarUnlockScreen>("car unlock");
        noAds = add<NoAdsScreen>("no ads");
        SceneBuilding.set(noAds, "noAdsObjectsToEnable", new[] { new GameObject("thanks") });
        SceneBuilding.set(noAds, "noAdsObjectsToDisable", new[] { new GameObject("offer") });
      });
      var events = new Subject<ScreenEvent>();
      var got = new List<ScreenEvent>();
      events.subscribe(NeverDisposeDisposableTracker.instance, got.Add);
      // All three screens share one event subject, so got gathers what they push in click order.
      foreach (var s in new Assets.Code.Screens.Screen[] { refill, unlock, noAds }) s.init(null, events, null, null, null, null);
      var panel = refill.gasRefillPanel;
      foreach (var button in new[] { panel.freeRefill.gameObject, panel.buyRefill.gameObject, panel.watchVideo.gameObject, panel.closeButton })
        Engine.click(button);
      Assert.Equal(new[] { ScreenEventRefillClicked.Mode.Free, ScreenEventRefillClicked.Mode.Buy, ScreenEventRefillClicked.Mode.WatchAd },
        got.OfType<ScreenEventRefillClicked>().Select(e => e.mode));
      // The free, buy and video buttons each push a refill event with their mode, and the close
      // button pushes Back last.
      Assert.IsType<ScreenEventBackClicked>(got.Last());

      // The buy buttons stay hidden until a price is set. hasActiveButtons is still true while
      // buyWithCoins is shown, and false once it is hidden.
      Assert.False(unlock.buyOneItem.gameObject.activeSelf || unlock.buyAllContent.gameObject.activeSelf);
      Assert.True(unlock.hasActiveButtons);
      unlock.buyWithCoins.gameObject.SetActive(false);
      Assert.False(unlock.hasActiveButtons);
      IAPState priced(int cents) => new IAPState(new PermanentIAP(new IAPListing(), new Price(cents), "item", Option<SweetPricingGroup>.None));
      unlock.setItemPrice(priced(99));
      unlock.setAllContentPrice(priced(599));
      Assert.True(unlock.buyOneItem.gameObject.activeSelf && unlock.buyAllContent.gameObject.activeSelf && unlock.hasActiveButtons);
      // Prices are given in cents: 99 shows as $0.99 and 599 as $5.99, and both buy buttons show.
      Assert.Equal(new[] { "$0.99", "$5.99" }, unlock.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != ""));
      noAds.disableNoAds();
      // disableNoAds shows the thanks object and leaves the offer no longer found among active
      // objects.
      Assert.True(GameObject.Find("thanks").activeSelf && !GameObject.Find("offer"));
    }

    [Fact]
    public void theSmallComponentsAnimateTilesSwayFitSoundShowCarsAndTimePhysics() {
      Settings.init(); // the sound switch as a fresh game reads it, not as an earlier test left it
      MeshRenderer tile1 = null, tile2 = null, other = null;
      WindySprite grass = null;
      AspectRatioScalerNew frame = null;
      Transform fitted = null;
      BaseCar car = null;
      CarAudioWithSick audio = null;
      CarSprites jeep = null;
      CarButtonLockable lockable = null;
      CarButtonWon won = null;
      var source = new Material(Shader.Find("Sprites/Default"));
      scene(() => {
        MeshRenderer tile(string name, Material m) { var r = add<Animated>(name).gameObject.AddComponent<MeshRenderer>(); r.sharedMaterial = m; return r; }
        (tile1, tile2) = (tile("tile1", source), tile("tile2", source));
        other = tile("other", new Material(source)); // another sheet animates too
        grass = add<WindySprite>("grass");
        grass.sprite = sprite();
        frame = add<AspectRatioScalerNew>("frame");
        SceneBuilding.set(SceneBuilding.set(frame, "originalWidth", 1080f), "originalHeight", 1920f);
        SceneBuilding.set(frame, "target", fitted = new GameObject("fitted", typeof(RectTransform)).transform);
        car = add<BaseCar>("car");
        audio = add<CarAudioWithSick>("audio", car.transform);
        var templates = new GameObject("templates");
        templates.SetActive(false);
        jeep = add<CarSprites>("Jeep", templates.transform);
        jeep.title = "Jeep";
        jeep.carShadow.sprite = sprite();
        lockable = add<CarButtonLockable>("lockable");
        won = add<CarButtonWon>("won");
        add<PerformanceTest>("performance");
      });
      for (var i = 0; i < 12; i++) Engine.step();
      // After the steps, the two tiles that started on the same material share one new copy of it,
      // so the source material is never changed. That copy has texture scale 0.25 and offset 0.5.
      Assert.Same(tile1.sharedMaterial, tile2.sharedMaterial);
      Assert.NotSame(source, tile1.sharedMaterial);
      Assert.Equal((new Vector2(0.25f, 0.25f), new Vector2(0.5f, 0.5f)), (tile1.sharedMaterial.mainTextureScale, tile1.sharedMaterial.mainTextureOffset));
      Assert.Equal(Vector2.zero, source.mainTextureOffset);
      Assert.NotSame(tile1.sharedMaterial, other.sharedMaterial);
      // A tile on another material gets its own copy, and it shows the same offset as the others.
      Assert.Equal(tile1.sharedMaterial.mainTextureOffset, other.sharedMaterial.mainTextureOffset);

      var mesh = grass.GetComponent<MeshFilter>();
      // The grass mesh has the red vertex values 0, 255, 255, 0, and disabling the component
      // removes the mesh.
      Assert.Equal(new byte[] { 0, 255, 255, 0 }, mesh.sharedMesh.colors32.Select(c => c.r));
      grass.enabled = false;
      Assert.Null(mesh.sharedMesh);

      ((RectTransform) frame.transform).sizeDelta = new Vector2(540, 1200);
      // The frame is 540×1200 against an original of 1080×1920. The target is scaled by the
      // smaller ratio, 540/1080 = 0.5, rather than 1200/1920 = 0.625.
      Assert.Equal(Vector3.one * 0.5f, fitted.localScale);

      car.body.velocity = new Vector2(20, 0);
      audio.init(car, null);
      audio.fixedUpdate(true);
      Engine.step();
      var sound = audio.GetComponent<AudioSource>();
      Assert.True(sound.isPlaying && sound.loop);
      // At a speed of 20 the looping engine sound plays at pitch 1.8. Turning sounds off brings
      // its volume to 0.
      Assert.Equal(1.8f, sound.pitch, 3);
      Settings.soundsEnabled.value = false;
      Engine.step();
      Assert.Equal(0, sound.volume);
      car.materialChanged = true;
      audio.fixedUpdate(true);
      // A material change swaps in the sick clip, and the normal clip comes back once the flag
      // clears.
      Assert.Same(audio.sickAudio, sound.clip);
      car.materialChanged = false;
      audio.fixedUpdate(true);
      Assert.Same(audio.audioClip, sound.clip);
      Settings.soundsEnabled.value = true;
      audio.onlyOnTouch = true; // its wheels touch nothing: the sound stays faded out
      run(1);
      Assert.InRange(sound.volume, 0, 0.5f);

      var model = CarsSkinModel.a(jeep);
      lockable.setModel(model);
      won.setModel(model);
      var icon = lockable.GetComponentInChildren<CarSprites>();
      // The lockable button shows a copy of the car on the UI layer at scale 30.
      Assert.Equal(((int) SRLayers.UI, Vector3.one * 30), (icon.gameObject.layer, icon.transform.localScale));
      Assert.Equal(("Jeep", true, false), (lockable.carName.text, lockable.lockGO.activeSelf, lockable.playButton.activeSelf));
      model.unlockTemporary();
      // A locked car shows its name, the lock and no play button. A temporary unlock swaps the
      // lock for the play button.
      Assert.Equal((false, true), (lockable.lockGO.activeSelf, lockable.playButton.activeSelf));
      Assert.NotNull(won.GetComponentInChildren<CarSprites>());

      SceneManager.register("next", () => { });
      SceneManager.LoadScene("next");
      run(0.5f);
      // After a new scene is loaded there is still exactly one PerformanceTest.
      Assert.Single(Object.FindObjectsOfType<PerformanceTest>());
      Assert.Empty(errors);
    }
  }
}
