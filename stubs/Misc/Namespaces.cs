// Stand-in for small third-party libraries whose namespaces src imports but whose types it does not use: they need only exist.
namespace TypeSafe.Checked {}
namespace TypeSafe.EasyIAB {}
namespace TouchScript.Gestures {}
namespace Com.LuisPedroFonseca.ProCamera2D {}
namespace cakeslice {}
namespace Facebook.MiniJSON {}
namespace BFSWP8Goodies {}
namespace com.tinylabproductions.TLPLib.BFSWP8Goodies {}
namespace genrand {}
namespace tuple {}
namespace Rackspace.Collections.Immutable {}
