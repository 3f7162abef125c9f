/*
 * Holds Inspector references for a Spine-animated character: the skeleton and its renderer, the
 * names of its animations, and a water particle system with a spray sound. It has no methods of
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

namespace Assets.Code.Cars
{
    public class DrasatorAnimations : MonoBehaviour
    {
        public SkeletonAnimation animation;
        public MeshRenderer skeletonRenderer;
        /// <summary>
        /// SpineAnimation makes the Inspector offer the skeleton's animation names, so each string
        /// below must match one.
        /// </summary>
        [SpineAnimation]
        public string carDrive;
        [SpineAnimation]
        public string motorcycleDrive;
        [SpineAnimation]
        public string punch;
        [SpineAnimation]
        public string punch2;
        [SpineAnimation]
        public string punch3;
        [SpineAnimation]
        public string extinguishFire;
        [SpineAnimation]
        public string jump;
        [SpineAnimation]
        public string run;
        [SpineAnimation]
        public string heal;
        [SpineAnimation]
        public string idle;
        public ParticleSystem waterParticles;
        public Assets.modules.module_sounds.ContinuousSoundPlayer waterSpraySound;
    }
}
