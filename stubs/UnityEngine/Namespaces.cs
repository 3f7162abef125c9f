// Stand-in for the engine's namespaces that the game imports and that hold nothing used here.
namespace UnityEngine.Scripting {}
namespace UnityEngine.Assertions {}
namespace UnityEngine.SocialPlatforms {}
