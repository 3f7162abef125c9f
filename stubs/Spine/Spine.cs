// Stand-in for the Spine runtime (Spine, Spine.Unity, Spine.Unity.MeshGeneration): skeletons hold colour and animation state;
// a track plays a named animation (1 s: there is no skeleton data here) over the frame loop and fires Complete; no mesh.
using System;
using System.Collections.Generic;
using Spine.Unity.MeshGeneration;
using UnityEngine;

namespace Spine {
  public class ExposedList<T> {
    readonly List<T> items = new List<T>();
    public void Clear(bool clearArray = true) => items.Clear();
    public void AddRange(ExposedList<T> list) => items.AddRange(list.items);
  }

  public class Attachment { }

  public class Skeleton {
    Color color = Color.white;
    public Color GetColor() => color;
    public void SetColor(Color c) => color = c;
  }

  public delegate void TrackEntryDelegate(TrackEntry trackEntry);

  public class TrackEntry {
    internal bool loop;
    internal float time;
    public event TrackEntryDelegate Complete;
    internal void complete() => Complete?.Invoke(this);
  }

  // One entry per track; Complete fires when the track's time passes the animation's end (every loop when looping).
  public class AnimationState {
    const float Duration = 1;
    readonly List<TrackEntry> tracks = new List<TrackEntry>();

    public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
      while (tracks.Count <= trackIndex) tracks.Add(null);
      return tracks[trackIndex] = new TrackEntry { loop = loop };
    }

    internal void update(float delta) {
      foreach (var e in tracks.ToArray()) {
        if (e == null) continue;
        float before = e.time, after = e.time += delta;
        if (e.loop ? (int) (after / Duration) > (int) (before / Duration) : before < Duration && after >= Duration) e.complete();
      }
    }
  }
}

namespace Spine.Unity {
  [AttributeUsage(AttributeTargets.Field)]
  public class SpineAnimation : Attribute { }

  public class SkeletonRenderer : MonoBehaviour {
    [NonSerialized] Skeleton sk;
    public Skeleton skeleton => sk ??= new Skeleton();
    public Skeleton Skeleton => skeleton;
    public delegate void InstructionDelegate(SmartMesh.Instruction instruction);
    // The skeleton's mesh instruction of each frame (nothing to draw here: an empty one) goes to this hook when set.
    public event InstructionDelegate GenerateMeshOverride;
    public void LateUpdate() => GenerateMeshOverride?.Invoke(new SmartMesh.Instruction());

    public class SmartMesh {
      public class Instruction {
        public int vertexCount;
        public readonly ExposedList<Attachment> attachments = new ExposedList<Attachment>();
        public readonly ExposedList<SubmeshInstruction> submeshInstructions = new ExposedList<SubmeshInstruction>();
      }
    }
  }

  public class SkeletonAnimation : SkeletonRenderer {
    [NonSerialized] AnimationState st;
    public AnimationState AnimationState => st ??= new AnimationState();
    public float timeScale = 1;

    public void Update() => AnimationState.update(Time.deltaTime * timeScale);
  }
}

namespace Spine.Unity.MeshGeneration {
  public class SubmeshInstruction { }

  public class SubmeshedMeshInstruction {
    public int vertexCount;
    public readonly ExposedList<Attachment> attachmentList = new ExposedList<Attachment>();
    public readonly ExposedList<SubmeshInstruction> submeshInstructions = new ExposedList<SubmeshInstruction>();
  }

  public class MeshAndMaterials {
    public readonly Mesh mesh;
    public readonly Material[] materials;
    public MeshAndMaterials(Mesh mesh, Material[] materials) { this.mesh = mesh; this.materials = materials; }
  }

  public class ArraysSubmeshedMeshGeneratorUV2 {
    public bool PremultiplyVertexColors = true;
    Mesh mesh;
    // No vertices are built (nothing is drawn); one empty mesh is handed out, as the generator reuses its buffers.
    public MeshAndMaterials GenerateMesh(SubmeshedMeshInstruction instruction) => new MeshAndMaterials(mesh ??= new Mesh(), new Material[0]);
  }
}
