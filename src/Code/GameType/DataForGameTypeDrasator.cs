/*
 * Extends the base game-type data with a fuel-refill purchase and mission and animation
 * references, and adds that refill to the purchases the base class reports.
 */
using System.Collections.Generic;
using Assets.Code.Cars;
using Assets.Code.Common;
using Assets.Code.Endless;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.GameType {
  public class DataForGameTypeDrasator : DataForGameTypeFKR {
    /// <summary>
    /// Lets assets serialized under the name refillFuel still load into this private field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("refillFuel")]
    private ConsumableIAP _refillFuel;
    public ConsumableIAP refillFuel => _refillFuel;

    public PlayerMissions playerMissions;
    public DrasatorAnimations drasatorAnimsPrefab;

    /// <summary>
    /// Adds the refill purchase, tagged with a fixed label string, to the base class's purchase
    /// sequence.
    /// </summary>
    public override IEnumerable<UnvalidatedIAP> allIAPs()
      => base.allIAPs()
         .Concat(new UnvalidatedIAP("DataForGameTypeAdvanced.refillFuel", refillFuel));
  }
}
