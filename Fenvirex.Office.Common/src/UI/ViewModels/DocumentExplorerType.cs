/*
 * Lists the two document explorer modes, Save and Open.
 */
using Application = System.Windows.Application;
using System.Windows;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public enum DocumentExplorerType
    {
        Save, Open
    }
}
