/*
 * Holds the outcome of an update check: three update flags, three versions, three download
 * locations, and the list of current server components. It has no logic of its own. Callers fill
 * and read the properties, and nothing in the class ties a flag to its version or location.
 */
using System;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class UpdateStatus
    {
        bool bMsgServerUpdate = false;
        bool bWebCommUpdate = false;
        bool bClientUpdate = false;
        string sMSGServerUpdateLoc = string.Empty;
        string sCOMServerUpdateLoc = string.Empty;
        string sClientUpdateLoc = string.Empty;
        /// <summary>
        /// Versions start null, flags false and locations empty until a caller sets them.
        /// </summary>
        System.Version vMsg;
        System.Version vComm;
        System.Version vClnt;

        ServerComponent[] objServerComponents;

        /// <summary>
        /// The getter and setter pass the array reference through, so changes to its elements are
        /// seen by every holder.
        /// </summary>
        public ServerComponent[] CurrentComponents { get { return this.objServerComponents; } set { this.objServerComponents = value; } }

        public bool MsgServerUpdate { get { return bMsgServerUpdate; } set { bMsgServerUpdate = value; } }

        public bool WebCommUpdate { get { return bWebCommUpdate; } set { bWebCommUpdate = value; } }

        public bool ClientUpdate { get { return bClientUpdate; } set { bClientUpdate = value; } }

        public System.Version MsgServerUpdateVersion { get { return vMsg; } set { vMsg = value; } }

        public System.Version CommServerUpdateVersion { get { return vComm; } set { vComm = value; } }

        public System.Version ClientUpdateVesion { get { return vClnt; } set { vClnt = value; } }

        public string MsgServerUpdateDownloadLoc { get { return sMSGServerUpdateLoc; } set { sMSGServerUpdateLoc = value; } }

        public string COMServerUpdateDownloadLoc { get { return sCOMServerUpdateLoc; } set { sCOMServerUpdateLoc = value; } }

        public string ClientUpdateDownloadLoc { get { return sClientUpdateLoc; } set { sClientUpdateLoc = value; } }
    }
}
