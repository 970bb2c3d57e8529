/*
 * Marks a message as incoming or outgoing; Incoming is the default value 0.
 */
namespace Fenvirex.Api.Models
{
    public enum Direction
    {
        Incoming,
        Outgoing
    }
}
