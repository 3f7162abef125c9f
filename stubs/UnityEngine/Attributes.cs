// Stand-in for UnityEngine's attributes (serialization, inspector, components) and small namespaces: Serialization, Scripting, Assertions, Networking, SocialPlatforms.
using System;
using System.IO;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
  public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
  public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute {
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
  }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public sealed class FormerlySerializedAsAttribute : Attribute {
    public string oldName { get; }
    public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
  }
}

namespace UnityEngine.Networking {
  public class NetworkWriter {
    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;
    public NetworkWriter() { w = new BinaryWriter(ms); }
    public void Write(uint value) => w.Write(value);
    public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
  }
  public class NetworkReader {
    readonly BinaryReader r;
    public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
    public uint ReadUInt32() => r.ReadUInt32();
  }
}

