/*
 * Shows a car skin with its title on the play button. It also toggles the lock overlay and the
 * play button to follow the model's unlocked state.
 */
using Assets.Code.Models;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  public class CarButtonLockable : CarButton {
    public GameObject lockGO;
    public GameObject playButton;
    public Text       playButtonText;

    public void setModel(CarsSkinModel model) {
      setCar(model.prefab);
      playButtonText.text = model.prefab.title;
      
      model.isUnlocked.subscribe(gameObject, b => {
        lockGO.SetActive(!b);
        playButton.SetActive(b);
      });
    }
  }
}
