/*
 * Adds a cannon to the play UI. init finds the car's projectile binding, attaches muzzle particles
 * at its shot position, and subscribes the fire button. Update counts the cooldown down and shows
 * it in the fire image. Each accepted press starts a coroutine that fires a burst of projectiles,
 * and each shot pushes the car back.
 */
using Assets.Code.Logging;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  internal class TankPlayUI : StandardPlayUI, IMB_Update {
    [SerializeField] private com.tinylabproductions.TLPLib.Components.UIClickForwarder fireClick;
    [SerializeField] private Image fireImage;
    /// <summary>
    /// Stays empty when the car has no projectile binding, so Update then does nothing.
    /// </summary>
    Option<float> fireCooldown = F.none<float>();
    float currentCooldown = 0;

    public void Update() {
      foreach (var f in fireCooldown)
      {
        currentCooldown -= Time.deltaTime;
        // InverseLerp clamps to 0..1: with a 2-second cooldown and 1 second left the fill is 0.5,
        // and it reads 1 once the time is up.
        fireImage.fillAmount =  Mathf.InverseLerp(f, 0, currentCooldown);
      }
    }
    
    
  public System.Collections.IEnumerator fireCannon(CarProjectileBinding binding, BaseCar car)
  {
        for (var i = 0; i < binding.projectileCount; i++)
        {
            shootProjectile(binding, car);
            yield return new WaitForSeconds(binding.projectileShootingRate);
        }
  }
    
    
  public void shootProjectile(CarProjectileBinding binding, BaseCar car)
  {
    var direction = binding.shotPosition.right;
    // Recoil: an impulse on the car opposite to the firing direction.
    car.body.AddForce(-direction * binding.pushBackForce, ForceMode2D.Impulse);
    
    ProjectileMovement clone = Instantiate(binding.projectilePrefab);
            clone.changeImageRotation(binding.shotPosition.rotation);

            clone.transform.position = binding.shotPosition.position;
            clone.body.AddForce(direction * binding.fireForce, ForceMode2D.Impulse);
    }

    public override void init(BaseCar car) {
      base.init(car);

      var bindingOpt = car.GetComponentOpt<CarProjectileBinding>();
      bindingOpt.voidFold(
        () => Log.d.error($"Component '{nameof(CarProjectileBinding)}' not found."),
        binding =>  {
                        fireCooldown = F.some(binding.fireCooldown);

                        var particles = Instantiate(binding.particles);
                        // Parented without keeping world position and zeroed locally, so the
                        // particles sit on the shot point and turn with it.
                        particles.transform.SetParent(binding.shotPosition.transform, false);
                        particles.transform.localRotation = Quaternion.identity;
                        particles.transform.localPosition = Vector3.zero;

                        // Fires only while the cooldown is below zero. Because the cooldown starts
                        // at 0, the button only works after Update has run at least once.
                        fireClick.onClick.subscribe(gameObject, _ => {if(currentCooldown<0) {
                            StartCoroutine(fireCannon(binding, car));
                            currentCooldown = binding.fireCooldown;
                            particles.Play();
                        }});
                    }
      );
    }
  }
}
