// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events), which no package
// registry here serves: only the members this program calls. Handlers run on the publisher's
// thread and are held by strong references.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>
    /// Keeps one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (events)
            {
                object existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Remove(action);
            }
        }

        /// <summary>
        /// Runs the handlers subscribed when publishing starts, so a handler may unsubscribe
        /// itself while its event is being published.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] handlers;
            lock (subscribers)
            {
                handlers = subscribers.ToArray();
            }
            foreach (Action<TPayload> handler in handlers)
            {
                handler(payload);
            }
        }
    }
}
