using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message sent through the MessageHub: its type and an optional payload.
/// </summary>
public class Message
{
    public MessageType type;
    public object data;

    public Message(MessageType type, object data = null)
    {
        this.type = type;
        this.data = data;
    }
}

/// <summary>
/// Thrown when a handler is removed that is not listening.
/// </summary>
public class MessagingException : System.Exception
{
    public MessagingException(string message) : base(message)
    {
    }
}

/// <summary>
/// The one hub every part of the game talks through. Listeners of a message run from the highest
/// priority number to the lowest; equal priorities run in the order they subscribed. Messages are
/// either broadcast at once or queued and handled in GameManager.LateUpdate.
/// </summary>
public class MessageHub
{
    class Listener
    {
        public System.Action<Message> handler;
        public int priority;
        public bool persistent;
        public bool removed;
    }

    static MessageHub hub;

    public Queue<Message> messageQueue = new Queue<Message>();
    /// <summary>
    /// Messages pushed while a queued message is handled; they run after the main queue.
    /// </summary>
    public Queue<Message> messageReturnQueue = new Queue<Message>();

    Dictionary<MessageType, List<Listener>> listeners = new Dictionary<MessageType, List<Listener>>();
    bool handlingQueue;

    public MessageHub()
    {
        hub = this;
    }

    public static void StartListening(MessageType type, System.Action<Message> handler)
    {
        StartListening(type, handler, MethodPriority.Default, false);
    }

    public static void StartListening(MessageType type, System.Action<Message> handler, MethodPriority priority)
    {
        StartListening(type, handler, priority, false);
    }

    public static void StartListening(MessageType type, System.Action<Message> handler, bool persistent)
    {
        StartListening(type, handler, MethodPriority.Default, persistent);
    }

    /// <summary>
    /// A persistent listener lives as long as the hub; any other is dropped once its object has
    /// been destroyed.
    /// </summary>
    public static void StartListening(MessageType type, System.Action<Message> handler, MethodPriority priority, bool persistent)
    {
        List<Listener> list;
        if (!hub.listeners.TryGetValue(type, out list))
        {
            list = new List<Listener>();
            hub.listeners.Add(type, list);
        }
        // Inserted after every listener of the same or a higher priority.
        int index = list.FindLastIndex(l => l.priority >= (int)priority) + 1;
        list.Insert(index, new Listener { handler = handler, priority = (int)priority, persistent = persistent });
    }

    public static void StopListening(MessageType type, System.Action<Message> handler)
    {
        List<Listener> list;
        Listener listener = null;
        if (hub.listeners.TryGetValue(type, out list))
        {
            listener = list.Find(l => l.handler == handler);
        }
        if (listener == null)
        {
            throw new MessagingException("No listener for " + type + " to stop.");
        }
        listener.removed = true;
        list.Remove(listener);
    }

    public static void PushQueue(Message message)
    {
        if (hub.handlingQueue)
        {
            hub.messageReturnQueue.Enqueue(message);
        }
        else
        {
            hub.messageQueue.Enqueue(message);
        }
    }

    public void BroadcastImmediate(Message message)
    {
        List<Listener> list;
        if (!listeners.TryGetValue(message.type, out list))
        {
            return;
        }
        // A copy, so listeners may start or stop listening while the message is handled.
        foreach (Listener listener in list.ToArray())
        {
            if (listener.removed)
            {
                continue;
            }
            Object owner = listener.handler.Target as Object;
            if (!listener.persistent && !ReferenceEquals(owner, null) && owner == null)
            {
                listener.removed = true;
                list.Remove(listener);
                continue;
            }
            listener.handler(message);
        }
    }

    public void _PopQueue()
    {
        HandleQueued(messageQueue.Dequeue());
    }

    public void _PopReturnQueue()
    {
        HandleQueued(messageReturnQueue.Dequeue());
    }

    /// <summary>
    /// Handles every queued message now, the main queue first.
    /// </summary>
    public void Flush()
    {
        while (messageQueue.Count > 0)
        {
            _PopQueue();
        }
        while (messageReturnQueue.Count > 0)
        {
            _PopReturnQueue();
        }
    }

    void HandleQueued(Message message)
    {
        bool wasHandling = handlingQueue;
        handlingQueue = true;
        try
        {
            BroadcastImmediate(message);
        }
        finally
        {
            handlingQueue = wasHandling;
        }
    }
}
