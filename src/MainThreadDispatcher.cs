using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued actions on Unity's main thread in Update; one instance persists across scene loads.
/// </summary>
public class MainThreadDispatcher : MonoBehaviour {
    private static readonly Queue<Action> actionQueue = new Queue<Action>();
    private static MainThreadDispatcher instance;
    
    private void Awake() {
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    private void Update() {
        // The whole queue is drained under the lock, so an action that calls Enqueue itself is
        // safe (the lock is re-entrant) and runs in the same frame.
        lock (actionQueue) {
            while (actionQueue.Count > 0) {
                var action = actionQueue.Dequeue();

                action?.Invoke();
            }
        }
    }
    
    public static void Enqueue(Action action) {

        // Creating the instance lazily is only valid from the main thread, because GameObject
        // creation is a Unity API call.
        if (instance == null) {
            instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        }
        
        lock (actionQueue) {
            actionQueue.Enqueue(action);
        }
    }
    
    public void OnApplicationQuit() {
        if (instance != null) {
            Destroy(gameObject);
        }
    }
}
