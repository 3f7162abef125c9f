/*
 * Declares a subclass of UIDownScale that adds no members, inheriting all behavior unchanged.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
    public class UIDownScaleWithSound : UIDownScale
    {
    }
}
