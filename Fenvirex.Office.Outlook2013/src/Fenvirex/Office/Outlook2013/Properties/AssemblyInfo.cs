using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Fenvirex.Office.Outlook2013")]
[assembly: AssemblyProduct("Fenvirex.Office.Outlook2013")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("2.0.9.7")]
[assembly: AssemblyFileVersion("2.0.9.7")]
[assembly: InternalsVisibleTo("Fenvirex.Office.Outlook2013.Tests")]
