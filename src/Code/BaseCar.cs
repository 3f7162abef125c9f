/*
 * Shared base for the player's and other cars: subclasses apply their own forces by overriding
 * updatePhysicsInner, and updatePhysics wraps that call. Before passing on acceleration it
 * requires controlsActive. For the real player it then publishes the sprite a wheel last touched
 * and emits onFixedUpdate. init needs body and centerOfMass assigned. It merges trigger events
 * from every dynamic child rigidbody into carTrigger and finishTrigger, feeds wheel and body
 * collisions into collisions for the real player only, and ends with one idle updatePhysics call.
 * A timed multiplier from speedBoost scales calculatedMaxSpeed, and setMaterial/restoreMaterial
 * swap the material on every sprite renderer.
 */
using System;
using System.Linq;
using Assets.Code.Audio;
using Assets.Code.Player;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using TLPLib;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code
{
  public class BaseCar : MonoBehaviour
  {
    [SerializeField]
    protected float tiltStrength = 250f;

    [SerializeField]
    protected float maxTiltSpeed = 150f;

    [SerializeField]
    private Transform centerOfMass = null;

    #region Exported references

    public Rigidbody2D body;
    public Rigidbody2D leftWheel;
    public Rigidbody2D rightWheel;

    public CarSprites carSprites { get; private set; }

    public PlayUI customGameUIPrefab;

    public float maxSpeed = 20f;
    /// <summary>
    /// Max speed scaled by any active boost: with maxSpeed 20 and a 1.5 boost still running this
    /// gives 30, and it drops back to 20 once boostEndTime passes.
    /// </summary>
    public float calculatedMaxSpeed { get { return maxSpeed * calculatedBoost; } }

    #endregion

    #region Triggers

    /// <summary>
    /// Emits once per updatePhysics call, and only for the real player.
    /// </summary>
    public IObservable<Unit> onFixedUpdate { get { return _onFixedUpdate; } }
    readonly Subject<Unit> _onFixedUpdate = new Subject<Unit>();

    /// <summary>Finish line trigger</summary>
    public IObservable<Collider2D> finishTrigger;
    /// <summary>
    /// Assigned in init; stays null until init runs.
    /// </summary>
    public IObservable<Collider2D> carTrigger;
    public IObservable<Collision2D> collisions;

    public bool controlsActive { get; private set; } = true;

    #endregion

    private bool realPlayer;
    public bool lost;

    public bool wheelPositionsLocked = false;

    /// <summary>
    /// Filled by onWheelTouch between physics steps, where the last contact wins. updatePhysics
    /// publishes it and then clears it.
    /// </summary>
    private Option<Sprite> wheelTouchSprite = F.none<Sprite>();

    public IRxVal<Option<Sprite>> wheelTouch { get { return _wheelTouch; } }
    RxRef<Option<Sprite>> _wheelTouch = new RxRef<Option<Sprite>>(F.none<Sprite>());

    public Option<DrasatorCarParticles> drasatorParticles = F.none<DrasatorCarParticles>();

    public virtual bool disableCarAudio { get { return false; } }

    private float boostSpeedMultiplier = 1f;
    /// <summary>
    /// Starts at float.MinValue so calculatedBoost returns 1 until speedBoost is first called.
    /// </summary>
    private float boostEndTime = float.MinValue;

    public void updatePhysics(bool accelerate, bool goBack = false, float tilt = 0.0f)
    {
      // Inactive controls cancel acceleration only; goBack and tilt still reach the subclass.
      updatePhysicsInner(accelerate && controlsActive, goBack, tilt);
      if (realPlayer)
      {
        // Publish first, then reset, so a step with no wheel contact publishes none on the
        // following call.
        _wheelTouch.value = wheelTouchSprite;
        wheelTouchSprite = F.none<Sprite>();
        _onFixedUpdate.push(default(Unit));
      }
    }

    /// <summary>
    /// Does nothing here; subclasses apply motors, forces and torque.
    /// </summary>
    public virtual void updatePhysicsInner(bool accelerate, bool goBack, float tilt)
    {

    }

    internal void LateUpdate()
    {
      // carSprites is null until addSprites has run.
      if (carSprites)
      {
        carSprites.lateUpdate(wheelPositionsLocked);
      }
    }

    public virtual void init(bool realPlayer = false)
    {
      this.realPlayer = realPlayer;
      // Throws if body or centerOfMass is unassigned.
      body.centerOfMass = centerOfMass.localPosition;
      // Only dynamic rigidbodies are included, so kinematic or static children get neither trigger
      // listeners nor continuous collision.
      var parts = gameObject
        .GetComponentsInChildren<Rigidbody2D>()
        .Where(rb => rb.bodyType == RigidbodyType2D.Dynamic)
        .ToList();

      const string finishTag = "finish";
      // Adds a new TriggerEnter2D to every part on each init call, then merges their streams into
      // one.
      var triggers = parts
        .Select(b => b.gameObject.AddComponent<TriggerEnter2D>().triggerEnter)
        .ToArray();
      var carTrigger = ObservableOps.joinAll(triggers);
      this.carTrigger = carTrigger;
      // finishTrigger is carTrigger narrowed to colliders tagged "finish".
      this.finishTrigger = carTrigger.filter(c => c.CompareTag(finishTag));

      foreach (var r in parts)
      {
        r.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
      }

      if (carSprites && carSprites.particles)
      {
        var particles = carSprites.particles;
        var emission = particles.emission;
        // Emission is off and the particles object is hidden for the current frame; both are
        // restored and playback restarted on the next frame.
        emission.enabled = false;
        particles.gameObject.SetActive(false);

        ASync.NextFrame(
          this,
          () =>
          {
            particles.gameObject.SetActive(true);
            emission.enabled = true;
            particles.Play();
          }
        );
      }

      // Created for every car, but it is fed only in the real-player branch below, so for other
      // cars it never emits.
      var collisionSubject = new Subject<Collision2D>();
      collisions = collisionSubject;

      if (realPlayer)
      {
        if (leftWheel)
        {
          var leftCollisionObs = leftWheel.gameObject.EnsureComponent<Collision2DObs>();
          leftCollisionObs.collisionEnter.subscribe(gameObject, collisionSubject.push);
          // Enter and stay contacts both go to onWheelTouch, so the sprite is refreshed while a
          // wheel keeps resting on something.
          leftCollisionObs.collisionEnterStay.subscribe(gameObject, onWheelTouch);
        }
        if (rightWheel)
        {
          var rightCollisionObs = rightWheel.gameObject.EnsureComponent<Collision2DObs>();
          rightCollisionObs.collisionEnter.subscribe(gameObject, collisionSubject.push);
          rightCollisionObs.collisionEnterStay.subscribe(gameObject, onWheelTouch);
        }

        body.gameObject.EnsureComponent<Collision2DObs>().collisionEnter.subscribe(gameObject, collisionSubject.push);
      }

      // Idle first step: the subclass sets its non-accelerating state, and for the real player it
      // publishes an empty wheelTouch.
      updatePhysics(false);
    }

    private void onWheelTouch(Collision2D col)
    {
      // Contacts without a game object, renderer or sprite are ignored and leave any earlier value
      // in place.
      if (!col.gameObject) return;
      
      var r = col.gameObject.GetComponent<SpriteRenderer>();
      if (!r) return;
      if (!r.sprite) return;

      wheelTouchSprite = r.sprite.some();
    }

    public virtual void addSprites(CarSprites carSpritesPrefab, AudioMixerGroup carAudioGroup)
    {
      carSprites = Instantiate(carSpritesPrefab);

      // Runs at most once, only when the sprites prefab defines drasator particles.
      foreach (var drasatorParticlesPrefab in F.opt(carSprites.drasatorParticles))
      {
        var cp = Instantiate(drasatorParticlesPrefab);
        cp.transform.SetParent(carSprites.transform);
        cp.transform.localPosition = Vector3.zero;
        drasatorParticles = cp.some();
      }

      // Runs after the particles are attached, so carSprites.init sees them.
      carSprites.init(this, carAudioGroup);
    }

    public void setControlsActive(bool active)
    {
      controlsActive = active;
    }

    public void lockWheelPositions(bool locked)
    {
      wheelPositionsLocked = locked;
    }


    /// <summary>
    /// Captured from the first renderer on the first setMaterialInner call and never reset
    /// afterwards.
    /// </summary>
    private Material originalMaterial;
    [NonSerialized]
    public bool materialChanged;

    public void setMaterial(Material mat)
    {
      materialChanged = true;
      setMaterialInner(mat);
    }
    
    private void setMaterialInner(Material mat)
    {
      var renderers = carSprites.GetComponentsInChildren<SpriteRenderer>();

      foreach (var sprite in renderers)
      {
        // Only one material is remembered, so restoreMaterial gives every renderer the first one's
        // original even if they differed.
        if (!originalMaterial)
        {
          originalMaterial = sprite.sharedMaterial;
        }

        sprite.sharedMaterial = mat;
      }
    }

    /// <summary>
    /// Does nothing if setMaterial was never called, and then materialChanged stays as it is.
    /// </summary>
    public void restoreMaterial()
    {
      if (originalMaterial)
      {
        materialChanged = false;
        setMaterialInner(originalMaterial);
      }
    }

    public float getCurrentSpeedRatio()
    {
      // Speed over current max speed, clamped to 0..1: 15 against a max of 20 gives 0.75, and 25
      // gives 1.
      return Mathf.Clamp01(body.velocity.magnitude / calculatedMaxSpeed);
    }

    public float calculatedBoost
    {
      get
      {
        // The multiplier applies only while Time.time is before boostEndTime.
        return boostEndTime > Time.time ? boostSpeedMultiplier : 1f;
      }
    }

    public void speedBoost(float speedMultiplier, float boostDuration)
    {
      boostSpeedMultiplier = speedMultiplier;
      // A new call overwrites both the multiplier and the end time, so boosts never stack or
      // extend one another.
      boostEndTime = Time.time + boostDuration;
    }
  }
}
