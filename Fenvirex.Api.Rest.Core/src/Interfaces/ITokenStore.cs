namespace Fenvirex.Api.Rest.Core.Interfaces
{
    /// <summary>
    /// Keeps the client's token; the lock guards a renewal against other processes sharing the store.
    /// </summary>
    public interface ITokenStore
    {
        /// <summary>Null when no token is kept.</summary>
        ApiToken Token { get; set; }

        /// <summary>Takes the lock without waiting; false when another holder has it.</summary>
        bool CreateLock();

        bool ReleaseLock();
    }
}
