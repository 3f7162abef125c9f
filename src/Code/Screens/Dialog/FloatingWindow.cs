/*
 * Borrows a dialog binding from a pool, sizes its RectTransform and recenters it, and hands the
 * binding back to the pool on Dispose; create also sets the binding up to show plain text.
 */
using System;
using com.tinylabproductions.TLPLib.Utilities;
using System.Security.Policy;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Screens.Dialog {
  public class FloatingWindow : IDisposable {
    public static readonly Vector2 DEFAULT_SIZE = new Vector2(600, 350);

    readonly GameObjectPool<DialogBinding> pool;
    protected readonly DialogBinding binding;

    public GameObject gameObject => binding.gameObject;

    protected FloatingWindow(GameObjectPool<DialogBinding> pool, Vector2 size) {
      // A zero vector, which is also the default size in create and in the subclass factories,
      // falls back to DEFAULT_SIZE, 600 by 350.
      if (size == default(Vector2)) size = DEFAULT_SIZE;
      this.pool = pool;
      // The binding must be borrowed before setSize, because setSize reaches the RectTransform
      // through it.
      binding = pool.borrow();
      setSize(size);
    }

    public void setSize(Vector2 size) {
      var rect = gameObject.GetComponent<RectTransform>();
      rect.sizeDelta = size;
      rect.anchoredPosition = Vector3.zero;
    }

    public static FloatingWindow create(
      string text, GameObjectPool<DialogBinding> pool, Vector2 size = default(Vector2)
    ) {
      var fw = new FloatingWindow(pool, size);
      fw.binding.setupForFloatingWindow(text);
      return fw;
    }

    public void Dispose() => pool.release(binding);
  }
}
