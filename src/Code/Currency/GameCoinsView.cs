using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  /// <summary>
  /// The coin counter. It starts at the current amount, then counts to each new amount over
  /// duration; the buy button shows while in-app purchases can be made.
  /// </summary>
  public class GameCoinsView : MonoBehaviour, IMB_Update {
    [SerializeField] Text text;
    [SerializeField] Transform icon;
    [SerializeField] GameObject buyButton;

    public Duration duration { private get; set; } = 2.seconds();
    public Vector3 iconPosition => icon.position;
    float from, shown, elapsed;
    int target;

    public GameCoinsView init(IRxVal<int> coins, IRxVal<bool> availableIab) {
      shown = coins.value;
      coins.subscribe(gameObject, c => {
        from = shown;
        target = c;
        elapsed = 0;
        Update();
      });
      availableIab.subscribe(gameObject, buyButton.SetActive);
      return this;
    }

    public void Update() {
      elapsed += Time.unscaledDeltaTime;
      shown = elapsed >= duration.seconds ? target : Mathf.Lerp(from, target, elapsed / duration.seconds);
      text.text = Mathf.RoundToInt(shown).ToString();
    }
  }
}
