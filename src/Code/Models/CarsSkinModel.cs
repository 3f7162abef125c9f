/*
 * Wraps a CarSprites prefab in a cached model with its price, title, id, car types and a reactive
 * unlocked flag. A stored player boolean keyed by uniqueId records permanent unlocks, and its
 * subscription sets the session flag whenever it turns true.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.dispose;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code.Models {
  public class CarsSkinModel {
    private static readonly Dictionary<CarSprites, CarsSkinModel> cache = new Dictionary<CarSprites, CarsSkinModel>();

    /// <summary>
    /// Creates one model per prefab, so later calls share the same unlocked state.
    /// </summary>
    public static CarsSkinModel a(CarSprites prefab) => cache.getOrUpdate(prefab, () => new CarsSkinModel(prefab));

    private readonly IRxRef<bool> permanentlyUnlocked;

    public IRxVal<bool> isUnlocked => _isUnlocked;
    public RxRef<bool> _isUnlocked = new RxRef<bool>(false);

    public readonly ImmutableArray<WorldCarType> types;
    public CarSprites prefab;
    public readonly int price;
    public readonly string title;
    public readonly string uniqueId;

    private CarsSkinModel(CarSprites prefab) {
      this.prefab = prefab;
      price = prefab.price;
      title = prefab.title;
      uniqueId = prefab.uniqueId;
      types = prefab.types.ToImmutableArray();

      // Prefabs with the same uniqueId read and write one stored flag.
      permanentlyUnlocked = PrefVal.player.boolean("car-permanent|" + prefab.uniqueId, false);
      permanentlyUnlocked.subscribe(
        NeverDisposeDisposableTracker.instance,
        unlocked => {
        // Nothing resets the flag to false, so once unlocked it stays unlocked.
        if (unlocked) unlockTemporary();
      }
      );
    }

    public void unlockTemporary() => _isUnlocked.value = true;

    public void unlockPermanently() {
      // Saving true triggers the subscription above, which also sets isUnlocked.
      permanentlyUnlocked.value = true;
    }
  }
}
