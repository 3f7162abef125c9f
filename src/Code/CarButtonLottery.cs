/*
 * Shows a car skin in a lottery slot at scale 25, with its price while locked and its name once
 * unlocked. The slot follows the unlocked state as it changes.
 */
using Assets.Code.Models;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.dispose;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  public class CarButtonLottery : CarButton {
    public GameObject priceTextGO;
    public GameObject carNameGO;
    
    public Text priceText;

    ISubscription modelSubscription = Subscription.empty;
    CarsSkinModel model;

    public void setModel(CarsSkinModel model, int price) {
      this.model = model;
      setCar(model.prefab);
      setCarScale(25f);
      priceText.text = price.ToString();
      carName.text = model.prefab.title;
    
      // Applied at once, so the slot matches the current state without waiting for a change.
      showNameOrPrice(this.model.isUnlocked.value);
    
      // Drops the subscription to the previous model, so a reused button only follows the latest
      // one.
      modelSubscription.unsubscribe();
      modelSubscription = 
        model
        .isUnlocked
        .subscribe(gameObject, showNameOrPrice);
    }
    
    void showNameOrPrice(bool showName) {
      priceTextGO.gameObject.SetActive(!showName);
      carNameGO.gameObject.SetActive(showName);
    }
  }
}
