/*
 * Holds how archived log files are kept: where they go, the archive method, the size limit in Kb,
 * the time period and how many archived files are kept. TMCommServerSettings.FromConfig fills one
 * from app settings and stores it in its ArchiveSettings property. A field not set there keeps its
 * type's default, such as 0 for the size and the file count.
 */
using NLog.Targets;

namespace Pelvotra.M1.Configuration
{
    public struct TMArchiveSettings
    {
        private string sArchiveLogDirectory;
        private EArchiveLogType eArchiveMethod;
        private int nArchiveMaxSize;
        private FileArchivePeriod eArchivePeriod;
        private int nArchiveMaxFile;

        public string ArchiveLogDirectory
        {
            get { return sArchiveLogDirectory; }
            set { sArchiveLogDirectory = value; }
        }

        public EArchiveLogType ArchiveMethod
        {
            get { return eArchiveMethod; }
            set { eArchiveMethod = value; }
        }

        /// <summary>
        /// Maximum size of the log in Kb before it is archived.
        /// </summary>
        public int ArchiveMaxSize
        {
            get { return nArchiveMaxSize; }
            set { nArchiveMaxSize = value; }
        }

        public FileArchivePeriod ArchivePeriod
        {
            get { return eArchivePeriod; }
            set { eArchivePeriod = value; }
        }

        /// <summary>
        /// Maximum number of archived files kept, 0 keeps all.
        /// </summary>
        public int ArchiveMaxFile
        {
            get { return nArchiveMaxFile; }
            set { nArchiveMaxFile = value; }
        }
    }
}
