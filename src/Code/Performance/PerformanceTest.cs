/*
 * Measures the real time each physics step takes and draws the worst recent duration as a coloured
 * bar. FixedUpdate marks the start. The coroutine resumes after WaitForFixedUpdate, which is after
 * the physics step, and marks the end. lastDiff keeps the maximum since the last OnGUI, and each
 * OnGUI call restarts recording. The object survives scene loads.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Code.Performance {
  class PerformanceTest : MonoBehaviour {
    void Start() {
      DontDestroyOnLoad(gameObject);
      StartCoroutine(test());
    }

    IEnumerator test() {
      while (true) {
        yield return new WaitForFixedUpdate();
        endPhysics();
      }
    }

    bool physicsStarted;

    void FixedUpdate() { beginPhysics(); }

    int physicsStep;
    float physicsStart;
    float lastDiff;

    void log(string text) { Debug.Log(physicsStep + " " + text); }

    void beginPhysics() {
      physicsStep++;
      // If a second FixedUpdate arrives before the end was marked, the previous step is closed
      // first so its sample is not lost.
      if (physicsStarted) { endPhysics(); }
      physicsStarted = true;
      physicsStart = Time.realtimeSinceStartup;
    }

    void endPhysics() {
      if (physicsStarted) {
        var diff = Time.realtimeSinceStartup - physicsStart;
        // The first sample after a reset replaces the old value, and later ones keep the maximum.
        if(!startedRecording) { startedRecording = true; lastDiff = diff; }
        else lastDiff = Mathf.Max(lastDiff, diff);
        physicsStarted = false;
      }
    }

    bool startedRecording = false;

    #region UI
    public void OnGUI() {
      startedRecording = false;
      physicsStarted = false;
      // Seconds ×1000 gives milliseconds, and ×100 makes 100 px per ms. The bar is green at 1 ms
      // and red at 2 ms or more. It is invisible at 0.5 ms or less and opaque from 1.5 ms.
      float value = lastDiff * 1000 * 100;
      var color = Color.Lerp(Color.green, Color.red, Mathf.InverseLerp(100, 200, value));
      color.a = Mathf.InverseLerp(50, 150, value);
      GUIDrawRect(new Rect(10, 10, 10, value), color);
    }

    static GUIStyle _staticRectStyle;

    public static void GUIDrawRect( Rect position, Color color ) {
      if( _staticRectStyle == null ) {
        _staticRectStyle = new GUIStyle();
        // A white texture lets GUI.color tint the box to a solid colour.
        _staticRectStyle.normal.background = Texture2D.whiteTexture;
      }
      GUI.color = color;
      GUI.Box( position, GUIContent.none, _staticRectStyle );
      // The colour is reset so later GUI drawing is not tinted.
      GUI.color = Color.white;
    }
    #endregion
  }
}
