/*
 * Gives the message and web communication servers their TMConstants.SystemServers numbers, 1001
 * and 1002.
 */
namespace Pelvotra.M1.Win.Client
{
    /// <summary>ServerComponent.SystemServerID (TMConstants.SystemServers).</summary>
    public enum ESystemServer
    {
        MessageServer = TMConstants.SystemServers.MessageServer, CommunicationServer = TMConstants.SystemServers.WebCommunicationServer
    }
}
