/*
 * Checks a remote XML release manifest to decide whether a newer updater build exists.
 * IsUpdateAvailable downloads the manifest over HTTP, reads version strings and release notes from
 * its first release element, builds an AppRelease from them, and compares only its UpdateVersion
 * with the caller's. Any failure yields false.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Xml;

namespace Pelvotra.M1.Core
{
    public class UpdaterCore
    {
        private const string sUpdaterPublishLoc="http://updates.example/m1fleetenterprise/";
        public UpdaterCore()
        {

        }

        /// <summary>
        /// Returns true only when the manifest's UpdateVersion is strictly greater than
        /// current.UpdateVersion. For example, 2.1.0 against 2.0.5 gives true, and equal versions
        /// give false. Network errors, XML errors, a null current or a bad version string are
        /// caught and give false.
        /// </summary>
        public bool IsUpdateAvailable(AppRelease current)
        {
            try
            {
                String filemon = Path.Combine(sUpdaterPublishLoc, "m1fleetenteprise_release.xml");
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(filemon);
                string vers;
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                {
                    vers = sr.ReadToEnd();
                    sr.Close();
                }

                // An empty response skips parsing and falls through to false.
                if (vers.Length > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the parser from fetching external DTDs or entities
                    // that the manifest references.
                    doc.XmlResolver = null;
                    doc.LoadXml(vers);
                    ArrayList arr=new ArrayList();
                    // SelectSingleNode returns the first matching release. If the element is
                    // missing it returns null, and the InnerText access throws into the catch
                    // below.
                    string client_version = doc.SelectSingleNode("m1fleetenterprise_releases/release/client").InnerText;
                    string db_version = doc.SelectSingleNode("m1fleetenterprise_releases/release/db").InnerText;
                    string msg_version = doc.SelectSingleNode("m1fleetenterprise_releases/release/msg").InnerText;
                    string comm_version = doc.SelectSingleNode("m1fleetenterprise_releases/release/comm").InnerText;
                    string upd_version = doc.SelectSingleNode("m1fleetenterprise_releases/release/upd").InnerText;
                    string r_date = doc.SelectSingleNode("m1fleetenterprise_releases/release/datetime_release").InnerText;
                    XmlNode nodelist = doc.SelectSingleNode("m1fleetenterprise_releases/release/info_release");
                    foreach (XmlNode node in nodelist.ChildNodes)
                    {
                        arr.Add(node.InnerText);
                    }
                    DateTime release_date=DateTime.Now;
                    AppRelease upd_release = new AppRelease();
                    // The Version constructor needs two to four numeric parts, such as "3.2.1",
                    // and throws otherwise.
                    upd_release.ClientVersion=new Version(client_version);
                    upd_release.DBVersion = new Version(db_version);
                    upd_release.MsgServerVersion = new Version(msg_version);
                    upd_release.CommServerVersion = new Version(comm_version);
                    upd_release.UpdateVersion = new Version(upd_version);
 
                    // An unparsable date leaves ReleaseDate unset instead of failing the check.
                    if(DateTime.TryParse(r_date,  out release_date))
                        upd_release.ReleaseDate = release_date;
                    return upd_release.UpdateVersion > current.UpdateVersion;
                }
            }
            catch (Exception e)
            { }
            return false;
        }
    }
}
