using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.Functional;
using UnityEngine;

namespace Assets.Code.Cars
{
    public class DrasatorEventForcer : MonoBehaviour, IMB_Awake, IMB_OnDisable
    {
        private readonly Subject<Unit> _onEventForced = new Subject<Unit>();

        [SerializeField] private GameObject animatedHand;

        private bool clicked;
        private readonly TimeScaleMultiplier timescale = TimeScaleMultiplier.a(0f, false);

        public IObservable<Unit> onEventForced => _onEventForced;

        public void Awake()
        {
            animatedHand.gameObject.SetActive(false);
        }

        public void clickEvent()
        {
            animatedHand.gameObject.SetActive(false);
            clicked = true;

            timescale.active = false;

        }

        public void forceEvent()
        {
            // After the first tap every later call returns at once.
            if (clicked) return;

            // The check repeats inside the callback so a tap during the 1.5 s delay keeps the hand
            // hidden. The delay runs on real time, because the game is frozen until the tap.
            ASync.WithDelay(1.5f, () => { if (!clicked) animatedHand.gameObject.SetActive(true); }, this, TimeScale.Realtime);

            timescale.active = true;

            _onEventForced.push(F.unit);
        }

        /// <summary>
        /// Lifts the slowdown so disabling mid-prompt does not leave it active.
        /// </summary>
        public void OnDisable()
        {
            timescale.active = false;
        }
    }
}
