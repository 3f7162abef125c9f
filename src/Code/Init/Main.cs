// Root of the main scene: the scene's objects the loader and the init parts start the game with.
using System.Collections.Immutable;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Screens.Unlock;
using UnityEngine;

namespace Assets.Code.Init {
  public class Main : MonoBehaviour {
    public DataForGameType gameData;
    public ScreensBinding screens;
    [SerializeField] RateUs _rateUs;
    public Option<RateUs> rateUs => F.opt(_rateUs);
    public RectTransform additionalButtonsPanel, canvasForeground;
    public SpriteRenderer background;
    public UIClickForwarder noAds;
    public OfferwallButtonPositions offerwallButtonPositions;
    public Ferr2DT_PathTerrain menuTerrain;
    public AudioSource backgroundAudio;
    [SerializeField] ItemUnlockScreen[] _unlockScreens;
    public ImmutableArray<ItemUnlockScreen> unlockScreens => _unlockScreens.ToImmutableArray();
    // Each unlock screen has the buy-whole-game button.
    public ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens => ImmutableArray<IHasBuyWholeGameButton>.CastUp(unlockScreens);
    public Canvas canvas;
    public Camera canvasCamera;
    public LORVARELAdNetBannerAdView bannerAdViewPrefab;
    public LORVARELAdNetInterstitialAdView interstitialAdViewPrefab;
    public GameObject splashGo, smokeGo;
    public AudioBinding audioBinding;

    // Level scenes load in place of the others (LoadSceneMode.Single): the menu under this root stays.
    public void Awake() => DontDestroyOnLoad(gameObject);

    // Going to the background is leaving the game.
    public void OnApplicationPause(bool paused) {
      if (paused) DrasatorAnalytics.appAbandoned();
    }
  }
}
