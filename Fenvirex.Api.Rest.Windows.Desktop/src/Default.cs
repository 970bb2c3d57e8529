/*
 * Holds fixed path and file name strings; TokenStore's file name comes from here.
 */
using Fenvirex.Api.Rest.Core;

namespace Fenvirex.Api.Rest.Windows.Desktop
{
    public static class Default
    {
        public const string KeyPath = @"\Fenvirex\Office\";
        public const string KeyFileName = "token.json";
    }
}
