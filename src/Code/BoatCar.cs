/*
 * Drives a boat-style car each physics step. It caps forward speed, can fade thrust near the cap,
 * and pushes from the motor trigger's point only while that trigger reports contact and the hull
 * is upright. It adds a flat rightward push unless the hull spins too fast, and applies tilt
 * torque up to a spin limit. When the boat stays upside down and slow for cantMoveDelaySeconds, a
 * one-second tween turns it back to zero rotation.
 */
using System;
using AdvancedInspector;
using Assets.Code.Utils;
using DG.Tweening;
using TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code
{
  class BoatCar : BaseCar
  {
    [SerializeField]
    private Trigger2DStay motorTrigger = null;
    [SerializeField]
    private float forceRight = 100f;
    [SerializeField]
    private float motorForce = 100f;
    [SerializeField]
    private bool smoothMaxSpeed = false;
    [SerializeField]
    private float smoothMaxSpeedWindow = 5f;
    [SerializeField]
    private float rotationThreshold = 80f;
    [SerializeField]
    private float cantMoveDelaySeconds = 4f;
    [SerializeField]
    private float movingVelocityThreshold = 5f;

    [SerializeField]
    private ParticleSystem motorParticles = null;
    [SerializeField]
    private Transform particlesParent = null;

    private bool flippedOver;
    private float lastMoveTime;
    private float lastOK;

    public override void updatePhysicsInner(bool accelerate, bool backwards, float tilt)
    {
      float velocity = body.velocity.magnitude;
      // The cap applies only while moving right; leftward speed never disables acceleration.
      if (body.velocity.x > 0 && velocity > calculatedMaxSpeed) accelerate = false;
      float maxSpeedRatio = 1f;

      if (accelerate && smoothMaxSpeed)
      {
        float minMaxSpeed = calculatedMaxSpeed - smoothMaxSpeedWindow;
        if (velocity > minMaxSpeed)
        {
          // With a calculated max of 20 and a window of 5, fading starts at 15: 17.5 gives 0.5 and
          // 20 gives 0. Lerp clamps, so anything above 20 also gives 0.
          maxSpeedRatio = Mathf.Lerp(1f, 0f, (velocity - minMaxSpeed) / smoothMaxSpeedWindow);
        }
      }
      
      float rotation = body.transform.eulerAngles.z;
      // eulerAngles.z lies in 0..360, and 90 to 270 counts as upside down.
      flippedOver = rotation >= 90 && rotation <= 270;

      var emission = motorParticles.emission;
      if (accelerate && motorTrigger.triggerActive && !flippedOver)
      {
        // Thrust follows the trigger's local right and is applied at its position, so it can also
        // turn the hull.
        Vector2 force = motorTrigger.transform.TransformDirection(Vector3.right);
        force.Normalize();
        body.AddForceAtPosition(force * (motorForce * maxSpeedRatio), motorTrigger.transform.position);
        emission.enabled = true;

      } else
      {
        emission.enabled = false;
      }
      
      // Keeps the particles parent at zero world rotation whatever the hull's angle.
      var particlesAngle = particlesParent.eulerAngles;
      particlesAngle.z = 0;
      particlesParent.eulerAngles = particlesAngle;

      // angularVelocity is in degrees per second; spinning faster than rotationThreshold
      // suppresses the flat push.
      bool tooSteep = Mathf.Abs(body.angularVelocity) > rotationThreshold;
      if(accelerate && !flippedOver && !tooSteep)
      {
        body.AddForce(new Vector2(forceRight * maxSpeedRatio, 0));
      }

      if (body.velocity.magnitude >= movingVelocityThreshold)
      {
        lastMoveTime = Time.time;
      }

      if (!flippedOver)
      {
        lastOK = Time.time;
      }
      else if (Time.time - Mathf.Max(lastOK, lastMoveTime) > cantMoveDelaySeconds)
      {
        // flipping over for more than cantMoveDelaySeconds seconds
        lastOK = Time.time;

        DOTween.To(
          () => body.rotation % 360,
          (f) => body.MoveRotation(f),
          0f,
          1f
        );
      }

      if (tilt > 0)
      {
        // Torque is added only while spin in the tilt's direction is below maxTiltSpeed.
        if (body.angularVelocity < maxTiltSpeed)
        {
          body.AddTorque(tilt * tiltStrength);
        }
      }
      else if (tilt < 0)
      {
        if (body.angularVelocity > -maxTiltSpeed)
        {
          body.AddTorque(tilt * tiltStrength);
        }
      }
    }

    public override void init(bool realPlayer = false)
    {
      // Set before base.init, because base.init already runs updatePhysicsInner and the flip timer
      // must count from now.
      this.lastOK = Time.time;
      base.init(realPlayer);
    }
  }
}
