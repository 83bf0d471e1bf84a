// Stand-in for Prism's event aggregation (Microsoft.Practices.Prism.Events), which is not served:
// only the event base class the business events derive from, delivering published payloads to subscribers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public Action<TPayload> Subscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Add(action);
            return action;
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Remove(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers) current = subscribers.ToArray();
            foreach (var action in current) action(payload);
        }
    }
}
