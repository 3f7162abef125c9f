/*
 * Spawns pooled coin objects under a parent, scatters each to a random point around the offset and
 * then flies it to the target's world position, returning the coin to the pool on arrival. The
 * returned stream pushes one unit per coin that lands, so with zero coins it never pushes.
 */
using System;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Screens.Coins
{
    public static class CoinTransferAnimation
    {
        public static Observable<Unit> spawnNewCoins(int amount, Duration duration, Transform parent, GameObjectPool<GameObject> pool, Fn<Vector3> target)
        {
            return spawnNewCoins(amount, duration, parent, pool, target, () => Vector3.zero);
        }

        public static Observable<Unit> spawnNewCoins(int amount, Duration duration, Transform parent, GameObjectPool<GameObject> pool, Fn<Vector3> target, Fn<Vector3> offset)
        {
            var animationState = new Subject<Unit>();

            // With a 5 s duration, coinFlyTime is 2 s and scatterTime 1 s; coin i starts at
            // i/amount times 2 s, so for 10 coins the last starts at 1.8 s and lands at 1.8 + 1 +
            // 2 = 4.8 s, inside the duration.
            float coinFlyTime = duration.seconds / 2.5f;
            float scatterTime = 0.5f * duration.seconds / 2.5f;
            float moveToTargetTime = coinFlyTime;
            for (int i = 0; i < amount; i++)
            {
                ASync.WithDelay((float)i/amount*coinFlyTime, () =>
                {
                    GameObject newCoin = pool.borrow();
                    newCoin.transform.SetParent(parent, false);
                    // target and offset are called when each coin spawns, so changes to them
                    // affect only coins spawned afterwards.
                    newCoin.transform.localPosition = offset();

                    float angle = UnityEngine.Random.value * 360f;
                    float radius = 150f + (UnityEngine.Random.value * 75f);

                    Sequence seq = DOTween.Sequence();
                    var scatter = newCoin.transform.DOLocalMove(new Vector3(Mathf.Cos(angle) * radius + offset().x, Mathf.Sin(angle) * radius + offset().y), scatterTime, false);
                    var toTarget = newCoin.transform.DOMove(target(), moveToTargetTime, false);
                    toTarget.SetEase(Ease.InQuad);
                    seq.Append(scatter).Append(toTarget).OnComplete(() =>
                    {
                        pool.release(newCoin);
                        animationState.push(F.unit);
                    });
                });
            }
            return animationState;
        }
    }

}
