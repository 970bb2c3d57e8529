using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fenvirex.Office.Powerpoint2013.Tests")]
