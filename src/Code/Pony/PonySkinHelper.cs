/*
 * Renders a Spine skeleton through this object's own MeshFilter and MeshRenderer. setAnimation
 * hooks meshGenerate into a SkeletonAnimation's GenerateMeshOverride and moves the hook when a
 * different animation is passed. Each generation copies the instruction into a reusable buffer,
 * builds mesh and materials, and assigns them. Awake creates the buffer and generator, so it must
 * run before the first meshGenerate.
 */
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using Spine;
using Spine.Unity;
using Spine.Unity.MeshGeneration;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonySkinHelper : MonoBehaviour, IMB_Awake {
    readonly LazyVal<MeshFilter> mf;
    readonly LazyVal<MeshRenderer> mr;
    SubmeshedMeshInstruction submeshInstructions;
    SkeletonAnimation previousAnim;
    ArraysSubmeshedMeshGeneratorUV2 generator;

    /// <summary>
    /// The constructor only builds the lazy lookups, and GetComponent runs on the first .strict
    /// access.
    /// </summary>
    PonySkinHelper() {
      mf = F.lazy(GetComponent<MeshFilter>);
      mr = F.lazy(GetComponent<MeshRenderer>);
    }

    public void Awake() {
      submeshInstructions = new SubmeshedMeshInstruction();
      generator = new ArraysSubmeshedMeshGeneratorUV2 { PremultiplyVertexColors = false};
    }

    public void meshGenerate(SkeletonRenderer.SmartMesh.Instruction instruction) {
      submeshInstructions.vertexCount = instruction.vertexCount;
      // Both lists are emptied before refilling so entries from the previous generation do not
      // pile up.
      submeshInstructions.attachmentList.Clear(true);
      submeshInstructions.attachmentList.AddRange(instruction.attachments);
      submeshInstructions.submeshInstructions.Clear(true);
      submeshInstructions.submeshInstructions.AddRange(instruction.submeshInstructions);

      var meshAndMaterials = generator.GenerateMesh(submeshInstructions);
      mf.strict.mesh = meshAndMaterials.mesh;
      mr.strict.sharedMaterials = meshAndMaterials.materials;
    }

    public void setAnimation(SkeletonAnimation anim) {
      if(previousAnim != null) {
        // Passing the same animation again changes nothing, which avoids a second subscription
        // that would generate the mesh twice.
        if (previousAnim != anim) {
          previousAnim.GenerateMeshOverride -= meshGenerate;
          anim.GenerateMeshOverride += meshGenerate;
          // The renderer is enabled once a hook is attached.
          mr.strict.enabled = true;
        }
      }
      else {
        anim.GenerateMeshOverride += meshGenerate;
        mr.strict.enabled = true;
      }
      previousAnim = anim;
    }
  }
}
