/*
 * Switches a set of particle systems' emission on and off together, caching their emission modules
 * in Awake and starting with emission off.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class RCTurboParticles : MonoBehaviour, IMB_Awake {
    [SerializeField] private ParticleSystem[] particles;
    private ParticleSystem.EmissionModule[] emissions;

    public void Awake() {
      emissions = particles.map(p => p.emission);
      setEmission(false);
    }

    public void setEmission(bool enabled) {
      for (int i = 0; i < emissions.Length; i++) {
        // Writing to a cached EmissionModule changes its particle system, since the module only
        // refers back to it.
        emissions[i].enabled = enabled;
      }
    }
  }
}
