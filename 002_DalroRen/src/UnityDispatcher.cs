/*
 * Runs actions posted from other threads (the Android SDK's callbacks) on Unity's main thread: the
 * queue is drained each frame by a component kept across scene loads.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Prometheus
{
    public class UnityDispatcher : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> _tasks = new ConcurrentQueue<Action>();
        private static UnityDispatcher _instance;

        public static void PostTask(Action task)
        {
            _tasks.Enqueue(task);
            if (_instance == null)
            {
                GameObject go = new GameObject("UnityDispatcher");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<UnityDispatcher>();
            }
        }

        private void Update()
        {
            Action task;
            while (_tasks.TryDequeue(out task))
            {
                task();
            }
        }
    }
}
