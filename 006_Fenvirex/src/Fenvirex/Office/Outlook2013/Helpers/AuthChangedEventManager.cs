namespace Fenvirex.Office.Outlook2013.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Common.Api;

    /// <summary>
    /// Weak subscription to FenvirexApi.AuthChanged, in the form of a WeakEventManager: the
    /// long-lived api holds only the manager's handler, and each subscriber is held weakly, so a
    /// panel's view model that is not cleaned up can still be collected.
    /// </summary>
    public static class AuthChangedEventManager
    {
        private class Listener
        {
            public WeakReference Target;
            public System.Reflection.MethodInfo Method;
        }

        private static readonly ConditionalWeakTable<FenvirexApi, List<Listener>> Sources = new ConditionalWeakTable<FenvirexApi, List<Listener>>();

        public static void AddHandler(FenvirexApi source, EventHandler<EventArgs> handler)
        {
            List<Listener> listeners;
            lock (Sources)
            {
                if (!Sources.TryGetValue(source, out listeners))
                {
                    listeners = new List<Listener>();
                    Sources.Add(source, listeners);
                    StartListening(source);
                }
                listeners.Add(new Listener { Target = new WeakReference(handler.Target), Method = handler.Method });
            }
        }

        public static void RemoveHandler(FenvirexApi source, EventHandler<EventArgs> handler)
        {
            List<Listener> listeners;
            lock (Sources)
            {
                if (Sources.TryGetValue(source, out listeners))
                {
                    listeners.RemoveAll(l => l.Method == handler.Method && (l.Target.Target == handler.Target || !l.Target.IsAlive));
                    if (listeners.Count == 0)
                    {
                        StopListening(source);
                        Sources.Remove(source);
                    }
                }
            }
        }

        private static void StartListening(FenvirexApi source)
        {
            source.AuthChanged += DeliverEvent;
        }

        private static void StopListening(FenvirexApi source)
        {
            source.AuthChanged -= DeliverEvent;
        }

        private static void DeliverEvent(object sender, EventArgs e)
        {
            List<Listener> listeners;
            Listener[] live;
            lock (Sources)
            {
                if (!Sources.TryGetValue((FenvirexApi)sender, out listeners))
                {
                    return;
                }
                listeners.RemoveAll(l => !l.Target.IsAlive);
                live = listeners.ToArray();
            }
            foreach (var listener in live)
            {
                var target = listener.Target.Target;
                if (target != null)
                {
                    listener.Method.Invoke(target, new[] { sender, e });
                }
            }
        }
    }
}
