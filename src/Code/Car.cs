/*
 * Wheeled car driven through joint motors. Each physics step builds a speed ratio from three
 * optional limits: fading near max speed, a slow start below a forward-speed threshold, and a cut
 * while the nose rotates up. Motor speed and torque then go to every WheelJoint2D and HingeJoint2D
 * found in the children, or braking values when the button is released. Forward force and torque
 * are added while upright. The car is marked lost once it stays flipped and slow too long, and
 * tilt torque is limited by angle and spin. init must collect the joints before base.init, which
 * already runs one step.
 */
using System;
using AdvancedInspector;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using TLPLib;
using TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Extensions;
using Assets.Code.Audio;
using Assets.Code.Utils;

namespace Assets.Code
{
  public class Car : BaseCar
  {
    #region Public stuff

    // Control parameters
    public float wheelSpeed = 1500f;

    public float wheelForce = 50f;
    public float forceRight = 100f;
    public Vector2 relativeForce = Vector2.zero;
    public float rotationForce = 0f;
    #endregion

    #region Inspector fields

    [SerializeField]
    private bool smoothMaxSpeed = false;

    [Inspect("smoothMaxSpeedOn")]
    [SerializeField]
    private float smoothMaxSpeedWindow = 5f;

    #endregion

    #region Internal stuff

    [NonSerialized]
    public Subject<float> collisionForcesWithTerrain = new Subject<float>();

    private WheelJoint2D[] wheelJoints;
    private HingeJoint2D[] hingeJoints;
    private SliderJoint2D[] sliders;
    private Rigidbody2D[] wheels;
    private HingeJoint2D leftWheelJoint;

    [SerializeField]
    private float cantMoveDelaySeconds = 4f;

    [SerializeField]
    private float movingVelocityThreshold = 3f;

    [SerializeField]
    private bool isMotorcycle = false;

    [SerializeField]
    private bool smoothSpeedup = false;

    [Inspect("smoothSpeedupOn")]
    [SerializeField]
    private float smoothSpeedupThreshold = 0f;

    [Inspect("smoothSpeedupOn")]
    [SerializeField]
    private float smoothSpeedupRatio = 0.1f;

    [SerializeField]
    private bool disableMotorOnHighSpeed = false;

    [SerializeField]
    private bool lowerSpeedWhenFrontWheelNotTouching = false;

    [NonSerialized]
    public float lastWheelCollision;

    [Inspect("lowerSpeedOn")]
    [SerializeField]
    private float lowerSpeedDelay = 0.1f;

    [Inspect("lowerSpeedOn")]
    [SerializeField]
    private float lowerSpeedAngularVelocityThreshold = 20f;

    [Inspect("lowerSpeedOn")]
    [SerializeField]
    private float lowerSpeedRatio = 0.5f;

    /// <summary>
    /// These getters are the names given to the Inspect attributes on the related fields.
    /// </summary>
    private bool smoothMaxSpeedOn { get { return smoothMaxSpeed; } }

    private bool smoothSpeedupOn { get { return smoothSpeedup; } }

    private bool lowerSpeedOn { get { return lowerSpeedWhenFrontWheelNotTouching; } }

    [Header("Stop when button is released")]
    [SerializeField]
    private bool brakeWhenReleased = false;

    private bool brakeWhenReleasedOn { get { return brakeWhenReleased; } }

    [Inspect("brakeWhenReleasedOn")]
    [SerializeField]
    private float brakeWheelForce = 50f;

    #endregion

    [SerializeField]
    private float tiltLimit = 45f;


    /// <summary>
    /// Starts true so the first idle step, run from init, rewrites the motors.
    /// </summary>
    private bool lastState = true;
    private float lastWheelLeftCollision;
    private bool flippedOver;
    [NonSerialized]
    public float lastMoveTime;

    private bool doMud;
    private ParticleSystem mudParticles;

    public override void updatePhysicsInner(bool accelerate, bool goBack, float tilt)
    {
      float velocity = body.velocity.magnitude;
      float forwardVelocity = calcForwardVelocity();
      float angularVelocity = body.angularVelocity;

      // Computed before the speed cap can clear accelerate, so hitting max speed never counts as
      // braking.
      bool stopping = !accelerate && brakeWhenReleased;

      if(body.velocity.x > 0 && velocity > calculatedMaxSpeed) accelerate = false;
      float maxSpeedRatio = 1f;
      float lowerSpeedRatio = 1f;

      if (accelerate && smoothMaxSpeed)
      {
        var minMaxSpeed = calculatedMaxSpeed - smoothMaxSpeedWindow;
        if (velocity > minMaxSpeed)
        {
          // Calculated max 20 and window 5: fading starts at 15, 17.5 gives 0.5, and 20 or more
          // gives 0.
          maxSpeedRatio = Mathf.Lerp(1f, 0f, (velocity - minMaxSpeed) / smoothMaxSpeedWindow);
        }
      }

      if (accelerate && smoothSpeedup)
      {
        if(forwardVelocity < smoothSpeedupThreshold)
        {
          // Threshold 10 and ratio 0.1 at forward speed 5 give Lerp(0.1, 1, 0.5) = 0.55, and the
          // smaller of this and the max-speed ratio wins. Lerp clamps, so rolling backwards gives
          // 0.1.
          maxSpeedRatio = Math.Min(maxSpeedRatio, Mathf.Lerp(smoothSpeedupRatio, 1f, forwardVelocity / smoothSpeedupThreshold));
        }
      }

      if(lowerSpeedWhenFrontWheelNotTouching)
      {
        if(Time.time - lastWheelLeftCollision > lowerSpeedDelay)
        {
          // Applies only after lowerSpeedDelay without a front-wheel contact time and while
          // spinning counterclockwise faster than the threshold. The Min keeps the ratio at most
          // 1.
          if(angularVelocity > lowerSpeedAngularVelocityThreshold)
          {
            lowerSpeedRatio = Math.Min(lowerSpeedRatio, this.lowerSpeedRatio);
          }
        }
      }

      // For example 1500 × boost 1 × 0.55 × 1 gives a target speed of 825; not accelerating gives
      // 0.
      float wheelJointSpeed = accelerate ? wheelSpeed * calculatedBoost * maxSpeedRatio * lowerSpeedRatio : 0;
      float jointForce = wheelForce;
      bool jointsRun = accelerate;
      // Braking holds the motors at speed 0 with brakeWheelForce torque and keeps them on.
      if (stopping)
      {
        wheelJointSpeed = 0;
        jointForce = brakeWheelForce;
        jointsRun = true;
      }

      // if false, automotors are set using 'useMotor'
      if (lastState != accelerate || smoothMaxSpeed || smoothSpeedup || disableMotorOnHighSpeed || brakeWhenReleased)
      {
        for (int i = 0; i < wheelJoints.Length; i++)
        {
          var joint = wheelJoints[i];
          var jointMotor = joint.motor;
          // WheelJoint2D takes the negated speed and HingeJoint2D the plain value, and each
          // high-speed check below uses the matching sign.
          jointMotor.motorSpeed = -wheelJointSpeed;
          jointMotor.maxMotorTorque = jointForce;
          joint.motor = jointMotor;

          var useMotor = jointsRun;
          // The motor is switched off while the joint already spins past the target in the driving
          // direction, so its torque does not pull it back to the target. With a target of -1500
          // and a joint at -1800, the motor goes off.
          if (!stopping && disableMotorOnHighSpeed && joint.jointSpeed < -wheelJointSpeed)
          {
            useMotor = false;
          }
          joint.useMotor = useMotor;
        }
        for (int i = 0; i < hingeJoints.Length; i++)
        {
          var joint = hingeJoints[i];
          var jointMotor = joint.motor;
          jointMotor.motorSpeed = wheelJointSpeed;
          jointMotor.maxMotorTorque = jointForce;
          joint.motor = jointMotor;

          var useMotor = jointsRun;
          if (!stopping && disableMotorOnHighSpeed && joint.jointSpeed > wheelJointSpeed)
          {
            useMotor = false;
          }
          joint.useMotor = useMotor;
        }
      }

      // no reaction to 'accelerate'
      for (int i = 0; i < sliders.Length; i++)
      {
        var slider = sliders[i];
        var sliderMotor = slider.motor;
        // Motor values are written every step, but the motor stays off.
        sliderMotor.maxMotorTorque = 100;
        sliderMotor.motorSpeed = slider.jointTranslation * 100;
        slider.motor = sliderMotor;
        slider.useMotor = false;
      }


      float rotation = body.transform.eulerAngles.z;
      if (!isMotorcycle)
      {
        // Motorcycles count as flipped only between 100 and 240 degrees, a narrower band than the
        // 90 to 270 used for cars.
        flippedOver = rotation >= 90 && rotation <= 270;
      } else
      {
        flippedOver = rotation >= 100 && rotation <= 240;
      }

      if (accelerate)
      {
        if (!flippedOver)
        {
          body.AddForce(new Vector2(forceRight * maxSpeedRatio, 0));
          if (relativeForce.x != 0 || relativeForce.y != 0)
          {
            body.AddRelativeForce(relativeForce);
          }

          // The torque is added only when it opposes the current spin or the body is not spinning,
          // since Math.Sign(0) is 0.
          if(!Mathf.Approximately(rotationForce, 0) && Math.Sign(rotationForce) != Math.Sign(angularVelocity))
          {
            body.AddTorque(rotationForce);
          }
        }
      }

      if (body.velocity.magnitude >= movingVelocityThreshold)
      {
        lastMoveTime = Time.time;
      }

      // lost is set here but never cleared in this class.
      if (flippedOver && (Time.time - lastMoveTime > cantMoveDelaySeconds))
      {
        lost = true;
      }
      
      if (isMotorcycle && mudParticles)
      {
        var mud = mudParticles.emission;
        mud.enabled = doMud;
        mud.rate = new ParticleSystem.MinMaxCurve(Mathf.Abs(leftWheelJoint.jointSpeed) / 5);
        doMud = false;
      }

      if (tilt > 0)
      {
        // Positive tilt is refused between tiltLimit and 90 degrees: with a limit of 45 it is
        // blocked from 45 to 90.
        if (body.angularVelocity < maxTiltSpeed && (rotation > 90 || rotation < tiltLimit))
        {
          body.AddTorque(tilt * tiltStrength);
        }
      }
      else if (tilt < 0)
      {
        // Mirror of the rule above: with a limit of 45, negative tilt is blocked from 270 to 315
        // degrees.
        if (body.angularVelocity > -maxTiltSpeed && (rotation < 270 || rotation > 360 - tiltLimit))
        {
          body.AddTorque(tilt * tiltStrength);
        }
      }

      // Remembered so the next step can tell whether accelerate changed.
      lastState = accelerate;
    }

    public override void init(bool realPlayer = false)
    {
      // The joints that hold and drive the wheels are the car's own.
      wheelJoints = GetComponentsInChildren<WheelJoint2D>();
      hingeJoints = GetComponentsInChildren<HingeJoint2D>();
      sliders = GetComponentsInChildren<SliderJoint2D>();
      // Called last because base.init runs updatePhysics, which reads the joint arrays gathered
      // above.
      base.init(realPlayer);
    }

    protected float calcForwardVelocity()
    {
      // Velocity projected on the body's own right axis; this is negative when the car rolls
      // backwards relative to its nose.
      return Vector3.Dot(body.transform.right.normalized, body.velocity);
    }
  }
}
