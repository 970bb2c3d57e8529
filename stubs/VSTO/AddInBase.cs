// Stand-in for the VSTO runtime's add-in side (Microsoft.Office.Tools): the add-in base class, the
// factory it is handed, and the loader that does what Office and VSTO do when they load an add-in.
// Only the members the add-ins call are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The factory VSTO hands to an add-in; the add-ins only ask it for the ribbon factory.
    /// </summary>
    public interface Factory
    {
        RibbonFactory GetRibbonFactory();
    }

    public abstract class AddInBase : Component
    {
        private readonly Factory factory;
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.factory = factory;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The ribbons Office shows for this add-in.
        /// </summary>
        public IList<RibbonBase> Ribbons
        {
            get { return factory.GetRibbonFactory().Ribbons; }
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The host's object of the given type (the application), as the host hands it to VSTO.
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        /// <summary>
        /// Like VSTO, finds the ribbon classes of the add-in's assembly and creates one of each.
        /// </summary>
        protected virtual RibbonBase[] CreateRibbonObjects()
        {
            return GetType().Assembly.GetTypes()
                .Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (RibbonBase)Activator.CreateInstance(t))
                .ToArray();
        }

        internal void Start()
        {
            Initialize();
            foreach (var ribbon in CreateRibbonObjects())
            {
                Ribbons.Add(ribbon);
            }
            FinishInitialization();
        }

        internal void Stop()
        {
            OnShutdown();
            Dispose();
        }
    }

    /// <summary>
    /// Does what Office and the VSTO loader do with an add-in: creates it with a factory and the
    /// host's application, builds its ribbons, starts it, and shuts it down.
    /// </summary>
    public static class AddInRuntime
    {
        public static AddInBase Load(Type addInType, object application)
        {
            var addIn = (AddInBase)Activator.CreateInstance(addInType, new HostFactory(), new HostServices(application));
            addIn.Start();
            return addIn;
        }

        public static void Unload(AddInBase addIn)
        {
            addIn.Stop();
        }

        private class HostFactory : Factory
        {
            private readonly RibbonFactory ribbonFactory = new RibbonFactory();

            public RibbonFactory GetRibbonFactory()
            {
                return ribbonFactory;
            }
        }

        private class HostServices : IServiceProvider
        {
            private readonly object application;

            public HostServices(object application)
            {
                this.application = application;
            }

            public object GetService(Type serviceType)
            {
                return serviceType.IsInstanceOfType(application) ? application : null;
            }
        }
    }
}
