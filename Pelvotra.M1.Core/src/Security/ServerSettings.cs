using System.Runtime.Serialization;

namespace Pelvotra.M1.Security
{
    /// <summary>
    /// The server-wide settings the client asks for at sign-in (IUserService.GetServerSettings); the
    /// service hands out a new instance.
    /// </summary>
    [DataContract]
    public class ServerSettings
    {
    }
}
