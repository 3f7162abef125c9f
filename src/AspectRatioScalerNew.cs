/*
 * Scales the target uniformly so a design of originalWidth by originalHeight fits inside this
 * RectTransform whenever its size changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AspectRatioScalerNew : UIBehaviour {
    [SerializeField] private RectTransform target = null;

    [SerializeField] private float originalWidth = 0;
    [SerializeField] private float originalHeight = 0;

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        var scaleX = originalWidth / ((RectTransform) transform).rect.width;
        var scaleY = originalHeight / ((RectTransform) transform).rect.height;

        // The larger ratio picks the tighter axis: an 800x600 design in a 400x600 rect gives
        // ratios 2 and 1, so the scale is 0.5.
        var scale = 1 / Mathf.Max(scaleX, scaleY);

        target.localScale = Vector3.one * scale;
    }
}
