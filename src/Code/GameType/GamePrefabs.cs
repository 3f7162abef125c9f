/*
 * Holds UI prefabs shared by menus (back, settings, leaderboard and shopping-cart buttons and the
 * dialog) plus the menu camera position, whose default z of -20 places the camera in front of the
 * scene.
 */
using Assets.Code.Currency;
using Assets.Code.Map.SimpleKingdomRush;
using Assets.Code.Screens;
using Assets.Code.Screens.Map;
using Assets.Code.Screens.SettingsMenu;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.GameType {
  public class GamePrefabs : MonoBehaviour {
    public RectTransform backButton;
    public RectTransform settingsButton;
    public RectTransform leaderBoardButton;
    public RectTransform shoppingcartButton;
    public Vector3 menuCameraPosition = new Vector3(0, 0, -20);

    public DialogBinding dialogPrefab;
  }
}
