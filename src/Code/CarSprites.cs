/*
 * Attaches a car's visual parts to a physics car and keeps them in step with it. init parents the
 * visuals under the car body, binds wheel sprites, spawns cargo and starts custom audio. After
 * physics, lateUpdate updates the wheels and sets animator or Spine speed from the left wheel's
 * angular velocity, while FixedUpdate drags the cargo to the car body. Fades run as one coroutine
 * at a time that lerps a shared alpha, pushes it to child sprites and skeletons, and exposes it to
 * observers through alpha.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using AdvancedInspector;

using Assets.Code.Models;
using Assets.Code.Screens.PlayUI;
using Assets.modules.module_sounds;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code {
    public class CarSprites : MonoBehaviour, IMB_OnValidate, IMB_FixedUpdate {
        const string GROUP_IAPS = "iaps";

        // Array of types this car sprite works with
        [Group(GROUP_IAPS)]
        public WorldCarType[] types;
        public Transform body, leftWheel, rightWheel;
        public SpriteRenderer carShadow;
        public Vector2 iconOffset;
        public float iconScaleFactor = 1f;
        public Rigidbody2D cargoPrefab;
        public Animator animator;
        public SkeletonAnimation skeletonAnimation;
        public float animatorSpeedRatio;
        public Material customBikerMaterial;

        public CarAudio customAudio;

        [Tooltip("Particles that will be enabled on next frame")]
        public ParticleSystem particles;

        public UnityEvent onInitialize;

        public DrasatorCarParticles drasatorParticles;

        public int price;
        public string title, uniqueId;
        [SerializeField]
        SoundInfo _carSelectSound;

        public IRxVal<float> alpha { get { return _alpha; } }
        /// <summary>
        /// Starts at 1, fully opaque. Fades write it and setAlphaValue reads it, so alpha observers
        /// and renderers always see the same number.
        /// </summary>
        readonly IRxRef<float> _alpha = RxRef.a(1f);
        public Option<SoundInfo> carSelectSound { get { return F.opt(_carSelectSound); } }

        // state
        Rigidbody2D cargo;

        BaseCar car;
        WheelSprite leftSprite, rightSprite;
        /// <summary>
        /// Holds the running fade so that a new fade stops it first; otherwise two coroutines would
        /// write _alpha at once.
        /// </summary>
        Option<UnityEngine.Coroutine> fadingCoroutine;

        /// <summary>
        /// Must run before lateUpdate can do anything, since lateUpdate returns early while car is
        /// null; FixedUpdate also reads car whenever cargo exists.
        /// </summary>
        public void init(BaseCar car, AudioMixerGroup carAudioGroup) {
            this.car = car;

            if (customBikerMaterial != null) {
                // Searches the car's hierarchy, not this object's, so every sprite under the car
                // gets the custom material.
                var spriteRenderers = car.GetComponentsInChildren<SpriteRenderer>();
                foreach(var sr in spriteRenderers)
                    sr.sharedMaterial = customBikerMaterial;
            }

            // Parenting under the body with zero local offset and rotation makes the visuals
            // follow the body with no per-frame code.
            transform.parent = car.body.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            // A wheel sprite is bound only when both this object and the car have that wheel;
            // otherwise the field stays null and the later ?. calls skip it.
            if (leftWheel && car.leftWheel) {
                leftSprite = leftWheel.gameObject.EnsureComponent<WheelSprite>();
                leftSprite.init(car.leftWheel, car);
            }
            if (rightWheel && car.rightWheel) {
                rightSprite = rightWheel.gameObject.EnsureComponent<WheelSprite>();
                rightSprite.init(car.rightWheel, car);
            }

            if (cargoPrefab != null) {
                // The cargo is spawned at the body's world pose and not parented; FixedUpdate
                // moves it on each physics step.
                cargo = Instantiate(cargoPrefab, car.body.transform.position, car.body.transform.rotation);
            }

            if (customAudio) {
                customAudio.init(car, carAudioGroup);
            }

            onInitialize.Invoke();
        }

        public void rotateWheels(float amount) {
            if (animator) {
                // Sets a fixed animator speed of 1 whatever amount is passed; amount only drives
                // the wheel sprites.
                animator.SetFloat("speed", 1f);
            }
            leftSprite?.rotateWheelsInMenu(amount);
            rightSprite?.rotateWheelsInMenu(amount);
        }

        /// <summary>
        /// Adds wheel sprites without binding them to a car, so only rotateWheels affects them;
        /// lateUpdate still returns early because car is null.
        /// </summary>
        public void initMenu() {
            if (leftWheel) 
                leftSprite = leftWheel.gameObject.EnsureComponent<WheelSprite>();
            if (rightWheel) 
                rightSprite = rightWheel.gameObject.EnsureComponent<WheelSprite>();
        }

        // lateUpdate is called after FixedUpdate, so that post-physics info can be updated
        public void lateUpdate(bool wheelPositionsLocked) {
            if (car == null) return;
            leftSprite?.onLateUpdate(wheelPositionsLocked);
            rightSprite?.onLateUpdate(wheelPositionsLocked);
            if (animator) {
                // For example, an angular velocity of 200 with animatorSpeedRatio 0.01 gives an
                // animator speed of 2, and the value goes negative when rolling backwards.
                float carSpeed = car.leftWheel.angularVelocity;
                animator.SetFloat("speed", carSpeed * animatorSpeedRatio);
            }

            if (skeletonAnimation) {
                float carSpeed = car.leftWheel.angularVelocity;
                // Clamped at 0, so -200 × 0.01 = -2 becomes 0 and the skeleton pauses instead of
                // playing backwards.
                skeletonAnimation.timeScale = Mathf.Max(carSpeed * animatorSpeedRatio, 0f);
            }
        }

        // Workaround for the car body in FixedUpdate getting position a frame before everything else
        // and Rigidbody2D bug (http://forum.unity3d.com/threads/361046/#post-3503242)
        // Making it into kinematic.
        public void FixedUpdate() {
            if (cargo != null) {
                cargo.MovePosition(car.body.position);
                cargo.MoveRotation(car.body.rotation);
            }
        }

        public void OnValidate() {
            try {
                // Resize arrays if needed
                if ((types?.Length ?? 0) == 0) {
                    // Ensures the inspector array always has at least one default element.
                    types = new WorldCarType[1];
                }
            }
            catch (Exception ex) {
                Log.d.error($"For object '{gameObject.name}'", ex);
                // Logs with the object's name so the failing object can be found, then rethrows.
                throw;
            }
        }

        public void fadeOut(float time = 0.5f, float targetAlpha = 0f) {
            fadeAllSpritesAndSkeletons(targetAlpha, time);
        }

        public void fadeIn(float time = 0.5f) {
            fadeAllSpritesAndSkeletons(1f, time);
        }

        void fadeAllSpritesAndSkeletons(float targetAlpha, float time) {
            // Passing true includes inactive children, so hidden parts fade too.
            var srArray = GetComponentsInChildren<SpriteRenderer>(true);
            var spineArray = GetComponentsInChildren<SkeletonAnimation>(true);
            // The start alpha comes from the first sprite renderer, or else the first skeleton. If
            // neither exists, color is empty, no fade starts and alpha keeps its value.
            var color =
                srArray.get(0).map(a => a.color)
                || spineArray.get(0).map(a => a.Skeleton.GetColor());

            foreach (var color_ in color) {
                foreach (var coroutine in fadingCoroutine) StopCoroutine(coroutine);
                // Starts from the renderer's current alpha rather than _alpha, so fading in from
                // 0.3 spends the whole time going 0.3 to 1.
                fadingCoroutine = StartCoroutine(spriteAndSkeletonAlphaFade(srArray, spineArray,
                    from: color_.a, to: targetAlpha, time: time
                )).some();
            }
        }

        IEnumerator spriteAndSkeletonAlphaFade(SpriteRenderer[] srArray, SkeletonAnimation[] spineArray, float from, float to, float time) {
            foreach (var coroutinePercentage in new CoroutineInterval(time.seconds(), TimeScale.Game)) {
                _alpha.value = Mathf.Lerp(from, to, coroutinePercentage.value);
                setAlphaValue(srArray, spineArray);
                yield return null;
            }

            // Sets the exact target after the loop, so renderers end at the requested value.
            _alpha.value = to;
            setAlphaValue(srArray, spineArray);
        }

        void setAlphaValue(SpriteRenderer[] srArray, SkeletonAnimation[] spineArray) {
            foreach (var sr in srArray) {
                sr.color = sr.color.withAlpha(_alpha.value);
            }
            foreach (var spine in spineArray) {
                spine.skeleton.SetColor(spine.skeleton.GetColor().withAlpha(_alpha.value));
            }   
        }

        /// <summary>
        /// Changes only _alpha and never touches renderers, so only observers of alpha see this
        /// fade.
        /// </summary>
        IEnumerator spriteAlphaFade(float from, float to, float time) {
            foreach (var coroutinePercentage in new CoroutineInterval(time.seconds(), TimeScale.Game)) {
                _alpha.value = Mathf.Lerp(from, to, coroutinePercentage.value);
                yield return null;
            }

            _alpha.value = to;
        }
    }
}
