/*
 * Collects channel cameras queued by TelevisionChannel.Render and renders them manually in its own
 * Update. Add is ignored while the renderer is off, and TurnOff drops anything already queued.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TelevisionRenderer : MonoBehaviour {

    static Queue<Camera> televisionCameraQueue = new Queue<Camera>();

    static bool isActive;

    void Start() {
        isActive = true;
    }

    public static void TurnOn() {
        isActive = true;
    }

    public static void TurnOff() {
        if (isActive) {
            televisionCameraQueue.Clear();
            isActive = false;
        }
    }

    void Update() {
        // isActive is checked on every pass, so turning off stops the drain straight away.
        while (televisionCameraQueue.Count > 0 && isActive) {
            televisionCameraQueue.Dequeue().Render();
        }
    }

    public static void Add(Camera c) {
        if (isActive) {
            televisionCameraQueue.Enqueue(c);
        }
    }
}
