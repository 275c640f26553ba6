// Stands in for Loom: actions that the network threads queue run on the main thread, in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
    private static readonly List<Action> Actions = new List<Action>();
    private static Loom _current;

    public static Loom Current
    {
        get
        {
            if (_current == null)
            {
                _current = new GameObject("Loom").AddComponent<Loom>();
            }
            return _current;
        }
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (Actions)
        {
            Actions.Add(action);
        }
    }

    private void Update()
    {
        List<Action> actions;
        lock (Actions)
        {
            actions = new List<Action>(Actions);
            Actions.Clear();
        }
        foreach (var action in actions)
        {
            action();
        }
    }
}
