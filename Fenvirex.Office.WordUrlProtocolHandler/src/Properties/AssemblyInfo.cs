using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fenvirex.Office.WordUrlProtocolHandler.Tests")]
