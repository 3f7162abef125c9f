/*
 * Shows one world entry in the UI by passing on the click stream of a forwarder, toggling a
 * mission label, giving its car material a per-button stencil value and filling its title, ribbon
 * color and lock or play visibility from a world model.
 */
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using Assets.Code.Models;
using Assets.Code.Extensions;


namespace Assets.Code
{
    public class WorldButton : MonoBehaviour, IMB_Awake
    {
        [SerializeField] private Text label;
        [SerializeField] private Text missionLabel;
        [SerializeField] private Image lockImage;
        [SerializeField] private GameObject playButton;
        [SerializeField] private UIClickForwarder worldClick;
        [SerializeField] private Image ribbon;
        [SerializeField] public Transform worldIcon;
        [SerializeField] private Material carMaterial;

        public IObservable<Unit> onClick = null;

        public void Awake()
        {
            // onClick stays null until Awake copies the forwarder's stream, so subscribers must
            // attach after Awake.
            onClick = this.worldClick.onClick;
        }

        public void setMissionLabelActive(bool active)
        {
            this.missionLabel.gameObject.SetActive(active);
        }

        public void setIndex(int index)
        {
            // Cloning first keeps the stencil change on this button only instead of altering the
            // shared material asset.
            carMaterial = new Material(carMaterial);
            carMaterial.SetInt("_Stencil", index);
        }

        public void setWorld(WorldModel world)
        {
            var binding = world.binding;
            label.text = binding.iapData.defaultLanguageListing.title;
            binding.worldButtonTextStyle.applyStyle(label);

            // Unlock state is read once here, so later changes show only when setWorld runs again.
            var isUnlocked = world.isUnlocked.value;
            ribbon.color = binding.worldButtonLockEffectColor;
            // Exactly one of lock image and play button is visible.
            lockImage.gameObject.SetActive(!isUnlocked);
            playButton.SetActive(isUnlocked);
        }

      
    }
}
