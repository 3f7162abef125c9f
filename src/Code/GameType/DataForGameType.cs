/*
 * Per-game setup: worlds, music and volume, shared prefabs, cars, purchases and ad values. An
 * unset logo prefab is exposed as an empty Option, and additionalDefaultCars passes through
 * ensureNotNull. Editor validation is forwarded to gameIAPs, and allIAPs lists its purchases;
 * being virtual, it can be overridden.
 */
using System.Collections.Generic;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.Common;
using Assets.Code.UI;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.GameType {
  public class DataForGameType : MonoBehaviour, IMB_OnValidate {

    public WorldBinding[] worlds;

    public ContinuousSoundInfo gameBackgroundMusic;
    public ContinuousSoundInfo menuMusic;

    [FormerlySerializedAs("backgrounAudioVolume")]
    public float backgroundAudioVolume = 1;

    [SerializeField] [AdvancedInspector.Group("Optional")]
    private LogoUIBinding _logoUiPrefab;
    /// <summary>
    /// Callers get None instead of a missing reference when no logo prefab is assigned.
    /// </summary>
    public Option<LogoUIBinding> logoUiPrefab => F.opt(_logoUiPrefab);

    public GamePrefabs gamePrefabs;
    public CarsGroup availableCars;
    public GameIAPs gameIAPs;
    public DefaultCarsType defaultCarsType;

    [SerializeField, FormerlySerializedAs("additionalDefaultCars")]
    private CarSprites[] _additionalDefaultCars;
    public CarSprites[] additionalDefaultCars => _additionalDefaultCars.ensureNotNull();

    [SerializeField] private GreedyGameValues _greedyGame;
    public GreedyGameValues greedyGame => _greedyGame;
    
    /// <summary>
    /// gameIAPs is a plain serializable class, which Unity never calls OnValidate on, so the call
    /// must be forwarded from this component.
    /// </summary>
    public void OnValidate() { gameIAPs.OnValidate(); }

    public enum DefaultCarsType {
      FIRST_WORLD_AND_ADDITIONAL,
      ADDITIONAL_ONLY,
    }

    public virtual IEnumerable<UnvalidatedIAP> allIAPs() { return gameIAPs.all; }
  }
}
