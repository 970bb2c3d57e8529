using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fenvirex.Office.Excel2013.Tests")]
