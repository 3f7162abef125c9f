/*
 * Holds Inspector-assigned data for one boost icon: two gradients, a display name, a boost type
 * and an inner circle image, with no behaviour of its own.
 */
using com.tinylabproductions.TLPLib.Components.gradient;
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Bindings {
    public class BoostIconBinding : MonoBehaviour {
        /// <summary>
        /// The component itself never chooses between this gradient and boostDisabledGradient.
        /// </summary>
        [SerializeField]
        public GradientSimple boostEnabledGradient;

        [SerializeField]
        public GradientSimple boostDisabledGradient;
        
        [SerializeField]
        public string boostName;
        
        [SerializeField]
        public BoostType boostType;

        [SerializeField]
        public Image innerCircle;
    }
}
