using System;
using System.Collections.Generic;
using System.Threading;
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
        // Only the actions queued before the drain run under the lock; an action that calls Enqueue
        // itself is safe (the lock is re-entrant) and runs in the next frame.
        lock (actionQueue) {
            int count = actionQueue.Count;
            while (count-- > 0) {
                var action = actionQueue.Dequeue();

                action?.Invoke();
            }
        }
    }
    
    public static void Enqueue(Action action) {
        lock (actionQueue) {
            actionQueue.Enqueue(action);
        }

        // Creating the instance lazily is only valid from the main thread (the one with Unity's
        // synchronization context), because GameObject creation is a Unity API call; an action
        // queued from a worker waits for the next main-thread Enqueue or the scene's dispatcher.
        if (instance == null && SynchronizationContext.Current != null) {
            instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        }
    }
    
    public void OnApplicationQuit() {
        if (instance != null) {
            Destroy(gameObject);
        }
    }
}
