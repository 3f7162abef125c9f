// Stand-in for UnityEngine's attributes (serialization, inspector, components) and the Serialization and Networking namespaces.
using System;
using System.IO;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
  /// <summary>
  /// Header and tooltip text are dropped in this stub, unlike Unity, which keeps them in header and
  /// tooltip fields.
  /// </summary>
  public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
  public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute {
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
  }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public sealed class FormerlySerializedAsAttribute : Attribute {
    public FormerlySerializedAsAttribute(string oldName) { }
  }
}

namespace UnityEngine.Networking {
  public class NetworkWriter {
    readonly BinaryWriter w = new BinaryWriter(new MemoryStream());
    public void Write(uint value) => w.Write(value);
  }
  public class NetworkReader {
    readonly BinaryReader r;
    public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
    public uint ReadUInt32() => r.ReadUInt32();
  }
}

