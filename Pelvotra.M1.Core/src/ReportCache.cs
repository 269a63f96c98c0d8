using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Hash map containing the latest Location Reports for all nodes that it has been 
    /// told about. It also has convenience methods of adding and extracting nodes and also
    /// allows for unique keys caching unique combinations of devices and suffixes
    /// </summary>
    public class ReportCache : M1Dictionary<string, LocationReport>
    {
        // constant string is used to identify "current location" for this report cache
        // this may be used for single devices or collections of current devices locations
        // used for very frequent requests for real-time updated device reports
        public static string CURRENT_LOCATION_KEY_SUFFIX = "_CURRENT_LOC";

        // constant string is used to identify "current report" for this report cache
        // this may be used for single devices or collections of current devices locations
        // used for up-to-date requests for device reports
        public static string CURRENT_REP_KEY_SUFFIX = "_CURRENT_REP";

        // constant string is used to identify "current status" for this report cache
        // this may be used for single devices or collections of current devices locations
        // used for up-to-date requests for device reports of retained locaiton reports
        public static string CURRENT_STAT_KEY_SUFFIX = "_CURRENT_STAT";

        // constant string is used to identify "current custom alarm report" for this report cache
        // this may be used for single devices or collections of current devices locations
        // used for up-to-date requests for device reports of custom alarm reports
        public static string CURRENT_CUSTOM_ALARM_KEY_SUFFIX = "_CURRENT_CUSTOM_ALARM";

        public static string CURRENT_SCHEDULED_DRIVING_ALARM_KEY_SUFFIX = "_SCHEDULED_DRIVING_ALARM";

        // constant string is used to identify "current harsh acceleration and deceleration report" for this report cache
        // this may be used for single devices or collections of current devices locations
        // used for up-to-date requests for device reports for harsh acceleration and deceleration
        public static string CURRENT_HARSH_ACCEL_DECEL_TYPE = "_HARSH_ACCEL_DECEL";

        /// <summary>
        /// Default constructor which creaes an empty hash map for the cache
        /// </summary>
        public ReportCache() : base()
        {
        }

        /// <summary>
        /// Caches a given Location Report under a given key
        /// </summary>
        /// <param name="k">key of the cache</param>
        /// <param name="v">Location Report to hold</param>
        public void AddOrUpdate(string k, LocationReport v)
        {
            if (!this.ContainsKey(k))
                this.Add(k, v);
            else
                this[k] = v;
        }

        /// <summary>
        /// Caches all location reports as lastest. Used by Devices which have a unique
        /// deviceId key
        /// </summary>
        /// <param name="lrs">List of Locaiton Repots to add</param>
        /// <param name="suffix">the suffix to use for each cache entry (e.g. _CURRENT_LOC)</param>
        public void CacheLocationReportByDeviceId(List<LocationReport> lrs, string suffix)
        {

            foreach (LocationReport lr in lrs)
            {
                string k = lr.Device_ID + suffix;
                if (this.ContainsKey(k))
                {
                    LocationReport cachedLr = null;
                    this.TryGetValue(k, out cachedLr);
                    if (cachedLr == null || cachedLr.DateTime_Actual == null || (lr.DateTime_Actual != null && lr.DateTime_Actual > cachedLr.DateTime_Actual))
                        this[k] = lr;

                }
                else
                    this.Add(k, lr);

            }
        }

        /// <summary>
        /// Caches a single Location Report as lastest for the report's device
        /// </summary>
        /// <param name="lr">Locaiton Report to add</param>
        /// <param name="suffix">the suffix to use for each cache entry (e.g. _CURRENT_LOC)</param>
        public void CacheIfNewer(LocationReport lr, string suffix)
        {
            if (lr != null)
                this.CacheIfNewer(lr, lr.Device_ID, suffix);

        }

        /// <summary>
        /// Caches a single Location Report as lastest for a given device
        /// </summary>
        /// <param name="lr">Locaiton Report to add</param>
        /// <param name="deviceId">device ID to cache this locaiton report for</param>
        /// <param name="suffix">the suffix to use for each cache entry (e.g. _CURRENT_LOC)</param>
        public void CacheIfNewer(LocationReport lr, int deviceId, string suffix)
        {

            string k = deviceId + suffix;
            if (this.ContainsKey(k))
            {
                LocationReport cachedLr = null;
                if (this.TryGetValue(k, out cachedLr))
                {
                    if (cachedLr == null)
                    {
                        this[k] = lr;
                        return;
                    }
                    if (cachedLr.DateTime_Actual == null || (lr.DateTime_Actual != null && cachedLr.DateTime_Actual < lr.DateTime_Actual))
                    {
                        this[k] = lr;
                        return;
                    }

                }
            }
            else
            {
                this.Add(k, lr);
            }
        }

        /// <summary>
        /// Convenience method which checks for a combination of a device and a suffix to see if it's a key for 
        /// this cache.
        /// </summary>
        /// <param name="deviceId">device Id to check</param>
        /// <param name="suffix">suffix to append</param>
        /// <returns>true if the cache has this key that is a combination of deviceId and suffix</returns>
        public bool HasKey(int deviceId, string suffix)
        {
            return this.HasKey(deviceId.ToString(), suffix);
        }

        /// <summary>
        /// Convenience method which checks for a combination of a device and a suffix to see if it's a key for 
        /// this cache.
        /// </summary>
        /// <param name="deviceId">device Id to check</param>
        /// <param name="suffix">suffix to append</param>
        /// <returns>true if the cache has this key that is a combination of deviceId and suffix</returns>
        public bool HasKey(String deviceId, String suffix)
        {
            string k = deviceId + suffix;
            return this.ContainsKey(k);
        }

        /// <summary>
        /// Convenience method which returns a combination of a device and a suffix as a Locaiton Report
        /// from the cache. If not present, returns null
        /// </summary>
        /// <param name="id">device Id to check</param>
        /// <param name="suffix">suffix to append</param>
        /// <returns>Locaiton Report for this key</returns>
        public LocationReport GetReport(int id, String suffix)
        {
            return GetReport(id.ToString(), suffix);
        }

        /// <summary>
        /// Convenience method which returns a combination of a device and a suffix as a Locaiton Report
        /// from the cache. If not present, returns null
        /// </summary>
        /// <param name="id">device Id to check</param>
        /// <param name="suffix">suffix to append</param>
        /// <returns>Locaiton Report for this key</returns>
        public LocationReport GetReport(String id, String suffix)
        {
            string k = id + suffix;
            LocationReport lr = null;
            this.TryGetValue(k, out lr);
            return lr;
        }

        /// <summary>
        /// Gets the most latest locaion report for a given set of keys in the cache. If all are
        /// null, null is returned
        /// </summary>
        /// <param name="keys">String keys to extract latest Location Report for</param>
        /// <returns>The most up to date location report for given keys found in the cache</returns>
        public LocationReport GetLatestReportFromKeys(string[] keys)
        {
            LocationReport lr = null;
            foreach (string k in keys)
            {
                if (this.ContainsKey(k))
                {
                    LocationReport tempLr = null;
                    if (this.TryGetValue(k, out tempLr))
                    {
                        if (lr == null)
                            lr = tempLr;
                        else if (tempLr != null && lr != null && tempLr.DateTime_Actual > lr.DateTime_Actual)
                            lr = tempLr;
                    }
                }
            }

            return lr;
        }
    }
}
