/*
 * Holds inspector-set particle systems for rocket, boost, jump and break effects, plus a rocket
 * tween. It has no logic.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class DrasatorCarParticles
  : MonoBehaviour
  {
    public ParticleSystem[] rocketParticles;
    public ParticleSystem[] boostParticles;
    public ParticleSystem[] jumpParticles;
    public ParticleSystem[] breakParticles;
    public DOTweenAnimation rocketAnim;
  }
}
