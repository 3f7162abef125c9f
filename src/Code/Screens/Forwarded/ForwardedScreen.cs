/*
 * Stores the dependencies passed to the public init, runs the subclass hook, and then initializes
 * every IScreenElement below this object with the world model. Subclasses read the protected
 * fields, which are only set once the public init has run.
 */
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPGame.Analytics;
using com.tinylabproductions.TLPLib.Reactive;
using System.Collections.Generic;
using Assets.Code.Resources;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.PlayUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens.Forwarded
{
  public class ForwardedScreen : UIBehaviour
    {
        protected WorldModel world;
        protected IObserver<ScreenEvent> eventStream;
        protected LORVARELAnalytics analytics;
        protected IRxRef<DrasatorPlayUI.BoostType> boostType;
        /// <summary>
        /// A scratch buffer shared by every instance. It is emptied after each use so that no
        /// elements carry over between calls.
        /// </summary>
        readonly static List<IScreenElement> list = new List<IScreenElement>();

        protected DialogFactory dialogFactory;


        protected virtual void init() { }

        public void init(
        WorldModel world,
      IObserver<ScreenEvent> eventStream,
      LORVARELAnalytics analytics,
      IRxRef<DrasatorPlayUI.BoostType> boostType,
      DialogFactory dialogFactory

      ) {
            this.world = world;
            this.eventStream = eventStream;
            this.analytics = analytics;
            this.boostType = boostType;
            this.dialogFactory = dialogFactory;
            init();

            // Passing true also collects elements on inactive children, so hidden parts of the
            // screen are initialized too.
            GetComponentsInChildren(true, list);
            foreach (var binding in list) {
                binding.init(world);
            }
            list.Clear();
        }

        /// <summary>
        /// Returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool handleBack() {
            return false;
        }
    }
}
