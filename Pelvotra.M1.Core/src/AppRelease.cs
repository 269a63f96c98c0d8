/*
 * Parses the suite's release file into AppRelease objects, one per release element. ArrayFromXML
 * loads the text, walks the release nodes and reads each one's five component versions, release
 * date and info lines, while FromXML returns just the first. Malformed XML throws from LoadXml,
 * but a missing or unparsable child only leaves its property null or at its default.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// One release of the suite as the release file describes it:
    /// m1fleetenterprise_releases/release/{client, db, msg, comm, upd, datetime_release, info_release/*}.
    /// </summary>
    public class AppRelease
    {
        /// <summary>
        /// The path is relative to the document, so the root element must be
        /// m1fleetenterprise_releases for any release to match.
        /// </summary>
        private const string kReleasePath = "m1fleetenterprise_releases/release";

        public Version ClientVersion { get; set; }

        public Version DBVersion { get; set; }

        public Version MsgServerVersion { get; set; }

        public Version CommServerVersion { get; set; }

        public Version UpdateVersion { get; set; }

        public DateTime ReleaseDate { get; set; }

        public List<string> ReleaseInfo { get; set; }

        public AppRelease()
        {
            ReleaseInfo = new List<string>();
        }

        /// <summary>
        /// The first release the text holds, or null when it holds none.
        /// </summary>
        public static AppRelease FromXML(string sXml)
        {
            AppRelease[] arr = ArrayFromXML(sXml);
            return arr.Length > 0 ? arr[0] : null;
        }

        /// <summary>
        /// Every release the text holds, in file order.
        /// </summary>
        public static AppRelease[] ArrayFromXML(string sXml)
        {
            XmlDocument doc = new XmlDocument();
            // Without a resolver the document does not fetch external resources, such as a
            // referenced DTD, while loading.
            doc.XmlResolver = null;
            doc.LoadXml(sXml);

            List<AppRelease> lst = new List<AppRelease>();
            foreach (XmlNode node in doc.SelectNodes(kReleasePath))
            {
                AppRelease rel = new AppRelease();
                rel.ClientVersion = ReadVersion(node, "client");
                rel.DBVersion = ReadVersion(node, "db");
                rel.MsgServerVersion = ReadVersion(node, "msg");
                rel.CommServerVersion = ReadVersion(node, "comm");
                rel.UpdateVersion = ReadVersion(node, "upd");

                DateTime dtRelease;
                XmlNode nodeDate = node.SelectSingleNode("datetime_release");
                // A missing or unreadable date leaves ReleaseDate at DateTime.MinValue.
                if (nodeDate != null && DateTime.TryParse(nodeDate.InnerText, out dtRelease))
                {
                    rel.ReleaseDate = dtRelease;
                }

                XmlNode nodeInfo = node.SelectSingleNode("info_release");
                if (nodeInfo != null)
                {
                    // Each child node of info_release adds its text whatever its element name, so
                    // <a>x</a><b>y</b> gives two lines.
                    foreach (XmlNode info in nodeInfo.ChildNodes)
                    {
                        rel.ReleaseInfo.Add(info.InnerText);
                    }
                }
                lst.Add(rel);
            }
            return lst.ToArray();
        }

        private static Version ReadVersion(XmlNode node, string sName)
        {
            XmlNode child = node.SelectSingleNode(sName);
            Version ver;
            // Version.TryParse needs two to four numeric parts: " 4.2.1 " gives 4.2.1 after
            // trimming, while "4" gives null.
            if (child != null && Version.TryParse(child.InnerText.Trim(), out ver))
            {
                return ver;
            }
            return null;
        }
    }
}
