using System.Threading.Tasks;

namespace Fenvirex.Api.Rest.Core.Interfaces
{
    /// <summary>
    /// Shows the sign-in page at url and returns the code it redirects with, or null when cancelled.
    /// </summary>
    public interface IOobAuthHandler
    {
        Task<string> GetAuthCode(string url);
        void Cancel();
    }
}
