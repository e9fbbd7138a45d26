/*
 * Keeps one multicast delegate per event type, keyed by the hash of that type, and invokes it when
 * the type is dispatched. Listeners are added and removed by generic type parameter. Dispatching
 * by type alone passes null event data to handlers, while dispatching an event instance uses its
 * Id to pick the handlers and passes the instance along.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
public class EventDispatcher
{
    private readonly Dictionary<int, Action<object, IEvent>> _allActions =
        new Dictionary<int, Action<object, IEvent>>();

    public void AddListener<T>(Action<object, IEvent> handler) where T : IEvent
    {
        var id = typeof(T).GetHashCode();
        // The first handler for a type becomes the stored delegate; later handlers are combined
        // into it, so adding the same handler twice makes it run twice.
        if (!_allActions.TryGetValue(id, out var actions))
            _allActions[id] = handler;
        else
        {
            actions += handler;
            _allActions[id] = actions;
        }
    }

    public void RemoveListener<T>(Action<object, IEvent> handler) where T : IEvent
    {
        var id = typeof(T).GetHashCode();
        if (!_allActions.TryGetValue(id, out var actions)) return;
        if (actions != null)
        {
            actions -= handler;
            // Removing the last handler leaves a null delegate, so the key is dropped rather than
            // kept with a null value.
            if (actions == null) _allActions.Remove(id);
            else _allActions[id] = actions;
        }
    }

    public void Dispatch<T>(object sender) where T : IEvent
    {
        var id = typeof(T).GetHashCode();
        HandleEvent(sender, id);
    }

    public void Dispatch(object sender, IEvent eventArgs)
    {
        HandleEvent(sender, eventArgs);
    }

    private void HandleEvent(object sender, IEvent eventArgs)
    {
        // A null event carries no Id to look up, so nothing is invoked.
        if (eventArgs == null) return;
        if (_allActions.TryGetValue(eventArgs.Id, out var actions))
        {
            actions?.Invoke(sender, eventArgs);
        }
    }

    private void HandleEvent(object sender, int eventId)
    {
        if (_allActions.TryGetValue(eventId, out var actions))
        {
            actions?.Invoke(sender, null);
        }
    }
}
