using Assets.Code.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  /// <summary>
  /// One level of the level select panel, named "Level N": shows its number, a lock while it
  /// cannot be played and the mission mark. A click is passed to the panel's levelButtonClick.
  /// </summary>
  public class LevelButton : MonoBehaviour, IMB_Awake {
    [SerializeField] Text label;
    [SerializeField] GameObject lockGO, missionLabel;
    WorldModel world;
    LevelId id;

    public void Awake() => gameObject.uiClick().subscribe(gameObject, _ => {
      if (world != null && GetComponentInParent<LevelSelectPanelBase>() is LevelSelectPanelBase panel)
        ((IObserver<LevelId>) panel.levelButtonClick).push(id);
    });

    public void setWorld(WorldModel world, LevelId id) {
      this.world = world;
      this.id = id;
      name = $"Level {id.value + 1}";
      label.text = (id.value + 1).ToString();
      lockGO.SetActive(!world.canPlayLevel(id));
    }

    public void setMissionLabelActive(bool active) => missionLabel.SetActive(active);
  }
}
