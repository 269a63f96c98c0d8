/*
 * Keeps a process-wide in-memory list of ArchiveDb records that the archive refresh timer fills
 * from the database and that callers read through GetArhiveDbs. Every access to the static
 * archiveDb list locks on that list, so writes from the refresh thread and reads from service
 * calls do not interleave. Records are matched by ID: a known ID has its fields copied onto the
 * cached object, an unknown one is appended, and these methods never remove an entry.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    partial class TMWebComm
    {
        /// <summary>
        /// Adds the given records or updates them.
        ///  This is thread safe.
        /// </summary>
        /// <param name="dbs"></param>
        public static void AddOrUpdateArchiveDb(List<ArchiveDb> dbs)
        {
            // The refresh handler passes null when the load failed or returned no rows; that case
            // only logs and leaves the cache as it was.
            if (dbs == null)
            {
                objMainLogging.Info("archive dbs is null");
                return;
            }
            foreach (ArchiveDb db in dbs)
            {
                objMainLogging.Info("Updating archive db: " + db.ID + " " + db.DBName);
                AddOrUpdateArchiveDb(db);
            }
        }

        /// <summary>
        /// Adds the given record or updates it.
        ///  This is thread safe.
        /// </summary>
        /// <param name="db"></param>
        public static void AddOrUpdateArchiveDb(ArchiveDb db)
        {
            if (db == null) return;

            //update existing archive db
            lock (archiveDb)
            {
                // Matching is by ID alone. Copying fields onto the existing object keeps the same
                // instance, so lists returned earlier by GetArhiveDbs see the new values.
                ArchiveDb old = archiveDb.Where(archv => archv.ID == db.ID).FirstOrDefault();
                if (old != null)
                {
                    string olddt = old.NewestReportDate !=null? old.NewestReportDate.Value.ToString("yyyy-MM-dd HH:mm:ss"): "";
                    string newdt = db.NewestReportDate != null ?  db.NewestReportDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                    objMainLogging.Info("Archive db existing old: " + old.ID + " " + old.DBName + " " + olddt);
                    objMainLogging.Info("Archive db existing new: " + db.ID + " " + db.DBName + " " + newdt);
                    old.DBName = db.DBName;
                    old.DBTable = db.DBTable;
                    old.Parameters = db.Parameters;
                    old.IsCurrent = db.IsCurrent;
                    old.Deleted= db.Deleted;
                    old.OldestReportDate = db.OldestReportDate ;
                    old.NewestReportDate = db.NewestReportDate;
                    old.DateTimeCreated = db.DateTimeCreated;
                }
                else//adding new archive db
                {
                    string dt = db.NewestReportDate != null ?  db.NewestReportDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                    objMainLogging.Info("Archive db adding new: " + db.ID + " " + db.DBName + " " + dt);
                    archiveDb.Add(db);
                }
            }
        }

        /// <summary>
        /// Returns all archive dbs that we have.
        /// Thread-safe.
        /// </summary>
        /// <returns></returns>
        public static List<ArchiveDb> GetArhiveDbs()
        {
            List<ArchiveDb> dbs = null;
            lock (archiveDb)
            {
                // A new list is returned so callers can enumerate it after the lock is released
                // while adds continue; the ArchiveDb objects in it are the same shared instances,
                // not copies.
                dbs = new List<ArchiveDb>(archiveDb);
            }
            return dbs;
        }
    }
}
