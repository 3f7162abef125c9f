/*
 * Wires the game's menu screens, navigation, music, ads and level loading together around one
 * ScreenController. The constructor stores the injected parts, restores the saved boost type,
 * initialises the screens and picks the current mission. init must then be called once to create
 * the back and settings buttons and to subscribe to every click, screen event, level finish and ad
 * trigger, with screenChanged subscribed last. Picking a level runs loadSelectedLevel and then
 * loadLevel, which loads the scene and hands over to afterLevelLoad when Level.onLevelStart fires.
 * Virtual hooks let subclasses change navigation, event handling and level completion.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Currency;
using Assets.Code.Endless;
using static Assets.Code.Endless.PlayerMissions;
using Assets.Code.GameType;
using Assets.Code.Init.Visuals;
using System.Collections.Generic;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.Unlock;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.scenes;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using pzd.lib.functional;
using tlplib.reactive;
using BFSWP8Goodies;
using com.beltelor.LORVARELGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;
using _soundsScripts;
using tuple;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using com.beltelor.LORVARELGame.AdNetworks;
using Assets.Code.GameModes;
using boost_packs.visuals;
using boost_packs;
using com.beltelor.LORVARELLib.Unity;
using Screen = Assets.Code.Screens.Screen;

namespace Assets.Code.Init {
    public class ScreensInitPart {
        /// <summary>
        /// Guards loadLevel. Only MENU accepts a new load. loadLevel moves it to LOADING when the
        /// scene load starts, the start handler moves it to PLAYING, and screenChanged returns it
        /// to MENU on any screen that is not a PlayScreen.
        /// </summary>
        enum LoadState {
            MENU,
            LOADING,
            PLAYING
        }

        protected readonly LORVARELAnalytics analytics;
        protected readonly ITLPIAB iab;
        readonly Option<RateUs> rateUs;
        protected readonly DialogFactory dialogFactory;
        public readonly ScreenController sc;
        public readonly bool useParentalGate;

        public Option<CarsSkinModel> selectedCar { get; private set; }

        protected LevelNumber selectedLevelNumber;
        public IRxRef<WorldModel> selectedWorld { get; }
        protected readonly ScreensBinding screens;
        protected readonly RectTransform additionalButtonsPanel;

        /// <summary>
        /// Static, so every instance shares the last active screen. It is set from
        /// sc.activeWithChangeData and stays None until the first screen change.
        /// </summary>
        static public Option<Screen> currentScreenOpt { get; private set;  } = Option<Screen>.None;
        readonly DataForGameTypeDrasator gameData;
        readonly ImmutableArray<WorldModel> wModels;
        /// <summary>
        /// Built anew on each read from the selected world's title, level number and car. The
        /// mission flag is true only when a current mission exists and applies to this world and
        /// level, given the highest unlocked one. Reading it dereferences selectedWorld.value, so a
        /// world must be selected.
        /// </summary>
        protected RaceEventData raceEventAnalyticsData => new RaceEventData(
            selectedWorld.value.binding.iapData.defaultLanguageListing.title,
            selectedLevelNumber.value,
            currentMission.value.fold<bool>(
                () => false,
                (mission) => mission.isMissionForWorldLevel(
                    new WorldLevelId(selectedWorld.value.worldNr, (uint)selectedLevelNumber.value),
                    highestWorldLevelUnlocked() 
                    )
                ),
            selectedCar.fold("No car selected", c => c.title)
            );
        /// <summary>
        /// True when exactly one world model is passed in; onStartClickChangeScreen then skips
        /// world select and goes straight to car select.
        /// </summary>
        readonly bool singleLevelPack;
        protected readonly AdsInitPart adsPart;
        readonly  Ferr2DT_PathTerrain menuTerrain;
        readonly ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens;
        readonly Tpl<GameCoinsModel, GameCoinsView> gameCoinsTpl;
        protected Option<Act<BoostType>> boostSelected = F.none<Act<BoostType>>();

         private readonly IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig;
        readonly IDisposableTracker tracker = NeverDisposeDisposableTracker.instance;

        /// <summary>
        /// Counts finished level loads. afterLevelLoad increments it, and the load handler reads
        /// levelsLoaded + 1 as the number of the load still in progress.
        /// </summary>
        uint levelsLoaded = 0;

        /// <summary>
        /// Taken from the play camera in the constructor; screenChanged restores it on screens
        /// without a background and uses menuCullingMask on screens with one.
        /// </summary>
        readonly int defaultCullingMask;
        readonly int menuCullingMask = SRLayers.Menu.mask ;
        protected RectTransform settingsButton;
        protected RectTransform backButton;
        /// <summary>
        /// Seeded in the constructor for the highest unlocked world level; later read when screens
        /// change and when the play screen is built.
        /// </summary>
        protected RxRef<Option<MissionDataWithDesc>> currentMission = new RxRef<Option<MissionDataWithDesc>>(F.none<MissionDataWithDesc>());
        /// <summary>
        /// Assigned in init. The pause and level-finished ad paths both call it, so those events
        /// must not arrive before init has run.
        /// </summary>
        protected Action<AE_AdShown.ShownAdType, NazaraApi.AdCloseResult> reportView;
        LoadState loadState = LoadState.MENU;

        public ScreensInitPart(
            DataForGameType gameData, ImmutableArray<WorldModel> wModels, ScreensBinding screens,
            Option<RateUs> rateUs,
            RectTransform additionalButtonsPanel,
            IRxRef<WorldModel> selectedWorld,
            AdsInitPart adsPart,
            Ferr2DT_PathTerrain menuTerrain, 
            ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens, LORVARELAnalytics analytics, ITLPIAB iab, DialogFactory dialogFactory, Future<Texture2D> mainLogoTextureReplacement, IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig, DataCollectionConsent lawSet,
            Option<Tpl<GameCoinsModel,GameCoinsView>> gameCoinsTpl = default(Option<Tpl<GameCoinsModel,GameCoinsView>>),
            IEnumerable<Screen> additionalScreens = null,
            bool useParentalGate = false
        ) {
            this.screens = screens;
            this.rateUs = rateUs;
            this.additionalButtonsPanel = additionalButtonsPanel;
            // The cast throws InvalidCastException if gameData is any other DataForGameType
            // subclass.
            this.gameData = (DataForGameTypeDrasator) gameData;
            this.wModels = wModels;
            this.adsPart = adsPart;
            this.menuTerrain = menuTerrain;
            this.buyWholeGameScreens = buyWholeGameScreens;
            this.dialogFactory = dialogFactory;
            this.lorvarelConfig = lorvarelConfig;
            this.gameCoinsTpl = gameCoinsTpl.get;
            this.analytics = analytics;
            this.iab = iab;
            this.selectedWorld = selectedWorld;
            this.useParentalGate = useParentalGate;
            // Example: wModels with one world sets this to true; with three worlds it is false.
            singleLevelPack = wModels.Length == 1;
            // A null argument becomes an empty array, so screens.init always receives a
            // collection.
            additionalScreens = additionalScreens ?? ImmutableArray<Screen>.Empty;

            // Init boost types
            var boostTypePref = PrefVal.player.integer("drasator-boost-type", (int) BoostType.NONE);
            // The saved integer is wrapped in a reactive ref. Each later value written to it is
            // stored back to the preference, so the chosen boost type persists across sessions.
            var rxBoostTypePref = RxRef.a((BoostType) boostTypePref.value);
            rxBoostTypePref.subscribe(tracker, t => boostTypePref.value = (int)t);

            // Runs before the controller is built, so ScreenController receives screens that are
            // already initialised.
            screens.init(additionalScreens, lawSet);
            // screenAction is handed in as a callback; subclasses supply behaviour by overriding
            // it.
            sc = new ScreenController(screens, selectedWorld, analytics, rxBoostTypePref, screenAction, dialogFactory);
            // On each active-screen change, both the analytics screen name in settings and the
            // static currentScreenOpt are updated from the same change data.
            sc.activeWithChangeData.subscribe(tracker, data => {
                LORVARELSettings.currentScreen = data.some().map(d => d.screen.analyticsScreenName);
                currentScreenOpt = data.some().map(d => d.screen);
            });

            // wModels[0] must exist. Its play icon goes to the start screen, so an empty world
            // list throws here. gameCoinsTpl._1 is the coins model unwrapped above.
            screens.start.init(rateUs, lorvarelConfig.future, gameData.logoUiPrefab, wModels[0].binding.playIcon, mainLogoTextureReplacement, adsPart.nazaraAds, this.gameCoinsTpl._1);
            screens.settings.init(iab);
            foreach (var r in rateUs) r.init(lorvarelConfig.future, dialogFactory.pool);
            // Read after screens.init and before any screen change can swap it, so it holds the
            // play camera's own mask.
            defaultCullingMask = screens.play.camera.cullingMask;

            // Mission names are built from each world's default title in world order, and they
            // must be set before the first currentMission lookup below.
            this.gameData.playerMissions.init(gameData.worlds.Select(w => w.iapData.defaultLanguageListing.title).ToArray());
            currentMission.value = this.gameData.playerMissions.currentMission(highestWorldLevelUnlocked());
        }

        /// <summary>
        /// Empty hook that ScreenController invokes; subclasses override it to react to the screen
        /// passed in.
        /// </summary>
        protected virtual void screenAction(MonoBehaviour screen) { }

        /// <summary>
        /// Second setup phase; it must run once after construction. It creates backButton and
        /// settingsButton, which screenChanged dereferences, and it subscribes screenChanged itself
        /// at the very end.
        /// </summary>
        public virtual void init(
            IRxRef<bool> cmcInScreens,
            WorldSelectScreen backing, Camera canvasCamera, IRxVal<ScreenPosition> mouse
        ) {
            screens.worldSelect.init(backing, canvasCamera, mouse, wModels, dialogFactory);

            currentMission.subscribe(tracker, (Option<MissionDataWithDesc> missionOpt) => {
                    missionOpt.voidFold(
                        delegate {
                            if (Log.d.isDebug()) Log.d.info("Mission - none");
                        },
                        (mission) => {
                            if (Log.d.isDebug()) Log.d.info($"Mission {mission.data.type} , description - {mission.description}");
                        });
            });

             backButton = gameData.gamePrefabs.backButton.clone(
                parent: additionalButtonsPanel);
            backButton.gameObject.uiClick().subscribe(tracker, a => {
                analytics.report(new AE_UIButtonClick("Back"));
                sc.back();
            });

            screens.start.start.onClick.subscribe(tracker, a => {
                analytics.report(new AE_UIButtonClick("Start"));
                analytics.report(new AE_DrasatorHomeScreen(DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.TapPlay));
                    onStartClickChangeScreen();
            });

            // Any clicked car becomes selectedCar, even a locked one. Only an unlocked car moves
            // on through carSelected. The analytics event records whether the car was locked.
            screens.carSelect.carClick.subscribe(tracker, car => {
                selectedCar = car.some();
                var isUnlocked = car.isUnlocked.value;
                if (isUnlocked) {
                    carSelected();
                }
                
                analytics.report(new AE_CarSelected(car.uniqueId, !isUnlocked));
            });

            // Clicks are ignored unless world select is the active screen. A world is playable
            // when it is permanently unlocked or still inside its timed unlock. A locked world is
            // still stored as selectedWorld, but the screen does not change.
            screens.worldSelect.worldClick.subscribe(tracker, w => {
                if (sc.active.value != screens.worldSelect) {
                    return;
                }

                selectedWorld.value = w;
                var isUnlocked = w.isUnlocked.value || w.isUnlockedTimed;

                analytics.report(new AE_WorldSelected(selectedWorld.value.name, !isUnlocked));

                if (isUnlocked) {
                    sc.changeScreen(onWorldSelectClickChangeScreen);
                }
                // Reported for every accepted click, whether the world was unlocked or not.
                analytics.report(AE_FirstRace.Action.PlayTordariaWorldSelected);
            });

            // Hides the buy-whole-game content on each listed screen when the menus are set up.
            buyAllSetActive(false, false, buyWholeGameScreens, screens);
            // A level that the world's canPlayLevel rejects is dropped before selectedLevelNumber
            // changes, so the previous selection is kept.
            screens.levelSelect.levelClick.subscribe(tracker, level => {
                if (!selectedWorld.value.canPlayLevel(level)) {
                    return;
                }
                selectedLevelNumber = level;
                levelSelected(screens.levelSelect.analyticsScreenName);
            });

            // The lambda below captures this local, so it keeps its value across events. Starting
            // at Int32.MinValue means the first click can never match a real frame count.
            int lastScreenEventFrame = Int32.MinValue;
            sc.eventStream.subscribe(tracker, e => {
                // Only button clicks are throttled; other events pass even within one frame.
                // Example: two ScreenButtonClickEvents in frame 120 leave the second one ignored.
                if (e is ScreenButtonClickEvent) {
                    // Disallow multiple button events in same frame.
                    if (lastScreenEventFrame == Time.frameCount) {
                        if (Application.isEditor) Log.d.error($"Ignoring multiple button events per frame: [{e}]");
                        return;
                    }
                    lastScreenEventFrame = Time.frameCount;
                }
                if (Log.d.isDebug()) Log.d.debug($"Screen Controller event: {e}");
                // A false result only logs an error. The event is not retried or passed on.
                var success = handleScreenEvent(e);
                if (!success) Log.d.error($"Unhandled screen event: {e}");
            });

            // Winning level 5 counts as completing the world. If a world numbered worldNr + 1
            // exists and is still locked, it is unlocked permanently and its number is passed on.
            // Example: winning level 5 of world 2 while world 3 is locked unlocks world 3 and
            // passes Some(3).
            screens.play.finished.subscribe(tracker, data => {
                var nextWorldNr = selectedWorld.value.worldNr + 1;
                var nextWorldOpt = F.opt(wModels.FirstOrDefault(m => m.worldNr == nextWorldNr));
                var nextWorldUnlocked = F.none<uint>();
                // a World has been completed
                if (selectedLevelNumber.value == 5 && data.won) {
                    foreach ( var nextWorld in nextWorldOpt )
                        // There is a next world
                        if ( !nextWorld.isUnlocked.value ) {
                            nextWorldUnlocked = nextWorld.worldNr.some();
                            nextWorld.unlockPermanently();
                        }
                }
                // Runs before the lock check below, so the result is recorded even when the
                // world's time has just expired.
                onLevelCompleted(data, nextWorldUnlocked);

                // Lives are up.
                if ( !selectedWorld.value.isUnlocked.value
                    // Time for world unlock is up
                    && !selectedWorld.value.isUnlockedTimed
                ) {
                    // When the world is neither permanently nor timed-unlocked any more, the
                    // player goes back to world select with a notice instead of seeing the results
                    // screen.
                    sc.backTo(screens.worldSelect);
                    dialogFactory.createShortInfo("Time over", "Close");
                } else {
                    sc.changeScreen(screens.levelFinished);
                }
            });

            settingsButton = gameData.gamePrefabs.settingsButton.clone(
                parent: additionalButtonsPanel);
            settingsButton.gameObject.uiClick().subscribe(tracker, a => {
                analytics.report(new AE_DrasatorHomeScreen(DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.TapSettings));
                sc.changeScreen(screens.settings);
            });

            // A COMPLETED close reason is reported as Watch, and every other reason as Skip. The
            // report includes coins, the highest unlocked level, the car and the active screen.
            reportView = (type, result) => {
                analytics.report(new AE_AdShown(gameCoinsTpl._1.coins,
                    highestWorldLevelUnlocked(), selectedCar, sc.active.value,
                    DrasatorPrefs.instance.isPayingUser,
                    type, AE_AdShown.ShownAdVideoType.Forced,
                    result.reason == NazaraApi.AdCloseReason.COMPLETED ? AE_AdShown.ShownAdVideoAction.Watch : AE_AdShown.ShownAdVideoAction.Skip,
                    result.errorInBetween, result.adNetwork
                ));
            };

            var adNumber = 0;
            // Ads run only from the third session on, or once the first world has three completed
            // levels. Example: session 2 with 1 level done shows no ad; session 2 with 3 levels
            // done does.
            screens.levelFinished.showInterstitial.subscribe(tracker, _ => {
                // Tries interstitial after level 3
                if (DrasatorPrefs.instance.sessionNumber >= 3 || wModels[0].levelsCompleted.value >= 3) {
                    adNumber++;
                    foreach (var ads in adsPart.nazaraAds) {
                        // Set only when a nazara ads instance is present. A video is preferred
                        // and an interstitial is the fallback, and each result is reported through
                        // reportView.
                        sc.setAdInvokedToTrue();
                        if (ads.isVideoAvailable()) {
                            var prom = ads.showVideo();
                            prom.onComplete(result => reportView(AE_AdShown.ShownAdType.Video, result));
                        } else {
                            var prom = ads.showAd();
                            prom.onComplete(result => reportView(AE_AdShown.ShownAdType.Interstitial, result));
                        }
                    }

                    // The second ads system shows its own interstitial independently of the first,
                    // so both can run for one trigger.
                    foreach ( var ads in adsPart.lorvarelAds )
                        ads.showInterstitial(screens.levelFinished.analyticsScreenName);
                }

                // The rate-us prompt appears on every trigger, even when the ad gate above is not
                // met.
                foreach ( var r in rateUs ) 
                    r.show();
            });

            // Both players loop, and the subscription below starts and stops them; neither plays
            // on creation.
            var backgroundMusic = createPlayer(gameData.gameBackgroundMusic);
            var menuMusic = createPlayer(gameData.menuMusic);

            var isGameLoading = RxValOps.map(sc.active, _ => _ is LoadingScreen);
            // True only while a PlayScreen is active and not paused. DrasatorPlayUI's pause value
            // is used in place of the screen's own. Any other screen gives a constant false.
            var isPlaying = RxValOps.flatMap(sc.active, s =>
                F.opt(s as PlayScreen)
                    .map(ps => ps.playUI is DrasatorPlayUI ui ? ui.isPaused : ps.isPaused)
                    .fold<IRxVal<bool>>(RxVal.cached(false), paused => RxValOps.map<bool, bool>(paused, p => !p))
            );

            // The revive screen counts as in-level, so level music keeps playing through it.
            IRxVal<bool> isInPlayScreen = RxValOps.map(sc.active, (active) => active is PlayScreen || active is ReviveScreen);

            // With music enabled, exactly one track plays: level music on play and revive screens,
            // menu music everywhere else. Disabling music stops both.
            ObservableOps.zip(Settings.musicEnabled, isInPlayScreen).subscribe(tracker, t => t.ua((enabled, isLevel) => {
                if (enabled && isLevel)
                    backgroundMusic.play();
                else
                    backgroundMusic.stop();
                if (enabled && !isLevel)
                    menuMusic.play();
                else
                    menuMusic.stop();
            }));

            var gameRunning = ObservableOps.zip(isPlaying, isGameLoading);
            // cmcInScreens is false only while gameplay runs unpaused and nothing is loading.
            // Example: an unpaused PlayScreen gives isPlaying true and loading false, so the value
            // is false; pausing makes it true.
            ObservableOps.map(gameRunning, t => t.ua(((_isPlaying, _isGameLoading) =>  !_isPlaying || _isGameLoading))).subscribe(tracker, show => cmcInScreens.value = show);
            // Subscribed last because screenChanged uses settingsButton and backButton, which are
            // created earlier in this method.
            sc.active.subscribe(tracker, screenChanged);
        }

        /// <summary>
        /// DontDestroyOnLoad keeps the player alive across the scene loads made by loadLevel. Each
        /// call creates a new GameObject, so every run of init adds two more players.
        /// </summary>
        static ContinuousSoundPlayer createPlayer(ContinuousSoundInfo si) {
            var go = new GameObject("Background music");
            UnityEngine.Object.DontDestroyOnLoad(go);
            var player = go.AddComponent<ContinuousSoundPlayer>();
            player.init(si, isPersistentSound: false, loop: true);
            return player;
        }

        /// <summary>
        /// Passes restarted as false; handleScreenEvent's restart path calls loadSelectedLevel
        /// directly with true.
        /// </summary>
        protected virtual void levelSelected(string screenName) {
            loadSelectedLevel(false, screenName);
        }

        protected virtual void carSelected() {
            sc.changeScreen(screens.levelSelect);
        }

        /// <summary>
        /// Runs on every active-screen change and brings the buttons, terrain, camera, rate-us
        /// prompt and no-ads flag in line with the new screen.
        /// </summary>
        protected virtual void screenChanged(Screen screen) {
            // Returning to start resets the selection to the first world, so single-pack flows,
            // which skip world select, always use it.
            if(screen is StartScreen) {
                selectedWorld.value = wModels[0];
            }

            if (screen is LevelSelectScreenForwarder) {
                screens.levelSelect.currentScreen.missionPopupLevelSelect.initInfo(
                    currentMission.value.map(data => data.description).getOrElse("No active mission")
                    );

                screens.levelSelect.currentScreen.levelSelectPanel.initMission(
                    currentMission.value, highestWorldLevelUnlocked());
            }

            if(screen is WorldSelectScreen) {
               screens.worldSelect.initMission(
                    currentMission.value, highestWorldLevelUnlocked());

            }
            
            // The rate-us prompt stays visible only on the level-finished screen and is hidden on
            // every other screen.
            if (!(screen is LevelFinishedScreenForwarder)) {
                foreach (var r in rateUs)
                    r.hide();
            }

            // canShowNoAds is true when no lorvarelAds instance exists or its mode is no_ads.
            var adsActive = adsPart.lorvarelAds.map(ads => ads.mode.value != AdMode.no_ads).getOrElse(false);
            adsPart.canShowNoAds.value = !adsActive;

            settingsButton.gameObject.SetActive(screen is StartScreen);
            menuTerrain.gameObject.SetActive(screen.useBackground);

            // Background screens move the play camera to the menu position and switch to the menu
            // culling mask; other screens keep their camera position and use the default mask.
            if (screen.useBackground) {
                screens.play.camera.transform.position = gameData.gamePrefabs.menuCameraPosition;
            }

            screens.play.camera.cullingMask = screen.useBackground ? menuCullingMask : defaultCullingMask;

            // Leaving play returns the state to MENU, so the next loadLevel is accepted. A
            // PlayScreen leaves the state untouched.
            if (!(screen is PlayScreen)) loadState = LoadState.MENU;
            backButton.gameObject.SetActive(!hideBackButton(screen));
        }

        /// <summary>
        /// Records the result on the selected world, then refreshes the results screen with no
        /// coins data and an empty callback.
        /// </summary>
        protected virtual void onLevelCompleted(LevelCompletedData data, Option<uint> nextWorldUnlocked) {
            var result = selectedWorld.value.levelCompleted(selectedLevelNumber, data);
            screens.levelFinished.refresh(selectedLevelNumber, data, result, Option<Tpl<GameCoinsModel,GameCoinsView>>.None, nextWorldUnlocked, (b, b1) => {});
        }

        protected virtual bool hideBackButton(Screen s) {
            return s is StartScreen;
        }
    
        /** Return true if successful **/
        protected virtual bool handleScreenEvent(ScreenEvent evt) {
            if ( evt is ScreenEventRestartClicked ) {
                // Stepping back to level select first means the reload starts from level select,
                // as a normal level pick does.
                sc.backTo(screens.levelSelect);
                loadSelectedLevel(true, screens.play.analyticsScreenName);
                return true;
            } else if (evt is ScreenEventHomeClicked) {
                sc.backTo(screens.start);
                return true;
            } else if (evt is ScreenEventCarSelectClicked) {
                sc.backTo(screens.carSelect);
                return true;
            } else if ( evt is ScreenEventNextLevelClicked ) {
                // both levelNumber and count are 1-based. Ex. nextLevel of 5 would be 6.
                if ( selectedLevelNumber.value >= selectedWorld.value.binding.numberOfLevels ) {
                    // On the last level, Next only goes back one screen. Example: in a world of 5
                    // levels, level 5 calls back() and level 4 loads level 5.
                    sc.back();
                } else {
                    nextLevel(sc.active.value.analyticsScreenName);
                }

                return true;
            } else if (evt is ScreenEventWorldUnlocked) {
                // this is for worlds with only one level pack
                sc.backTo(screens.worldSelect);
                // Centering happens after backTo, so it applies to the world-select screen once it
                // is active again.
                screens.worldSelect.centerAtWorld(((ScreenEventWorldUnlocked)evt).worldNr);
                return true;
            } else if (evt is ScreenEventBackClicked) {
                // back() runs once per time. A count of zero or less does nothing but still counts
                // as handled.
                var count = ((ScreenEventBackClicked)evt).times;
                for (int i = 0; i < count; i++)
                    sc.back();
                return true;
            }else if (evt is ScreenEventPauseClicked) {
                var pause = ((ScreenEventPauseClicked)evt);
                // An interstitial shows only when the pause asks for one and a nazaraAds instance
                // exists. The event counts as handled either way.
                if(pause.forceAd){
            
                    foreach (var ads in adsPart.nazaraAds) {
                        sc.setAdInvokedToTrue();
                             ads.showAd().onComplete(result => reportView(AE_AdShown.ShownAdType.Interstitial, result));
                        }
                    }
                return true;
            } else if(evt is StartScreenBack){

                // The exit ad is requested before the quit question opens. The app quits only when
                // the player answers yes.
                foreach (var ads in adsPart.nazaraAds){
                    ads.showExitAd();
                }
                Future<bool> quitCheck = dialogFactory.createQuestion("Do you want to quit the game?","Yes","No", default(Vector2));
                quitCheck.onComplete(delegate(bool yes) {
                    if(yes) Application.Quit();
                });
                return true;
            }else if(evt is ScreenEventAboutButtonClick){
                sc.changeScreen(screens.aboutScreen);
                return true;
            }else if(evt is ScreenEventOpenUrl){
                Application.OpenURL(((ScreenEventOpenUrl)evt).url);
                return true;
            }
            return false;
        }

        protected virtual void onStartClickChangeScreen() {
            sc.changeScreen(singleLevelPack ? screens.carSelect : screens.worldSelect);
        }

        /// <summary>
        /// Screen that a playable world click leads to; subclasses can return another screen.
        /// </summary>
        protected virtual Screen onWorldSelectClickChangeScreen {
            get { return screens.carSelect; }
        }

        /// <summary>
        /// Physics comes from the selected world's binding, not from the chosen car.
        /// </summary>
        protected BaseCar carPhysics {
            get { return selectedWorld.value.binding.carPhysics ; }
        }
        /// <summary>
        /// None while no car has been picked; otherwise the sprites come from the chosen car's
        /// prefab.
        /// </summary>
        protected virtual Option<CarSprites> selectedCarSprites {
            get { return selectedCar.map(a => a.prefab); }
        }

        protected virtual void nextLevel(string screenName) {
            // The level number is advanced before the load, so the new number is the one loaded
            // and reported.
            selectedLevelNumber = selectedLevelNumber.next;
            loadSelectedLevel(false, screenName);
        }

        /// <summary>
        /// The level-start analytics event is sent only when loadLevel accepted the request.
        /// </summary>
        protected virtual bool loadSelectedLevel(bool restarted, string screenName) {
            var loaded = loadLevel(selectedLevelNumber, selectedWorld.value, carPhysics, selectedCarSprites, screens);
            if (loaded) analytics.report(new AE_LevelStarted(selectedLevelLabel));
            return loaded;
        }

        string selectedLevelLabel { get { return selectedWorld.value.getLevelLabel(selectedLevelNumber); } }

        public void buyAllSetActive(bool active, bool worldSelectActive, ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens, ScreensBinding screens) {
            foreach (var screen in buyWholeGameScreens) {
                screen.buyAllContent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true as soon as the scene load is requested, not when the level is ready. The
        /// remaining setup happens in the onLevelStart handler.
        /// </summary>
        bool loadLevel(LevelNumber level, WorldModel world, BaseCar car, Option<CarSprites> carSprites, ScreensBinding screens) {
            if (loadState != LoadState.MENU) {
                if(Log.d.isInfo()) Log.d.info("Load level called in wrong state: "+loadState);
                return false;
            }
            // Set before the scene load, so any further call arriving while loading is rejected by
            // the check above.
            loadState = LoadState.LOADING;

            world.levelStarted(level);
            // Gravity is global, so each world's value replaces the one set by the previous level.
            Physics2D.gravity = new Vector2(0f, world.binding.gravity);

            screens.loading.gameObject.SetActive(true);
            var levelLabel = world.getLevelLabel(level);

            var sceneName = world.getSceneName(level);

            // Declared as null first so the lambda can refer to itself. It unsubscribes on its
            // first call, which makes it fire once for this load.
            Act<Level> loadHandler = null;
            loadHandler = _ => {
                Level.onLevelStart -= loadHandler;
                var thisLevelsLoaded = levelsLoaded + 1;
                // Example: if the threshold were 3, loads number 3, 4 and onward would each call
                // tryInit.
                if(thisLevelsLoaded >= DrasatorPrefs.initLORVARELConfigAtNthLevelLoad) {
                    if(Log.d.isDebug()) Log.d.debug($"Trying to init LORVAREL Config at level load {thisLevelsLoaded}");
                    lorvarelConfig.tryInit();
                }

                // Runs for the left value of adsSystem, if there is one, on every level load.
                foreach(var ads in adsPart.adsSystem.leftValue) {
                    if(Log.d.isDebug()) Log.d.debug($"Trying to init LORVAREL Ads at level load {thisLevelsLoaded}");
                    ads.tryInit();
                }

                loadState = LoadState.PLAYING;

                afterLevelLoad(
                    levelLabel, world, car, carSprites, level, screens,
                    adsPart.bannerIsShowing
                );
            };
            Level.onLevelStart += loadHandler;

            SceneManager.LoadScene(sceneName);
            return true;
        }

        void afterLevelLoad(
            string label, WorldModel world, BaseCar car, Option<CarSprites> carSprites,
            LevelId levelId, ScreensBinding screens, IRxVal<bool> moveGUIUp, bool testMode = false
        ) {
            // Incremented here, after the load handler has read it, so the next load sees this one
            // counted.
            levelsLoaded += 1;

            screens.revive.refresh();

            screens.loading.gameObject.SetActive(false);
            screens.play.gameObject.SetActive(true);

            // Forces a full collection once the new scene is in place, before the play screen is
            // set up.
            System.GC.Collect();

            var levelWorldId = WorldLevelId.convertNrToWorldLevelId(world.worldNr, (uint) levelId.value);

            // screens.play.init returns the screen that changeScreen then activates with this
            // level's car, world, mission and coins.
            sc.changeScreen(screens.play.init(
                car, carSprites, world.binding, label, levelId, moveGUIUp, testMode,
                gameData.drasatorAnimsPrefab, currentMission.value, levelWorldId, highestWorldLevelUnlocked(),
                this.gameCoinsTpl._1, this.boostSelected
            ));

            // World callbacks run after the play screen has become active.
            foreach (var callback in world.onLoadCallbacks)
                callback.run();
        }

        /// <summary>
        /// Picks the last unlocked world in wModels order. Last throws InvalidOperationException if
        /// no world is unlocked.
        /// </summary>
        public HighestWorldLevelUnlocked highestWorldLevelUnlocked() {
            var worldModel = wModels.Last(w => w.isUnlocked.value);
            return new HighestWorldLevelUnlocked(worldModel);
        }
    }
}
