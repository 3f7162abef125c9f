/*
 * Builds a side-scrolling track from EndlessPartBinding pieces: either a fixed list for a numbered
 * level, or an open-ended chain of randomly picked templates cloned end to end. Both start methods
 * put the car at the first piece's start and register a per-frame callback. That callback keeps
 * currentDriving on the piece under the car and sets the level's death line from that piece. In
 * endless mode each frame also appends pieces ahead, removes the oldest one behind, or rebuilds
 * one background terrain. Awake must run first because it hides every template and clones the
 * background prefab, and a start method must set car before the per-frame work can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Screens;
using com.tinylabproductions.TLPLib.Extensions;
using UnityEngine;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Components.Interfaces;

namespace Assets.Code.Endless {
  public class EndlessLevel : MonoBehaviour, IMB_Start, IMB_Awake {

    /// <summary>
    /// Pieces in the scene, ordered left to right; endless mode appends at the back and removes
    /// from the front.
    /// </summary>
    private readonly LinkedList<EndlessPartBinding> activeParts = new LinkedList<EndlessPartBinding>();    
    /// <summary>
    /// Templates queued for spawning; spawnIfNeeded keeps at least four here so the background
    /// outline reaches past the built track.
    /// </summary>
    private readonly List<EndlessPartBinding> futureParts = new List<EndlessPartBinding>();
    /// <summary>
    /// Joint positions passed to the background terrains; in endless mode prepareNewFuturePart
    /// trims this to the last ten.
    /// </summary>
    private readonly List<Vector3> pointsForBackgroundGen = new List<Vector3>();
    public Vector3 playerStartPos { get; private set; }
    
    [SerializeField]
    private Level level;
    [SerializeField]
    private EndlessPartBinding[] parts;
    [SerializeField]
    private EndlessPartBinding[] partsWithEvents;
    [SerializeField]
    private LevelFromParts[] levels;
    [SerializeField]
    private GameObject finishPrefab;
    [SerializeField]
    private EndlessLevelBackgroundTerrains backgroundTerrainsPrefab;

    /// <summary>
    /// End position of the most recently spawned endless piece; the next clone's start is aligned
    /// to it, and it starts at the origin.
    /// </summary>
    private Vector3 lastPos;
    private BaseCar car;
    [NonSerialized] public LinkedListNode<EndlessPartBinding> currentDriving;
    /// <summary>
    /// Counts down each random pick; when it reaches zero, a piece with an event is chosen instead.
    /// </summary>
    private int nextEventCounter;
    private EndlessLevelBackgroundTerrains backgroundTerrains;
    
    public GameMode gameMode { get; private set; }

    public const int ENDLESS_LVL = 6;
    public const int WORLD_COUNT = 6;

    /// <summary>
    /// In test mode, -1 starts endless mode; any other value is used as an index into levels.
    /// </summary>
    [SerializeField]
    private int levelToTest = -1;
    [Serializable]
    public class LevelFromParts {
      public EndlessPartBinding[] parts;
    }

    public enum GameMode {
      None,
      Endless,
      Normal
    }

    public void Awake() {
      // The templates are scene objects, so they are hidden here; only clones or re-enabled level
      // pieces show.
      IEnumerable<EndlessPartBinding> levelParts = parts.Concat(partsWithEvents).Concat(levels.SelectMany(a => a.parts));
      foreach (EndlessPartBinding part in levelParts)
        part.gameObject.SetActive(false);
      if (backgroundTerrainsPrefab) 
        backgroundTerrains = backgroundTerrainsPrefab.clone(Vector3.zero, Quaternion.identity);
    }
    
    /// <summary>
    /// Uses the level's scene pieces directly, without cloning; Last() requires the level to have
    /// at least one part.
    /// </summary>
    public void startLevel(int lvlNumber, BaseCar car) {
      this.gameMode = GameMode.Normal;
      this.car = car;
      LevelFromParts level = levels[lvlNumber];
      foreach (EndlessPartBinding part in level.parts) {
        activeParts.AddLast(part);
        pointsForBackgroundGen.Add(part.startPos.position);
        part.initRandomlyEnabledElements(gameMode);
      }
      // The last piece's end closes the outline, so n pieces give n+1 points.
      pointsForBackgroundGen.Add(level.parts.Last().endPos.position);
      regenerateBackground(true);
      currentDriving = activeParts.First;
      enablePartsForLevel(level);
      playerStartPos = activeParts.First.Value.playerStartPos.position;
      car.transform.position = playerStartPos;
      Instantiate(finishPrefab, level.parts.Last().playerFinishPos.position, Quaternion.identity);
      // Only tracks the current piece, because a fixed level never spawns or removes pieces.
      ASync.EveryFrame(this, () => {
        recalculateCurrent();
        return true;
      });
    }
    
    public void startEndless(BaseCar car) {
      this.gameMode = GameMode.Endless;
      this.car = car;
      calculateNextEventCounter();
      // currentDriving is still null here, so calculateSpawnedPartsFront returns 0 and one piece
      // is always spawned, starting at the origin; activeParts.First is then non-null.
      spawnIfNeeded(this.gameMode);
      currentDriving = activeParts.First;
      playerStartPos = activeParts.First.Value.playerStartPos.position;
      car.transform.position = playerStartPos;
      regenerateBackground(true);
      ASync.EveryFrame(this, () => {
        // At most one piece is spawned per frame; an old piece is removed only on frames with no
        // spawn, and one dirty background is rebuilt only when neither happens, which spreads the
        // work across frames.
        bool spawned = spawnIfNeeded(this.gameMode);
        recalculateCurrent();
        if (!spawned) {
          bool destroyed = destroyOldStuff();
          if (!destroyed)
            regenerateBackground(false);
        }
        return true;
      });

    }

    private void calculateNextEventCounter() {
      // The int overload excludes the maximum, so the counter is 5 to 10.
      nextEventCounter = UnityEngine.Random.Range(5, 11);
    }

    public void Start(){
      // Only in test mode does this component start itself; otherwise some other caller must call
      // startLevel or startEndless.
      if (this.level.isTestMode){
        PlayScreen.onPlayScreenInitialized(play => {
          BaseCar _car = PlayScreen.carInstance.get;
          if (levelToTest == -1) startEndless(_car);
          else startLevel(levelToTest, _car);
        });
      }
    }

    /// <summary>
    /// Walks from the last known node rather than searching the list: it steps back while the car
    /// is left of the piece's start and forward while the car is right of its end, and it stops at
    /// either end of the list. Example: car x 550 on a piece spanning 0..500, with the next piece
    /// spanning 500..900, takes one step forward.
    /// </summary>
    private void recalculateCurrent() {
      if (car == null) return;
      float posX = car.body.transform.position.x;
      while (posX < currentDriving.Value.startPos.position.x && currentDriving.Previous != null) {
        currentDriving = currentDriving.Previous;
      }
      while (posX > currentDriving.Value.endPos.position.x && currentDriving.Next != null) {
        currentDriving = currentDriving.Next;
      }
      level.bottomLineY = currentDriving.Value.startPos.position.y + currentDriving.Value.deathOffset;
    }

    private bool destroyOldStuff() {
      // The back count includes the current piece, so >2 means at least two pieces lie behind the
      // car; only one piece is removed per call.
      if (activeParts.Count > 7 || calculateSpawnedPartsBack() > 2) {
        UnityEngine.Object.Destroy(activeParts.First.Value.gameObject);
        // Keeps currentDriving off a node that is about to be removed.
        if (currentDriving == activeParts.First)
          currentDriving = currentDriving.Next;
        activeParts.RemoveFirst();
        return true;
      }
      return false;
    }

    private bool spawnIfNeeded(GameMode gameMode) {
      while (futureParts.Count < 4) {
        prepareNewFuturePart();
      }
      // Spawns when the track end is less than 200 units ahead of the car in x, or fewer than two
      // pieces remain from the current one onward, counting the current one.
      if (lastPos.x < (car.body.position.x + 200) 
        || calculateSpawnedPartsFront() < 2) {
        
        var futurePart = futureParts[0];
        futureParts.RemoveAt(0);
        // Refills at once, so the queue stays at four and the background points stay one piece
        // ahead.
        prepareNewFuturePart();
        
        var newPart = UnityEngine.Object.Instantiate(futurePart);
        newPart.initRandomlyEnabledElements(gameMode);
        // Shifts the clone so its startPos lands on lastPos. Example: a template at (10,0) with
        // startPos (12,3) and lastPos (100,5) puts the clone at (98,2), so its startPos is at
        // (100,5).
        newPart.transform.position = futurePart.transform.position - futurePart.startPos.position + lastPos;
        newPart.gameObject.SetActive(true);
        lastPos = newPart.endPos.position;
        activeParts.AddLast(newPart);
        
        // Only flags the terrains; the per-frame callback rebuilds them later, one per frame.
        if (backgroundTerrains) backgroundTerrains.setDirty();
        
        return true;
      }
      return false;
    }

    private void prepareNewFuturePart() {
      var nextPart = getNextRandomPart();
      futureParts.Add(nextPart);
      // Seeds the endless outline at the origin, which matches the initial lastPos.
      if (pointsForBackgroundGen.Count == 0) {
        pointsForBackgroundGen.Add(Vector3.zero);
      } 
      // Adds the piece's start-to-end offset to the previous point, so the joints are traced from
      // templates before anything is instantiated.
      pointsForBackgroundGen.Add(pointsForBackgroundGen.Last() + nextPart.endPos.position 
                                 - nextPart.startPos.position);
      if (pointsForBackgroundGen.Count > 10) {
        pointsForBackgroundGen.RemoveAt(0);
      }
    }

    private EndlessPartBinding getNextRandomPart() {
      nextEventCounter--;
      if (nextEventCounter <= 0) {
        calculateNextEventCounter();
        // If partsWithEvents yields nothing, it falls back to a regular part.
        return partsWithEvents.random().getOrElse(() => parts.random().get);
      }
      return parts.random().get;
    }
    
    private bool regenerateBackground(bool force) {
      // force rebuilds every terrain; otherwise at most the first dirty one is rebuilt.
      if (backgroundTerrains)
        return backgroundTerrains.regenerateBackgrounds(pointsForBackgroundGen, car.body.position, force);
      else 
        return false;
    }

    /// <summary>
    /// Counts the current node and every node after it; the result is 0 when currentDriving is
    /// null.
    /// </summary>
    private int calculateSpawnedPartsFront() {
      var p = currentDriving;
      int c = 0;
      while (p != null) {
        c++;
        p = p.Next;
      }
      return c;
    }

    /// <summary>
    /// Counts the current node and every node before it.
    /// </summary>
    private int calculateSpawnedPartsBack() {
      var p = currentDriving;
      int c = 0;
      while (p != null) {
        c++;
        p = p.Previous;
      }
      return c;
    }

    /// <summary>
    /// Re-shows the scene pieces that Awake hid.
    /// </summary>
    private void enablePartsForLevel(LevelFromParts level) {
      foreach (EndlessPartBinding part in level.parts) {
        part.gameObject.SetActive(true);
      }
    }
  }
}
