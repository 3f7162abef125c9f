using UnityEngine;

namespace Assets.Code.Endless {
  /// <summary>
  /// One track part: parts join end to start. The car starts a part at playerStartPos, a level
  /// ends at its last part's playerFinishPos, and the death line is deathOffset below startPos.
  /// </summary>
  public class EndlessPartBinding : MonoBehaviour {
    public Transform startPos, endPos, playerStartPos, playerFinishPos;
    public float deathOffset;
    // Obstacles and pick-ups shown at random in endless runs, each with enableChance; levels made
    // of parts show them all, so a level plays the same every time.
    public GameObject[] randomlyEnabledElements = new GameObject[0];
    public float enableChance = 0.5f;

    public void initRandomlyEnabledElements(EndlessLevel.GameMode gameMode) {
      foreach (var go in randomlyEnabledElements)
        if (go) go.SetActive(gameMode != EndlessLevel.GameMode.Endless || Random.value < enableChance);
    }
  }
}
