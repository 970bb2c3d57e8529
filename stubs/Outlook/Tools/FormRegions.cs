// Stand-in for the VSTO runtime's Outlook form-region types (Microsoft.Office.Tools.Outlook): the
// manifest a form region describes itself with, the factory interface of a form region, the
// WinForms base of a region, and the collection the add-in's Globals read. Outlook's own FormRegion
// object is passed as object here, since the add-in embeds that interop type itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Outlook
{
    public enum FormRegionType
    {
        Adjoining
    }

    public class FormRegionManifest
    {
        public string FormRegionName { get; set; }

        public FormRegionType FormRegionType { get; set; }

        public string Title { get; set; }
    }

    public interface IFormRegion : IDisposable
    {
    }

    /// <summary>
    /// What VSTO asks of an add-in's form-region factory: its manifest, and a region for an
    /// Outlook FormRegion object.
    /// </summary>
    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }

        IFormRegion CreateFormRegion(object formRegion);
    }

    public class FormRegionBase : System.Windows.Forms.UserControl, IFormRegion
    {
        /// <summary>Outlook's FormRegion object the region is shown in.</summary>
        private readonly object formRegion;

        public FormRegionBase(Factory factory, object formRegion)
        {
            this.formRegion = formRegion;
        }

        /// <summary>The Outlook item the region is shown for (the FormRegion's Item).</summary>
        public object OutlookItem
        {
            get { return formRegion.GetType().GetProperty("Item").GetValue(formRegion, null); }
        }

        public event EventHandler FormRegionShowing;

        public event EventHandler FormRegionClosed;

        internal void RaiseFormRegionShowing()
        {
            FormRegionShowing?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseFormRegionClosed()
        {
            FormRegionClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list)
            : base(list)
        {
        }
    }
}
