/*
 * Declares a screen that adds no members of its own, so all of its fields, serialized references
 * and behaviour come from ItemUnlockScreen.
 */
using Assets.Code.Data;
using Assets.Code.Models.Settings;
using Assets.Code.Screens.Unlock;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using com.tinylabproductions.TLPLib.TLPCoroutine;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Assets.Code.Screens {
  public class NoAdsScreen : ItemUnlockScreen {

  }
}
