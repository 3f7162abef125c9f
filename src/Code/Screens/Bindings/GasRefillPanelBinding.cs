/*
 * Holds the energy refill panel's references and shows either the free refill button alone or the
 * buy and watch-video buttons, toggling the two sets opposite each other.
 */
using com.beltelor.TLPLib.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings
{
    public class GasRefillPanelBinding : MonoBehaviour
    {
        public Text timeUntilRefill;
        
        public UIClickForwarder freeRefill;
        public UIClickForwarder buyRefill;
        public UIClickForwarder watchVideo;
        public GameObject closeButton;

        public void freeRefillEnabled(bool enabled)
        {
            freeRefill.gameObject.SetActive(enabled);
            buyRefill.gameObject.SetActive(!enabled);
            watchVideo.gameObject.SetActive(!enabled);
        }
    }
}
