/*
 * Keeps a static table from event name to a list of handlers of three shapes: no argument, one
 * argument or two arguments. Dispatch walks the listeners in the order they were added and calls
 * those that are the dispatched delegate type. A listener added with other argument types is
 * skipped without any error.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Named events: listeners are called in the order they were added, those whose argument types
/// match the dispatch.
/// </summary>
public static class Messenger
{
    static readonly Dictionary<string, List<Delegate>> s_Listeners = new Dictionary<string, List<Delegate>>();

    static void Add(string eventType, Delegate handler)
    {
        if (!s_Listeners.TryGetValue(eventType, out List<Delegate> list))
        {
            // The list is created on first use and stays in the table even after it is emptied.
            s_Listeners[eventType] = list = new List<Delegate>();
        }
        // Duplicates are kept, so a handler added twice runs twice per dispatch.
        list.Add(handler);
    }

    static void Remove(string eventType, Delegate handler)
    {
        if (s_Listeners.TryGetValue(eventType, out List<Delegate> list))
        {
            // Delegate equality matches the same method on the same target, so passing the method
            // group again removes one entry.
            list.Remove(handler);
        }
    }

    static IEnumerable<T> Listeners<T>(string eventType) where T : class
    {
        if (!s_Listeners.TryGetValue(eventType, out List<Delegate> list))
        {
            yield break;
        }
        // The snapshot lets handlers add or remove listeners during a dispatch; those changes take
        // effect from the next dispatch.
        foreach (Delegate d in list.ToArray())
        {
            if (d is T t)
            {
                yield return t;
            }
        }
    }

    public static void AddListener(string eventType, Action handler) { Add(eventType, handler); }
    public static void AddListener<T>(string eventType, Action<T> handler) { Add(eventType, handler); }
    public static void AddListener<T, U>(string eventType, Action<T, U> handler) { Add(eventType, handler); }
    public static void RemoveListener(string eventType, Action handler) { Remove(eventType, handler); }
    public static void RemoveListener<T>(string eventType, Action<T> handler) { Remove(eventType, handler); }
    public static void RemoveListener<T, U>(string eventType, Action<T, U> handler) { Remove(eventType, handler); }

    public static void DispatchEvent(string eventType)
    {
        foreach (Action a in Listeners<Action>(eventType)) a();
    }

    public static void DispatchEvent<T>(string eventType, T arg1)
    {
        // For example, DispatchEvent<string, float> reaches only listeners added as Action<string,
        // float>.
        foreach (Action<T> a in Listeners<Action<T>>(eventType)) a(arg1);
    }

    public static void DispatchEvent<T, U>(string eventType, T arg1, U arg2)
    {
        foreach (Action<T, U> a in Listeners<Action<T, U>>(eventType)) a(arg1, arg2);
    }
}
