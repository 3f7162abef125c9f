// Stand-in for Advanced Inspector (namespace AdvancedInspector): its editor attributes, which do nothing at run time, and RangeFloat.
using System;

namespace AdvancedInspector {
  /// <summary>
  /// The constructors here store none of their arguments, unlike Advanced Inspector's attributes,
  /// which keep them for its inspector.
  /// </summary>
  public class AdvancedInspectorAttribute : Attribute {
    public bool verbose;
    public AdvancedInspectorAttribute() { }
    public AdvancedInspectorAttribute(bool inspectDefaultItems) { }
  }
  public class GroupAttribute : Attribute { public GroupAttribute(string name) { } }
  public class InspectAttribute : Attribute {
    public InspectAttribute() { }
    public InspectAttribute(string methodName) { }
  }
  public class CreateDerivedAttribute : Attribute { }
  public class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) { } }
  public enum HelpType { Info }
  public enum HelpPosition { Before }
  public class HelpAttribute : Attribute { public HelpAttribute(HelpType type, HelpPosition position, string message) { } }
  public enum TextFieldType { Tag }
  public class TextFieldAttribute : Attribute { public TextFieldAttribute(TextFieldType type) { } }

  [Serializable]
  public struct RangeFloat {
    public float min, max;
  }
}
