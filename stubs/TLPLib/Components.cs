// Stand-in for the maker's general components: IMB_* message interfaces, event forwarders, pool, carousel, simple animations, scene refs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

// Interfaces declaring the engine messages; the engine calls the messages by name.
public interface IMB_Awake { void Awake(); }
public interface IMB_Start { void Start(); }
public interface IMB_Update { void Update(); }
public interface IMB_FixedUpdate { void FixedUpdate(); }
public interface IMB_LateUpdate { void LateUpdate(); }
public interface IMB_OnEnable { void OnEnable(); }
public interface IMB_OnDisable { void OnDisable(); }
public interface IMB_OnValidate { void OnValidate(); }
public interface IMB_OnTriggerEnter2D { void OnTriggerEnter2D(Collider2D other); }
public interface IMB_OnTriggerExit2D { void OnTriggerExit2D(Collider2D other); }
public interface IMB_OnTriggerStay2D { void OnTriggerStay2D(Collider2D other); }

namespace com.tinylabproductions.TLPLib.Components {
  // Pushes on every pointer click on its object.
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> _onClick = new Subject<Unit>();
    public IObservable<Unit> onClick => _onClick;
    public void OnPointerClick(PointerEventData eventData) => _onClick.push(F.unit);
  }
}
public class UIClickForwarder : com.tinylabproductions.TLPLib.Components.UIClickForwarder {}

public class UpdateForwarder : MonoBehaviour, IMB_Update {
  readonly Subject<Unit> _onEvent = new Subject<Unit>();
  public IObservable<Unit> onEvent => _onEvent;
  public void Update() => _onEvent.push(F.unit);
}

public class Collision2DObs : MonoBehaviour {
  readonly Subject<Collision2D> _collisionEnter = new Subject<Collision2D>();
  readonly Subject<Collision2D> _collisionEnterStay = new Subject<Collision2D>();
  public IObservable<Collision2D> collisionEnter => _collisionEnter;
  // Both the first touch and every physics step of touching.
  public IObservable<Collision2D> collisionEnterStay => _collisionEnterStay;
  public void OnCollisionEnter2D(Collision2D c) { _collisionEnter.push(c); _collisionEnterStay.push(c); }
  public void OnCollisionStay2D(Collision2D c) => _collisionEnterStay.push(c);
}

public class TriggerEnter2D : MonoBehaviour, IMB_OnTriggerEnter2D {
  readonly Subject<Collider2D> _triggerEnter = new Subject<Collider2D>();
  public IObservable<Collider2D> triggerEnter => _triggerEnter;
  public void OnTriggerEnter2D(Collider2D other) => _triggerEnter.push(other);
}

public class TriggerExit2D : MonoBehaviour, IMB_OnTriggerExit2D {
  readonly Subject<Collider2D> _triggerExit = new Subject<Collider2D>();
  public IObservable<Collider2D> triggerExit => _triggerExit;
  public void OnTriggerExit2D(Collider2D other) => _triggerExit.push(other);
}

// Knows whether some collider is inside its trigger.
public class Trigger2DStay : MonoBehaviour, IMB_OnTriggerEnter2D, IMB_OnTriggerExit2D {
  readonly HashSet<Collider2D> inside = new HashSet<Collider2D>();
  public bool triggerActive { get { inside.RemoveWhere(c => !c); return inside.Count != 0; } }
  public void OnTriggerEnter2D(Collider2D other) => inside.Add(other);
  public void OnTriggerExit2D(Collider2D other) => inside.Remove(other);
}

// Lends out copies of a prefab: borrow activates a released copy or makes a new one, release deactivates it.
public class GameObjectPool<A> where A : Object {
  readonly A prefab;
  readonly Transform parent;
  readonly Stack<A> released = new Stack<A>();

  // `name` names the pool in the maker's editor tools; unused here.
  public GameObjectPool(string name, A prefab, Transform parent = null) {
    this.prefab = prefab;
    this.parent = parent;
  }

  static GameObject go(A a) => a as GameObject ?? ((Component)(object)a).gameObject;

  public A borrow() {
    while (released.Count > 0) {
      var a = released.Pop();
      if (!a) continue;
      go(a).SetActive(true);
      return a;
    }
    var n = parent ? Object.Instantiate(prefab, parent, false) : Object.Instantiate(prefab);
    go(n).SetActive(true);
    return n;
  }

  public void release(A a) {
    if (!a) return;
    go(a).SetActive(false);
    released.Push(a);
  }
}

public class CarouselGameObject {
  public readonly GameObject gameObject;
  public CarouselGameObject(GameObject gameObject) { this.gameObject = gameObject; }
  public static explicit operator CarouselGameObject(GameObject go) => new CarouselGameObject(go);
}

namespace com.tinylabproductions.TLPLib.Components.ui {
  // Pages laid out in a row; the selected page sits at the centre. Moves are instant.
  public class Carousel : MonoBehaviour {
    public float SpaceBetweenSelectedAndAdjacentPages = 100, SpaceBetweenOtherPages = 100;
    readonly List<CarouselGameObject> elements = new List<CarouselGameObject>();
    readonly RxRef<int> _page = new RxRef<int>(0);
    readonly Subject<Unit> _movementComplete = new Subject<Unit>();

    public IRxVal<int> page => _page;
    public IObservable<Unit> movementComplete => _movementComplete;
    public int elementsCount => elements.Count;

    // The pages are the carousel's children.
    public void editElements(Act<List<CarouselGameObject>> edit, bool animate = true) {
      edit(elements);
      foreach (var e in elements) e.gameObject.transform.SetParent(transform, false);
      setPageInstantly(_page.value);
    }

    public void setPageInstantly(int index) {
      _page.value = elements.Count == 0 ? 0 : Mathf.Clamp(index, 0, elements.Count - 1);
      for (var i = 0; i < elements.Count; i++) {
        var d = i - _page.value;
        var x = d == 0 ? 0 : Math.Sign(d) * (SpaceBetweenSelectedAndAdjacentPages + (Math.Abs(d) - 1) * SpaceBetweenOtherPages);
        var t = elements[i].gameObject.transform;
        t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z);
      }
    }

    public void setPageAnimated(int index) {
      setPageInstantly(index);
      _movementComplete.push(F.unit);
    }

    public void nextPage() => setPageAnimated(_page.value + 1);
    public void prevPage() => setPageAnimated(_page.value - 1);
  }
}
public class Carousel : com.tinylabproductions.TLPLib.Components.ui.Carousel {}

// Pulses the object's scale around its starting scale.
public class SinusoidScale : MonoBehaviour, IMB_Awake, IMB_Update {
  public float amplitude = 0.1f, speed = 2;
  Vector3 start;
  public void Awake() => start = transform.localScale;
  public void Update() => transform.localScale = start * (1 + amplitude * Mathf.Sin(Time.time * speed));
}

// Moves the object back and forth around its position (or customPos, if set).
public class SinusoidMove : MonoBehaviour, IMB_Update {
  public Vector3 amplitude = new Vector3(0, 10, 0);
  public float speed = 2;
  public Option<Vector3> customPos;
  Option<Vector3> start;
  public void Update() {
    if (start.isNone) start = transform.localPosition.some();
    transform.localPosition = customPos.getOrElse(start.get) + amplitude * Mathf.Sin(Time.time * speed);
  }
}

// Spins the object while `rotate` is set.
public class UIRotation : MonoBehaviour, IMB_Update {
  public float degreesPerSecond = 180;
  public bool rotate;
  public void Update() { if (rotate) transform.Rotate(0, 0, -degreesPerSecond * Time.deltaTime); }
}

public class GradientSimple : MonoBehaviour { }

public readonly struct ScreenPosition {
  public ScreenPosition(Vector2 value) {}
}

public readonly struct SceneName {
  public readonly string name;
  public SceneName(string name) { this.name = name; }
  public static implicit operator string(SceneName s) => s.name;
}

// A scene chosen in the editor, by name.
[Serializable]
public class RuntimeSceneRef {
  public string name = "";
  public SceneName sceneName => new SceneName(name);
}

public enum AppTargetPlatform { Android, Other }

public static class AppUtils {
  public static AppTargetPlatform targetPlatform =>
    Application.platform == RuntimePlatform.Android ? AppTargetPlatform.Android : AppTargetPlatform.Other;
}

// Texture format the sprite packer was told to use in this build; none here.
public static class SpritePackerBuildSettings {
  public static Option<TextureFormat> textureOverride => Option<TextureFormat>.None;
  // Every format is supported by the stand-in engine.
  public static bool isSupported(this TextureFormat format) => true;
}
