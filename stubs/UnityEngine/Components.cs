// Stand-in for UnityEngine's driven components and assets (renderers, camera, particles, animator, audio, sprites, materials, curves): plain state, no drawing, no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
  public class Texture : Object {
    public int width { get; set; } = 4;
    public int height { get; set; } = 4;
  }
  public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
  public sealed class Texture2D : Texture {
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    static Texture2D white;
    public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4) { name = "UnityWhite" };
  }
  public sealed class Sprite : Object {
    Sprite() { }
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
    public float pixelsPerUnit { get; private set; } = 100f;
    public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
      new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
  }
  public sealed class Shader : Object {
    Shader() { }
    /// <summary>
    /// This stub returns a new shader for any name, so it never returns null; Unity returns null
    /// when no shader has that name.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };
  }
  public class Material : Object {
    [NonSerialized] Dictionary<string, object> props = new Dictionary<string, object>();
    public Shader shader { get; set; }
    Material() { }
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
    public Vector2 mainTextureOffset { get => props.TryGetValue("_MainTex_ST_o", out var v) ? (Vector2) v : Vector2.zero; set => props["_MainTex_ST_o"] = value; }
    public Vector2 mainTextureScale { get => props.TryGetValue("_MainTex_ST_s", out var v) ? (Vector2) v : Vector2.one; set => props["_MainTex_ST_s"] = value; }
    public void SetInt(string name, int value) => props[name] = value;
  }
  // property blocks are drawing only
  public sealed class MaterialPropertyBlock {
    public void SetTexture(string name, Texture value) { }
    public void Clear() { }
  }
  public sealed class Mesh : Object {
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public Color32[] colors32 { get; set; } = new Color32[0];
    public int[] triangles { get; set; } = new int[0];
    public void RecalculateBounds() { }
  }

  public class Renderer : Component {
    bool m_rendererEnabled = true;
    public bool enabled { get => m_rendererEnabled; set => m_rendererEnabled = value; }
    public Material[] sharedMaterials { get; set; } = new Material[1];
    public Material sharedMaterial { get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null; set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; } }
    public string sortingLayerName { get; set; } = "Default";
    public int sortingOrder { get; set; }
    public void SetPropertyBlock(MaterialPropertyBlock properties) { }
  }
  public sealed class SpriteRenderer : Renderer {
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
  }
  public sealed class MeshRenderer : Renderer { }
  public sealed class MeshFilter : Component {
    public Mesh sharedMesh { get; set; }
    /// <summary>
    /// The getter hands back the shared mesh itself. Unity's mesh getter instead makes the
    /// renderer's own copy on first access, so edits there don't reach other users of the shared
    /// mesh.
    /// </summary>
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
  }
  public sealed class TrailRenderer : Renderer {
    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
  }
  public sealed class TextMesh : Component {
    public Color color { get; set; } = Color.white;
  }

  public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
  public sealed class Camera : Behaviour {
    public int cullingMask { get; set; } = -1;
    public float orthographicSize { get; set; } = 5f;
    public float farClipPlane { get; set; } = 1000f;
    public TransparencySortMode transparencySortMode { get; set; }
    /// <summary>
    /// This always projects as an orthographic camera of orthographicSize and the screen's aspect,
    /// with z left as local depth. Unity uses the camera's actual projection, perspective included.
    /// </summary>
    public Vector3 WorldToViewportPoint(Vector3 p) {
      var d = transform.InverseTransformPoint(p); var aspect = (float) Screen.width / Screen.height;
      return new Vector3(d.x / (2f * orthographicSize * aspect) + 0.5f, d.y / (2f * orthographicSize) + 0.5f, d.z);
    }
  }

  public sealed class ParticleSystem : Component {
    bool m_emitting = true;
    float m_rate = 10f;
    // particles are drawing only
    public void Play() { }
    public void Clear() { }
    public EmissionModule emission => new EmissionModule(this);
    public struct EmissionModule {
      readonly ParticleSystem ps;
      internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
      public bool enabled { get => ps.m_emitting; set => ps.m_emitting = value; }
      public MinMaxCurve rate { get => new MinMaxCurve(ps.m_rate); set => ps.m_rate = value.constantMax; }
    }
    public struct MinMaxCurve {
      public float constantMax { get; set; }
      public MinMaxCurve(float constant) { constantMax = constant; }
    }
  }

  public sealed class Animator : Behaviour {
    // animation is drawing only
    public void SetFloat(string name, float value) { }
  }

  public sealed class AudioClip : Object {
    public float length { get; set; }
  }
  public sealed class AudioSource : Behaviour {
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;
    public bool loop { get; set; }
    public AudioMixerGroup outputAudioMixerGroup { get; set; }
    public bool isPlaying { get; private set; }
    /// <summary>
    /// isPlaying stays true until Stop is called, since nothing here tracks clip length; Unity
    /// clears it when a non-looping clip ends.
    /// </summary>
    public void Play() => isPlaying = clip;
    /// <summary>
    /// The time argument is ignored and playback starts at once; Unity waits until dspTime reaches
    /// it.
    /// </summary>
    public void PlayScheduled(double time) => Play();
    public void Stop() => isPlaying = false;
  }
  public sealed class AudioListener : Behaviour { }
  public static class AudioSettings {
    public static double dspTime => Time.m_unscaled;
  }

  [Serializable]
  public struct Keyframe {
    public float time, value;
    public Keyframe(float time, float value) { this.time = time; this.value = value; }
  }
  [Serializable]
  public class AnimationCurve {
    public Keyframe[] keys = new Keyframe[0];
    public AnimationCurve() { }
    public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[]) keys.Clone(); Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
    // Hermite between the keys around time, with flat tangents (as Keyframe(time, value) has); clamped outside them
    public float Evaluate(float time) {
      if (keys.Length == 0) return 0f;
      if (time <= keys[0].time) return keys[0].value;
      var last = keys[keys.Length - 1];
      if (time >= last.time) return last.value;
      var i = 1; while (keys[i].time < time) i++;
      Keyframe k0 = keys[i - 1], k1 = keys[i];
      var dt = k1.time - k0.time;
      if (dt <= 0f) return k1.value;
      float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
      return (2 * s3 - 3 * s2 + 1) * k0.value + (-2 * s3 + 3 * s2) * k1.value;
    }
  }

  [Serializable]
  public struct LayerMask {
    int m_Mask;
    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
  }

  public sealed class GUIStyleState { public Texture2D background { get; set; } }
  public sealed class GUIStyle { public GUIStyleState normal { get; } = new GUIStyleState(); }
  public sealed class GUIContent { public static GUIContent none => new GUIContent(); }
  public static class GUI {
    public static Color color { get; set; } = Color.white;
    public static void Box(Rect position, GUIContent content, GUIStyle style) { }
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object { }
}
