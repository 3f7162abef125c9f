using UnityEngine;
namespace Assets.Code.Screens.Bindings
{
	/// <summary>
	/// Holds scene references for the pause panel; it has no behaviour.
	/// </summary>
	public class AdvancedPausePanelBinding : MonoBehaviour
	{
        // == sound & music
        public GameObject sound;
        public GameObject music;
        public GameObject tilt;
        public GameObject touch;

        public GameObject home;
        public GameObject restart;
        public GameObject resume;

        /// <summary>
        /// Tilt and touch check marks are separate objects from their buttons.
        /// </summary>
        public GameObject tiltCheck;
        public GameObject touchCheck;

        /// <summary>
        /// Each setting has an on and an off object.
        /// </summary>
        public GameObject soundOn;
        public GameObject soundOff;
        public GameObject musicOn;
        public GameObject musicOff;
    }
}
