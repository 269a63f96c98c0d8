using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// The device settings that have no column of their own: kept as JSON in Device.OtherSettings.
    /// </summary>
    public class DeviceExtraSettings
    {
        private ObservableCollection<TimeRange> _timeRanges = new ObservableCollection<TimeRange>();

        public DeviceExtraSettings()
        {
        }

        /// <summary>
        /// When set, an odometer alarm is raised once the device's odometer (km) reaches OdometerLimit.
        /// </summary>
        public bool IsOdometerLimitEnabled { get; set; }

        public double OdometerLimit { get; set; }

        /// <summary>
        /// When set, driving outside TimeRanges raises the scheduled-driving alarm.
        /// </summary>
        public bool IsScheduledDrivingEnabled { get; set; }

        public ObservableCollection<TimeRange> TimeRanges
        {
            get { return _timeRanges; }
            set { _timeRanges = value ?? new ObservableCollection<TimeRange>(); }
        }

        public static DeviceExtraSettings FromJson(string sJson)
        {
            if (string.IsNullOrEmpty(sJson))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<DeviceExtraSettings>(sJson);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Writes the values of sNewSettings over sOriginalSettings and returns the result, so that
        /// keys the original holds and the new text lacks are kept.
        /// </summary>
        public static string UpdateSettings(string sNewSettings, string sOriginalSettings)
        {
            if (string.IsNullOrEmpty(sOriginalSettings))
            {
                return sNewSettings;
            }
            if (string.IsNullOrEmpty(sNewSettings))
            {
                return sOriginalSettings;
            }

            JObject joOriginal;
            try
            {
                joOriginal = JObject.Parse(sOriginalSettings);
            }
            catch (JsonReaderException)
            {
                return sNewSettings;
            }
            JObject joNew = JObject.Parse(sNewSettings);
            joOriginal.Merge(joNew, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
            return joOriginal.ToString(Formatting.None);
        }
    }
}
