/*
 * Holds one lazily built pool of coin prefab instances, created on first use of pool or when init
 * forces it early.
 */
using UnityEngine;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using Assets.Code.Utils;
using JetBrains.Annotations;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;

public class CoinPool : MonoBehaviour
{
	public GameObjectPool<GameObject> pool => _pool.strict;

	#pragma warning disable 169
    [SerializeField] private GameObject coinPrefab;
	#pragma warning restore 169

    private readonly LazyVal<GameObjectPool<GameObject>> _pool;

    private CoinPool() {
        // The lambda runs only when the pool is forced, so it reads coinPrefab after serialization
        // has filled it.
        _pool = F.lazy(() => new GameObjectPool<GameObject>($"{nameof(CoinPool)} Coins", coinPrefab));
    }

    public void init() {
        _pool.strict.forSideEffects();
    }
}
