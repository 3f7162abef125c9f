/*
 * Shows either the active or the inactive star object and hides the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings
{
    public class SmallStarBinding : MonoBehaviour
    {
        public GameObject activeGO;
        public GameObject inactiveGO;

        public void setActive(bool active)
        {
            activeGO.SetActive(active);
            inactiveGO.SetActive(!active);
        }
    }
}
