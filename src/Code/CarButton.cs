/*
 * Shows a car prefab as a UI icon. setCar destroys any previous instance, places a new one under
 * iconParent (or this transform) on the UI layer, scales it and sets its title. It then adds up
 * the bounds of every child sprite and shifts the car so that box is centred on the parent, and
 * finally applies the prefab's icon offset. Subclasses call setCarScale after setCar to replace
 * the default scale of 30.
 */
using System.Linq;
using Assets.Code.Utils;
using com.beltelor.TLPLib.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  public class CarButton : MonoBehaviour {
    CarSprites car;

    public Text        carName;
    public Transform   iconParent;
    [SerializeField]
    UIDownScale _uiDownScale;
    
    public UIDownScale uiDownScale { get => _uiDownScale; }

    public void setCar(CarSprites carPrefab) {
      if (car != null) Destroy(car.gameObject);

      var thisParent = iconParent ? iconParent : transform;
      car = Instantiate(carPrefab);
      // Passing false keeps the prefab's local position, rotation and scale relative to the new
      // parent.
      car.transform.SetParent(thisParent, false);
      car.gameObject.setLayerRecursively((int)SRLayers.UI);

      setCarScale(30f);

      if (carName) {
        carName.text = carPrefab.title;
      }

      SpriteRenderer[] sprRenderers = car.gameObject.GetComponentsInChildren<SpriteRenderer>();

      if(sprRenderers.Any()){
        // The box starts at zero size on the car's pivot, so the pivot is always inside it.
        Bounds carBounds = new Bounds(car.transform.position, Vector3.zero);
        foreach (var spr in sprRenderers) {
          // Size in world units is pixels divided by pixels per unit, times scale; for example 200
          // px at 100 ppu with scale 30 gives 60.
          float w = spr.sprite.rect.width / spr.sprite.pixelsPerUnit * spr.transform.lossyScale.x;
          float h = spr.sprite.rect.height / spr.sprite.pixelsPerUnit * spr.transform.lossyScale.x;

          var rendererBounds = new Bounds(spr.transform.position, new Vector3(w, h));
          carBounds.Encapsulate(rendererBounds); 
        }

        // Only the centre of this box is used for the shift below.
        var iconPlace = new Bounds(thisParent.position, new Vector3(3.5f, 2.2f));

        car.transform.position += iconPlace.center - carBounds.center;
      }

      // Applied after centring, in local space, so each prefab can nudge its icon off the computed
      // centre.
      car.transform.localPosition += (Vector3)car.iconOffset;
    }

    protected void setCarScale(float scale) {
      // The prefab's iconScaleFactor scales the base; for example 30 × 0.5 gives 15.
      car.transform.localScale = Vector3.one * scale * car.iconScaleFactor;
    }
    
    /// <summary>
    /// Draws the four edges of a 2D bounds box as debug lines that last 10 seconds.
    /// </summary>
    void debugDrawBounds2D(Bounds bounds, Color color) {
      Vector3 center  = bounds.center;
      Vector3 extents = bounds.extents;
      Vector3 flippedExtents = new Vector3(extents.x, -extents.y, extents.z);

      Debug.DrawLine(center + extents, center + flippedExtents, color, 10);
      Debug.DrawLine(center - extents, center + flippedExtents, color, 10);
      Debug.DrawLine(center - extents, center - flippedExtents, color, 10);
      Debug.DrawLine(center + extents, center - flippedExtents, color, 10);
    }
  }
}
