/*
 * Gathers the scene's screen references, an about screen built from a prefab and any extra screens
 * into one array. It then switches every one of them off. `init` must run before `allScreens` is
 * read, because the array and `aboutScreen` are only filled there. The about screen and the extra
 * screens are placed under the start screen's parent, so all screens share one container.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Endless;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens.Factories;
using Assets.Code.UI;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.drasator;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.user_consent;
using JetBrains.Annotations;
using LORVAREL.UnityUI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class ScreensBinding : MonoBehaviour {
    public StartScreen start;
    public CarSelectScreenForwarder carSelect;
    public LevelSelectScreenForwarder levelSelect;
    public WorldSelectScreen worldSelect;
    public PlayScreen play;
    public LevelFinishedScreenForwarder levelFinished;
    public LoadingScreen loading;
    public SettingsScreen settings;
    public ReviveScreen revive;
    public MissionPopup missionPopup;
    public FloatingBubble moreGamesBubble;
    [SerializeField] AboutScreen aboutScreenPrefab;
    public GameObject background;

    public AboutScreen aboutScreen { get; private set; }

    /// <summary>
    /// Stays null until `init` runs, and Unity does not save it with the component.
    /// </summary>
    [System.NonSerialized] public Screen[] allScreens;

    public void init(
      IEnumerable<Screen> additionalScreens, DataCollectionConsent lawSet
    ) {
      var screens = new List<Screen> {
        start, carSelect, levelSelect, worldSelect, play, levelFinished, loading,
        settings, revive
      };
      // The about screen is created as a sibling of the start screen, in the same container.
      aboutScreen = Instantiate(
        aboutScreenPrefab, start.transform.parent
      );
      aboutScreen.lawSet = lawSet;
      screens.Add(aboutScreen);
      foreach (var screen in additionalScreens) {
        screen.transform.SetParent(start.transform.parent, false);
        // Index 1 puts each extra screen just after the first child, so it draws over that child
        // and under later ones; each later extra is also put at index 1, which pushes earlier
        // extras one place up.
        screen.transform.SetSiblingIndex(1);
        screens.Add(screen);
      }
      allScreens = screens.ToArray();
      // Every collected screen starts hidden, so none is visible until one is enabled.
      foreach (var screen in allScreens) screen.gameObject.SetActive(false);
    }
  }
}
