// Stand-in for the VSTO runtime's Outlook add-in side (Microsoft.Office.Tools.Outlook): the factory
// an Outlook add-in is handed, its base class with the form regions Outlook shows for it, and the
// loader that does what Outlook and VSTO do: create the add-in with the application, build its
// ribbons, start it, show and close its form regions, shut it down.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
        FormRegionManifest CreateFormRegionManifest();
    }

    public abstract class OutlookAddInBase : AddInBase
    {
        private readonly List<KeyValuePair<object, IFormRegion>> shownRegions = new List<KeyValuePair<object, IFormRegion>>();

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        /// <summary>The form regions shown in every window.</summary>
        public IList<IFormRegion> GetFormRegions()
        {
            return shownRegions.Select(r => r.Value).ToList();
        }

        /// <summary>The form regions shown in one explorer or inspector, in a collection of the given type.</summary>
        public IList<IFormRegion> GetFormRegions(object window, Type customCollectionType)
        {
            IList<IFormRegion> list = shownRegions.Where(r => r.Key == window).Select(r => r.Value).ToList();
            return (IList<IFormRegion>)Activator.CreateInstance(customCollectionType, list);
        }

        /// <summary>
        /// What Outlook does when it shows an item in a window: each form-region factory of the
        /// add-in (found in its assembly, as VSTO finds them) makes a region for Outlook's FormRegion
        /// object, and the region's FormRegionShowing is raised.
        /// </summary>
        public IList<IFormRegion> ShowFormRegions(object window, object outlookFormRegion)
        {
            var regions = new List<IFormRegion>();
            foreach (var type in AddInTypes(typeof(IFormRegionFactory)))
            {
                var factory = (IFormRegionFactory)Activator.CreateInstance(type, true);
                var region = factory.CreateFormRegion(outlookFormRegion);
                shownRegions.Add(new KeyValuePair<object, IFormRegion>(window, region));
                regions.Add(region);
                (region as FormRegionBase)?.RaiseFormRegionShowing();
            }
            return regions;
        }

        /// <summary>What Outlook does when a window closes: its regions get FormRegionClosed and are disposed.</summary>
        public void CloseFormRegions(object window)
        {
            foreach (var shown in shownRegions.Where(r => r.Key == window).ToList())
            {
                shownRegions.Remove(shown);
                (shown.Value as FormRegionBase)?.RaiseFormRegionClosed();
                shown.Value.Dispose();
            }
        }

        /// <summary>
        /// Like VSTO, creates one of each ribbon class of the add-in's assembly.
        /// </summary>
        protected override RibbonBase[] CreateRibbonObjects()
        {
            return AddInTypes(typeof(RibbonBase))
                .Where(t => t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (RibbonBase)Activator.CreateInstance(t))
                .ToArray();
        }

        /// <summary>
        /// The add-in's classes of a kind, of those that load here: its WPF views do not load where
        /// WPF is missing (Mono).
        /// </summary>
        private IEnumerable<Type> AddInTypes(Type kind)
        {
            Type[] types;
            try
            {
                types = GetType().Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t =>
            {
                try
                {
                    return kind.IsAssignableFrom(t) && !t.IsAbstract;
                }
                catch (TypeLoadException)
                {
                    return false;
                }
            });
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

    /// <summary>Loads an Outlook add-in as Outlook and VSTO do, handing it an Outlook factory.</summary>
    public static class OutlookAddInRuntime
    {
        public static OutlookAddInBase Load(Type addInType, object application)
        {
            var addIn = (OutlookAddInBase)Activator.CreateInstance(addInType, new HostFactory(), new HostServices(application));
            addIn.Start();
            return addIn;
        }

        public static void Unload(OutlookAddInBase addIn)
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

            public FormRegionManifest CreateFormRegionManifest()
            {
                return new FormRegionManifest();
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
