/*
 * Draws the sprite with a mesh built by a helper and a shared default material, adding MeshFilter
 * and MeshRenderer when absent. Each renderer gets the sprite texture through one static property
 * block, so the material itself stays shared. Enabling rebuilds with a fresh random shift;
 * disabling clears the mesh.
 */
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

// NOTE: This components tries to hide it's generated data from Hierarchy.
[ExecuteInEditMode, DisallowMultipleComponent]
public class WindySprite : MonoBehaviour {
    public enum Type {
        NONE = 0,
        LINEAR = 1,
        CIRCULAR = 2,
    }

    public Type type = Type.LINEAR;
    public Sprite sprite;
    private MeshRenderer mr;
    private MeshFilter mf;
    private byte shift;

    private static MaterialPropertyBlock block;

    const HideFlags FLAGS = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
    void OnEnable() {
        // Random.Range excludes its top value, so shift is 0, 63, 126 or 189.
        shift = (byte) (Random.Range(0, 4) * 63);
        regenerate();
    }

    public void regenerate(bool force = false) {
        if (block == null) block = new MaterialPropertyBlock();
        clean();
        // Without a sprite it stops after clean, leaving no mesh.
        if (sprite == null) return;

        var material = Assets.WindySpriteHelper.getDefaultMaterial();

        var go = gameObject;
        if (mf == null || mr == null) {
            mf = go.GetComponent<MeshFilter>();
            if (mf == null) mf = go.AddComponent<MeshFilter>();

            mr = go.GetComponent<MeshRenderer>();
            if (mr == null) mr = go.AddComponent<MeshRenderer>();
        }

        mf.sharedMesh = Assets.WindySpriteHelper.getModifiedMesh(new Assets.WindySpriteHelper.WindySpriteData(sprite, type, shift), force);
        mr.sharedMaterial = material;

        // The block is static and shared, so it is cleared to keep values from earlier renderers
        // out.
        block.Clear();
        block.SetTexture("_MainTex", sprite.texture);
        mr.SetPropertyBlock(block);

        // Clears HideInHierarchy on the renderer while keeping its other flags.
        mr.hideFlags &= ~HideFlags.HideInHierarchy;
    }

    void OnDisable() {
        clean();
    }

    void clean() {
        if (mf != null) mf.sharedMesh = null;
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void setFlags(Object obj) {
        obj.hideFlags = FLAGS;
    }

}
