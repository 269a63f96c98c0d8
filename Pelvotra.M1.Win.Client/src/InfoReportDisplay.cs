/*
 * Wraps an InfoReport for display on top of the LocationReportDisplay base. It exposes the
 * report's ID and detail text, with fallbacks when no InfoReport is attached, and reports whether
 * the base location report carries extra info.
 */
using System.Windows;

using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Security;


namespace Pelvotra.M1.Win.Client
{
    public class InfoReportDisplay : LocationReportDisplay
    {
        #region Fields
        private InfoReport m_objInfoReport;
        private LocationReport m_objLRCore;
        #endregion

        #region Properties
        public bool HasCoordinates
        {
            get
            {
                // Null and zero-length OtherInfo both count as having no coordinates.
                if (LocationReportCore.OtherInfo == null || LocationReportCore.OtherInfo.Length == 0)
                    return false;
                return true;
            }
        }

        public InfoReport InfoReportCore
        {
            get { return m_objInfoReport; }
            set
            {
                m_objInfoReport = value;
            }
        }

        public int ReportId
        {
            get
            {
                if (m_objInfoReport != null)
                    return m_objInfoReport.ID;
                // -1 marks that no InfoReport has been assigned yet.
                return -1;
            }
        }

        public string InfoDetails
        {
            get
            {
                if (m_objInfoReport != null)
                    return m_objInfoReport.Info_Details;
                return string.Empty;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the detail text, so an unset report displays as an empty string.
        /// </summary>
        public override string ToString()
        {
            return this.InfoDetails;
        }

        #endregion
    }
}
