/*
 * Asset grouping the currency screens, buttons, coin and energy views and daily rewards with the
 * list of coin purchases. buyCoins builds an immutable copy of the serialized list on first access
 * and returns that same copy afterwards.
 */
using AdvancedInspector;
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Lottery;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Types;
using UnityEngine;
using UnityEngine.Serialization;


namespace Assets.Code.GameType {
  [CreateAssetMenu(menuName = "Build/Currency module")]
  [AdvancedInspector(verbose = true)]
  public class CurrencyModule : ScriptableObject {
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field names loading into the renamed
    /// fields.
    /// </summary>
    [SerializeField, FormerlySerializedAs("buyCoins")] private List<VirtualCurrencyIAP> _buyCoins;
    public LotteryScreen lotteryScreen;
    public BuyBoxButton lotteryButton;
    [FormerlySerializedAs("buyConsScreen")] public ShopScreen shopScreen;
    public BuyBoxScreen buyBoxScreen;
    [FormerlySerializedAs("currencyManager")] public GameCoinsView gameCoinsView;
    public GameEnergyView GameEnergyView;
    public DailyRewards dailyRewards;

    private readonly LazyVal<ImmutableList<VirtualCurrencyIAP>> _buyCoinsL;
    public ImmutableList<VirtualCurrencyIAP> buyCoins => _buyCoinsL.strict;

    /// <summary>
    /// Only the lazy wrapper is created here; _buyCoins is read on the first buyCoins call, after
    /// Unity has filled in serialized fields, which happens after construction.
    /// </summary>
    private CurrencyModule() {
      _buyCoinsL = F.lazy(() => ImmutableList.CreateRange(_buyCoins));
    }
  }
}
