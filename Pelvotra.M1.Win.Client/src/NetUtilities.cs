/*
 * Turns a string into an IPAddress. ResolveIp first tries it as a literal address through
 * GetValidatedIp, only then asks DNS through ResolveHostNameToIp, and returns null when neither
 * works.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Net Utilities.
    /// </summary>
    public class NetUtilities
    {
        /// <summary>
        /// Resolve Ip.
        /// </summary>
        public static IPAddress ResolveIp(string input)
        {
            IPAddress ip = GetValidatedIp(input);

            if (ip == null)
            {
                try
                {
                    ip = ResolveHostNameToIp(input);
                }
                catch (SocketException)
                {
                    // Only socket errors become null; other exceptions from the lookup reach the
                    // caller.
                    ip = null;
                }
            }

            return ip;
        }

        /// <summary>
        /// Resolve HostName to IP.
        /// </summary>
        public static IPAddress ResolveHostNameToIp(string hostname)
        {
            try
            {
                // Null, empty or malformed names are rejected without a DNS query.
                if (Uri.CheckHostName(hostname) == UriHostNameType.Unknown)
                {
                    return null;
                }

                IPAddress ip = null;
                // Only the first IPv4 address is kept, so a host with only IPv6 addresses gives
                // null.
                ip = Dns.GetHostEntry(hostname).AddressList.FirstOrDefault(tip => tip.AddressFamily == AddressFamily.InterNetwork);
                return ip;
            }
            catch (Exception)
            {
                throw;
            }            
        }

        /// <summary>
        /// Get Validated Ip.
        /// </summary>
        public static IPAddress GetValidatedIp(string ip)
        {
            try
            {
                IPAddress _IpAddress = null;                
                    IPAddress _sIpAddress;
                    if (IPAddress.TryParse(ip, out _sIpAddress))
                    {
                        _IpAddress = _sIpAddress;
                    }                
                return _IpAddress;
            }
            catch (Exception)
            {
                throw;
            }            
        }  
    }
}
