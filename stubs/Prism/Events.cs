// Stand-in for the Prism library's Prism.Events: only the members mset calls.
// Delivery is synchronous on the publishing thread; subscribers are held weakly.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase found))
                {
                    found = new TEventType();
                    events.Add(typeof(TEventType), found);
                }
                return (TEventType)found;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public WeakReference Target;
            public MethodInfo Method;
            public Action<TPayload> StaticAction;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var subscription = new Subscription { Token = new SubscriptionToken() };
            if (action.Target == null)
                subscription.StaticAction = action;
            else
            {
                subscription.Target = new WeakReference(action.Target);
                subscription.Method = action.Method;
            }
            lock (subscriptions)
                subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>
        /// Removes every subscription that matches the delegate, where Prism removes only the first
        /// match.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.StaticAction == subscriber
                    || (s.Target != null && s.Target.Target == subscriber.Target && s.Method == subscriber.Method));
        }

        public void Publish(TPayload payload)
        {
            var receivers = new List<Action<TPayload>>();
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Target != null && !s.Target.IsAlive);
                foreach (var s in subscriptions)
                {
                    if (s.StaticAction != null)
                        receivers.Add(s.StaticAction);
                    else if (s.Target.Target is object target)
                        receivers.Add((Action<TPayload>)s.Method.CreateDelegate(typeof(Action<TPayload>), target));
                }
            }
            foreach (var receiver in receivers)
                receiver(payload);
        }
    }
}
