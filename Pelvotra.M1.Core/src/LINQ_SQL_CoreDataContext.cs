/*
 * Gives a LINQ to SQL data context over the tracking database, with one Table<T> property per
 * mapped entity class. Every constructor shares one static attribute-based mapping unless the
 * caller passes its own mapping source. The table properties only return query roots. SQL runs
 * when a query over them is enumerated, and tracked changes are written when SubmitChanges is
 * called on the context.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using Pelvotra.M1.Core.Properties;



// Warnings disabled due to using auto-generated code and not wanting to edit it just to get rid of warnings...
#pragma warning disable 1591

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Gives the database name the context uses when it creates or refers to the database itself.
    /// </summary>
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="M1FleetV3")]
    public class LINQ_SQL_CoreDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Static, so mapping metadata read from the entity attributes is shared by every context
        /// instance and not rebuilt per context.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes its connection string from the application settings.
        /// </summary>
        public LINQ_SQL_CoreDataContext() :
                base(Settings.Default.M1FleetV3ConnectionString11, mappingSource)
        {
        }

        public LINQ_SQL_CoreDataContext(string connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Uses a connection the caller already holds in place of a connection string.
        /// </summary>
        public LINQ_SQL_CoreDataContext(System.Data.IDbConnection connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// The mappingSource parameter hides the static field, so the caller's mapping is used here
        /// in place of the attribute mapping.
        /// </summary>
        public LINQ_SQL_CoreDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public LINQ_SQL_CoreDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Like every table property below, this calls GetTable for its entity type and returns a
        /// query root, so reading the property alone sends nothing to the database.
        /// </summary>
        public System.Data.Linq.Table<TripReport> TripReports
        {
            get
            {
                return this.GetTable<TripReport>();
            }
        }

        /// <summary>
        /// Holds the boundary-point rows of the type ZoneCache keeps in its zone points list.
        /// </summary>
        public System.Data.Linq.Table<ZonePoint> ZonePoints
        {
            get
            {
                return this.GetTable<ZonePoint>();
            }
        }

        public System.Data.Linq.Table<InfoReport> InfoReports
        {
            get
            {
                return this.GetTable<InfoReport>();
            }
        }

        public System.Data.Linq.Table<MainReport> MainReports
        {
            get
            {
                return this.GetTable<MainReport>();
            }
        }

        public System.Data.Linq.Table<RL_Modem_Device> RL_Modem_Devices
        {
            get
            {
                return this.GetTable<RL_Modem_Device>();
            }
        }

        /// <summary>
        /// Holds the zone-to-device links of the type ZoneCache filters by DeviceID.
        /// </summary>
        public System.Data.Linq.Table<RL_Zone_Device> RL_Zone_Devices
        {
            get
            {
                return this.GetTable<RL_Zone_Device>();
            }
        }

        public System.Data.Linq.Table<RL_Zone_LocationReport_Transaction> RL_Zone_LocationReport_Transactions
        {
            get
            {
                return this.GetTable<RL_Zone_LocationReport_Transaction>();
            }
        }

        public System.Data.Linq.Table<ServerComponent> ServerComponents
        {
            get
            {
                return this.GetTable<ServerComponent>();
            }
        }

        public System.Data.Linq.Table<GlobalSetting> GlobalSettings
        {
            get
            {
                return this.GetTable<GlobalSetting>();
            }
        }

        public System.Data.Linq.Table<RL_Device_GlobalSetting> RL_Device_GlobalSettings
        {
            get
            {
                return this.GetTable<RL_Device_GlobalSetting>();
            }
        }

        public System.Data.Linq.Table<AccessPointName> AccessPointNames
        {
            get
            {
                return this.GetTable<AccessPointName>();
            }
        }

        public System.Data.Linq.Table<RL_CustomLandmark_Device> RL_CustomLandmark_Devices
        {
            get
            {
                return this.GetTable<RL_CustomLandmark_Device>();
            }
        }

        public System.Data.Linq.Table<DeviceOdometer> DeviceOdometers
        {
            get
            {
                return this.GetTable<DeviceOdometer>();
            }
        }

        public System.Data.Linq.Table<DeviceInitialOdometer> DeviceInitialOdometers
        {
            get
            {
                return this.GetTable<DeviceInitialOdometer>();
            }
        }

        public System.Data.Linq.Table<LocationReport> LocationReports
        {
            get
            {
                return this.GetTable<LocationReport>();
            }
        }

        public System.Data.Linq.Table<TempSensor> TempSensors
        {
            get
            {
                return this.GetTable<TempSensor>();
            }
        }

        public System.Data.Linq.Table<RL_LocationReport_TempSensor> RL_LocationReport_TempSensors
        {
            get
            {
                return this.GetTable<RL_LocationReport_TempSensor>();
            }
        }

        public System.Data.Linq.Table<DeviceDriver> DeviceDrivers
        {
            get
            {
                return this.GetTable<DeviceDriver>();
            }
        }

        public System.Data.Linq.Table<M2M_ReportCompact> M2M_ReportCompacts
        {
            get
            {
                return this.GetTable<M2M_ReportCompact>();
            }
        }

        public System.Data.Linq.Table<DeviceCloud> DeviceClouds
        {
            get
            {
                return this.GetTable<DeviceCloud>();
            }
        }

        /// <summary>
        /// Supplies the Device entities that ZoneCheckingParams carries.
        /// </summary>
        public System.Data.Linq.Table<Device> Devices
        {
            get
            {
                return this.GetTable<Device>();
            }
        }

        /// <summary>
        /// Holds the Zone entities that ZoneCache stores and that ZonePoint refers to through its
        /// Zone association.
        /// </summary>
        public System.Data.Linq.Table<Zone> Zones
        {
            get
            {
                return this.GetTable<Zone>();
            }
        }

        public System.Data.Linq.Table<CustomLandmark> CustomLandmarks
        {
            get
            {
                return this.GetTable<CustomLandmark>();
            }
        }

        public System.Data.Linq.Table<Device_Group> Device_Groups
        {
            get
            {
                return this.GetTable<Device_Group>();
            }
        }

        public System.Data.Linq.Table<DeviceAnalogFuelSetup> DeviceAnalogFuelSetups
        {
            get
            {
                return this.GetTable<DeviceAnalogFuelSetup>();
            }
        }

        public System.Data.Linq.Table<ArchiveDb> ArchiveDbs
        {
            get
            {
                return this.GetTable<ArchiveDb>();
            }
        }
    }
}
#pragma warning restore 1591
