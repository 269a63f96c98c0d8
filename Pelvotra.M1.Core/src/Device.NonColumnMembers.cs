using System;
using System.Runtime.Serialization;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Members of Device that are no columns: the settings held as JSON in OtherSettings.
    /// </summary>
    public partial class Device
    {
        private DeviceExtraSettings _extraSettings;

        /// <summary>
        /// The non-column members below travel with the device between client and service only.
        /// </summary>
        [DataMember]
        public int Group_ID_Binding { get; set; }

        [DataMember]
        public bool HasGprs { get; set; }

        [DataMember]
        public bool HasModem { get; set; }

        [DataMember]
        public string IconFile { get; set; }

        [DataMember]
        public bool SendRegistrationSms { get; set; }

        /// <summary>
        /// IMEI of the modem the client wants the device assigned to (UpdateDevices hands it on).
        /// </summary>
        [DataMember]
        public string ModemImei_Binding { get; set; }

        /// <summary>
        /// Why the service could not apply a change to this device; null when it could.
        /// </summary>
        [DataMember]
        public string OperationResult { get; set; }

        /// <summary>
        /// Read from OtherSettings the first time it is asked for; null when OtherSettings is empty.
        /// Changes reach OtherSettings through SerializeExtraSettings.
        /// </summary>
        public DeviceExtraSettings ExtraSettings
        {
            get
            {
                if (_extraSettings == null && !string.IsNullOrEmpty(this.OtherSettings))
                {
                    try
                    {
                        _extraSettings = DeviceExtraSettings.FromJson(this.OtherSettings);
                    }
                    catch (Exception)
                    {
                        _extraSettings = null;
                    }
                }
                return _extraSettings;
            }
            set
            {
                _extraSettings = value;
            }
        }

        /// <summary>
        /// Writes ExtraSettings back into OtherSettings.
        /// </summary>
        public void SerializeExtraSettings()
        {
            DeviceExtraSettings extra = this.ExtraSettings;
            if (extra != null)
            {
                this.OtherSettings = extra.ToJson();
            }
        }
    }
}
