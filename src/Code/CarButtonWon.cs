/*
 * Shows the icon of a won car skin through the base button's setCar.
 */
using Assets.Code.Models;
using UnityEngine.UI;

namespace Assets.Code {
  public class CarButtonWon : CarButton {
    public Image unlockLotteryChest;

    public void setModel(CarsSkinModel model) {
      setCar(model.prefab);
    }
  }
}
