using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and survives an instance being replaced.
    /// </summary>
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();
    private static UnityMainThreadDispatcher _Instance = null;

    private void Awake()
    {
        _Instance = this;
    }

    public static UnityMainThreadDispatcher Instance()
    {
        // Returns null when no dispatcher exists in the scene.
        if (_Instance != null)
        {
            return _Instance;
        }

        _Instance = FindObjectOfType<UnityMainThreadDispatcher>();
        return _Instance;
    }

    /// <summary>
    /// Locks the queue and runs every queued Action on the main thread
    /// </summary>
    public void Update()
    {
        // Actions run while the lock is held, so other threads block in Enqueue until the queue is
        // drained.
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                _executionQueue.Dequeue().Invoke();
            }
        }
    }

    /// <summary>
    /// Locks the queue and adds the IEnumerator to the queue
    /// </summary>
    /// <param name="action">IEnumerator function that will be executed from the main thread.</param>
    public void Enqueue(IEnumerator action)
    {
        lock (_executionQueue)
        {
            // Wrapped so that StartCoroutine itself runs on the main thread.
            _executionQueue.Enqueue(() => {
                StartCoroutine(action);
            });
        }
    }
}
