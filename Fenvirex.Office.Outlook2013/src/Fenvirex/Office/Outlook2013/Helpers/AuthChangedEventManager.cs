/*
 * Keeps a weak list of AuthChanged subscribers for each FenvirexApi and forwards the event to
 * them. The first AddHandler for an api subscribes DeliverEvent to it once, and later calls only
 * add to that api's list. DeliverEvent prunes collected subscribers, then calls each live one by
 * reflection on its stored target.
 */
namespace Fenvirex.Office.Outlook2013.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using Common.Api;

    /// <summary>
    /// Weak subscription to FenvirexApi.AuthChanged, as WPF's WeakEventManager gives it: the
    /// long-lived api holds only this manager's handler and each subscriber is held weakly, so a
    /// panel's view model that is not cleaned up can still be collected.
    /// </summary>
    public static class AuthChangedEventManager
    {
        /// <summary>
        /// The table keys each api weakly, so an unused api can be collected together with its
        /// list; each entry holds the handler's target weakly and its method strongly.
        /// </summary>
        private static readonly ConditionalWeakTable<FenvirexApi, List<KeyValuePair<WeakReference, MethodInfo>>> Sources =
            new ConditionalWeakTable<FenvirexApi, List<KeyValuePair<WeakReference, MethodInfo>>>();

        public static void AddHandler(FenvirexApi source, EventHandler<EventArgs> handler)
        {
            lock (Sources)
            {
                List<KeyValuePair<WeakReference, MethodInfo>> listeners;
                if (!Sources.TryGetValue(source, out listeners))
                {
                    listeners = new List<KeyValuePair<WeakReference, MethodInfo>>();
                    Sources.Add(source, listeners);
                    source.AuthChanged += DeliverEvent;
                }
                // Adding the same handler twice adds two entries, and it is then called twice per
                // event.
                listeners.Add(new KeyValuePair<WeakReference, MethodInfo>(new WeakReference(handler.Target), handler.Method));
            }
        }

        public static void RemoveHandler(FenvirexApi source, EventHandler<EventArgs> handler)
        {
            lock (Sources)
            {
                List<KeyValuePair<WeakReference, MethodInfo>> listeners;
                if (Sources.TryGetValue(source, out listeners))
                {
                    // Removes every entry with the same method and target, so one call undoes all
                    // duplicate adds.
                    listeners.RemoveAll(l => l.Value == handler.Method && l.Key.Target == handler.Target);
                }
            }
        }

        private static void DeliverEvent(object sender, EventArgs e)
        {
            KeyValuePair<WeakReference, MethodInfo>[] live;
            lock (Sources)
            {
                List<KeyValuePair<WeakReference, MethodInfo>> listeners;
                if (!Sources.TryGetValue((FenvirexApi)sender, out listeners))
                {
                    return;
                }
                listeners.RemoveAll(l => !l.Key.IsAlive);
                // Subscribers are called from a copy taken under the lock, so a handler that adds
                // or removes handlers does not change the list being walked.
                live = listeners.ToArray();
            }
            foreach (var listener in live)
            {
                var target = listener.Key.Target;
                if (target != null)
                {
                    // An exception from a handler comes out of Invoke wrapped in a
                    // TargetInvocationException and stops delivery to the remaining handlers.
                    listener.Value.Invoke(target, new[] { sender, e });
                }
            }
        }
    }
}
