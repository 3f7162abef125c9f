/*
 * Adds a buy-with-coins button, a coin price label and a chest image to the item unlock screen. It
 * exposes them through read-only properties, and the button counts toward whether the screen has
 * active buttons.
 */
using Assets.Code.Data.Things;
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Dispose;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using TypeSafe;
using UnityEngine;
using UnityEngine.UI;
using ShopScreen = Assets.Code.Screens.Coins.ShopScreen;

namespace Assets.Code.Screens.Unlock {
  public class CarUnlockScreen : ItemUnlockScreen, IHasBuyWithCoinsButton {
    [SerializeField] UIClickForwarder _buyWithCoins;
    [SerializeField] Text _coinPrice;
    [SerializeField] Image _chestImage;

    public UIClickForwarder buyWithCoins { get { return _buyWithCoins; } }
    public Text coinPrice { get { return _coinPrice; } }

    /// <summary>
    /// Uses activeSelf, so the coin button counts as active whenever its own flag is set, even if a
    /// parent is hidden.
    /// </summary>
    public override bool hasActiveButtons {
      get { return base.hasActiveButtons || _buyWithCoins.gameObject.activeSelf; }
    }

    public Image ChestImage => _chestImage;
  }
}
