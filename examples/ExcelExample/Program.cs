// Example: does Excel's part and no more. It builds the stand-in Excel, loads the Excel add-in as
// VSTO would and starts it, opens a workbook (the file given, or a new one in the temp folder), and
// prints the state of the add-in's ribbon; then closes it and prints the ribbon with no workbook.
using System;
using System.IO;
using System.Threading;
using Fenvirex.Office.Excel2013;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace Fenvirex.Examples
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Office's UI thread has a synchronization context: the add-in's awaits resume on it.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            var excel = new Application();
            var addIn = AddInRuntime.Load(typeof(ThisAddIn), excel);
            var ribbon = (FenvirexRibbon)addIn.Ribbons[0];
            Print(ribbon, "Started");

            // The ribbon leaves "Loading" once the add-in's version check has ended.
            for (int i = 0; i < 300 && (ribbon.Vm == null || !ribbon.Vm.Initialized); i++)
            {
                Thread.Sleep(100);
            }

            var path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "Fenvirex example.xlsx");
            if (!File.Exists(path))
            {
                File.WriteAllText(path, "");
            }
            excel.Workbooks.Open(path);
            Print(ribbon, "Opened " + excel.ActiveWorkbook.FullName);
            excel.ActiveWorkbook.Close();
            Print(ribbon, "Closed, no workbook open");

            AddInRuntime.Unload(addIn);
        }

        static void Print(RibbonBase ribbon, string title)
        {
            Console.WriteLine(title);
            foreach (var tab in ribbon.Tabs)
            {
                foreach (var group in tab.Groups)
                {
                    Console.WriteLine("  " + tab.Label + " / " + group.Name + (group.Visible ? "" : " (hidden)"));
                    foreach (var item in group.Items)
                    {
                        if (group.Visible && item.Visible)
                        {
                            Console.WriteLine("    [" + item.Label + "]" + (item.Enabled ? "" : " (disabled)"));
                        }
                    }
                }
            }
        }
    }
}
