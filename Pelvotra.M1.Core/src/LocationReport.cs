/*
 * Maps one row of dbo.LocationReport for LINQ to SQL and carries it through DataContract
 * serialization. Each column lives in an underscored field. Its setter raises PropertyChanging
 * before a real change and PropertyChanged after it, so a tracking DataContext can follow edits.
 * Extra unmapped properties exist only in memory and in serialized output. Five child collections
 * are EntitySets built in Initialize, with attach and detach callbacks that set each child's
 * back-reference, and the Device and DeviceDriver parent references keep their key columns in step
 * with the entity assigned. Initialize must run before any association is touched, so both the
 * constructor and the deserializing hook call it, and the serializing flag makes unloaded
 * collections read as null while the object is being written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// DataContract makes only members marked DataMember serializable, and Table binds the class to
    /// dbo.LocationReport for LINQ to SQL.
    /// </summary>
    [DataContract]
    [Table(Name = "dbo.LocationReport")]
    public partial class LocationReport : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// FullSMS through UsernameCleared have no Column attribute, so LINQ to SQL neither loads
        /// nor saves them. Their setters raise no change events, so the context never sees edits to
        /// them. Having no Order, they are written before the ordered members.
        /// </summary>
        [DataMember]
        public string FullSMS
        {
            get { return this.sSMS; }
            set { this.sSMS = value; }
        }

        [DataMember]
        public bool IsGPRS
        {
            get { return this.bIsGPRS; }
            set { this.bIsGPRS = value; }
        }

        [DataMember]
        public int RefId
        {
            get { return this.nRefID; }
            set { this.nRefID = value; }
        }

        [DataMember]
        public string DriverActualID
        {
            get { return this.driverId; }
            set { this.driverId = value; }
        }

        [DataMember]
        public string DriverName
        {
            get { return this.driverName; }
            set { this.driverName = value; }
        }

        /// <summary>
        /// A plain list kept apart from the RL_LocationReport_TempSensors association. Nothing in
        /// this class fills it, so it stays null until assigned.
        /// </summary>
        [DataMember]
        public List<TempSensor> TempSensorsDisplay
        {
            get { return this.tempSensors; }
            set { this.tempSensors = value; }
        }

        [DataMember]
        public String UsernameCleared
        {
            get { return this.usernameCleared; }
            set { this.usernameCleared = value; }
        }

        /// <summary>
        /// Initialize has to run before any association property is read, because the EntitySet
        /// fields stay null until then.
        /// </summary>
        public LocationReport()
        {
            Initialize();
        }

        /// <summary>
        /// The database generates ID on insert, and AutoSync.OnInsert copies the new value back
        /// into _ID after the insert. A new, unsaved report therefore holds 0 here.
        /// </summary>
        [DataMember(Order = 1)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // Assigning the same value returns early, so no events fire and the context does
                // not mark the row modified. Every column setter below follows this pattern.
                if ((this._ID != value))
                {
                    // Changing is raised before the field is written, so a tracking DataContext
                    // can take a copy of the original values first.
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }

        [DataMember(Order = 2)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Device_ID", DbType = "Int NOT NULL")]
        public int Device_ID
        {
            get
            {
                return this._Device_ID;
            }
            set
            {
                if ((this._Device_ID != value))
                {
                    // Once a Device has been loaded or assigned, the key can't be set directly,
                    // because it would no longer match the referenced entity. Assign Device
                    // instead, which rewrites _Device_ID itself.
                    if (this._Device.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._Device_ID = value;
                    this.SendPropertyChanged("Device_ID");
                }
            }
        }

        [DataMember(Order = 3)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Type", DbType = "Int NOT NULL")]
        public int Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                if ((this._Type != value))
                {
                    this.SendPropertyChanging();
                    this._Type = value;
                    this.SendPropertyChanged("Type");
                }
            }
        }

        [DataMember(Order = 4)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_HeaderString", DbType = "NVarChar(1000)")]
        public string HeaderString
        {
            get
            {
                return this._HeaderString;
            }
            set
            {
                // Strings compare by value here, so reassigning an equal string raises no events.
                if ((this._HeaderString != value))
                {				
                    this.SendPropertyChanging();
                    this._HeaderString = value;
                    this.SendPropertyChanged("HeaderString");
                }
            }
        }

        [DataMember(Order = 5)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateTime_Received", DbType = "DateTime")]
        public System.Nullable<System.DateTime> DateTime_Received
        {
            get
            {
                return this._DateTime_Received;
            }
            set
            {
                // The comparison is lifted over Nullable. Null against null counts as equal, while
                // null against a date counts as a change.
                if ((this._DateTime_Received != value))
                {
                    this.SendPropertyChanging();
                    this._DateTime_Received = value;
                    this.SendPropertyChanged("DateTime_Received");
                }
            }
        }

        [DataMember(Order = 6)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateTime_Actual", DbType = "DateTime")]
        public System.Nullable<System.DateTime> DateTime_Actual
        {
            get
            {
                return this._DateTime_Actual;
            }
            set
            {
                if ((this._DateTime_Actual != value))
                {
                    this.SendPropertyChanging();
                    this._DateTime_Actual = value;
                    this.SendPropertyChanged("DateTime_Actual");
                }
            }
        }

        /// <summary>
        /// A Bit NOT NULL column maps to a plain bool. DeleteFlag and AlertFlag are nullable bits,
        /// so they can also be null.
        /// </summary>
        [DataMember(Order = 7)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IsOldPositionFlag", DbType = "Bit NOT NULL")]
        public bool IsOldPositionFlag
        {
            get
            {
                return this._IsOldPositionFlag;
            }
            set
            {
                if ((this._IsOldPositionFlag != value))
                {
                    this.SendPropertyChanging();
                    this._IsOldPositionFlag = value;
                    this.SendPropertyChanged("IsOldPositionFlag");
                }
            }
        }

        [DataMember(Order = 8)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_NearestLocationStrings", DbType = "NVarChar(2000)")]
        public string NearestLocationStrings
        {
            get
            {
                return this._NearestLocationStrings;
            }
            set
            {
                if ((this._NearestLocationStrings != value))
                {				
                    this.SendPropertyChanging();
                    this._NearestLocationStrings = value;
                    this.SendPropertyChanged("NearestLocationStrings");
                }
            }
        }

        /// <summary>
        /// SMSId and AssetId are nullable int columns, and null in them is written as SQL NULL.
        /// </summary>
        [DataMember(Order = 9)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SMSId", DbType = "Int")]
        public System.Nullable<int> SMSId
        {
            get
            {
                return this._SMSId;
            }
            set
            {
                if ((this._SMSId != value))
                {
                    this.SendPropertyChanging();
                    this._SMSId = value;
                    this.SendPropertyChanged("SMSId");
                }
            }
        }

        [DataMember(Order = 10)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AssetId", DbType = "Int")]
        public System.Nullable<int> AssetId
        {
            get
            {
                return this._AssetId;
            }
            set
            {
                if ((this._AssetId != value))
                {
                    this.SendPropertyChanging();
                    this._AssetId = value;
                    this.SendPropertyChanged("AssetId");
                }
            }
        }

        [DataMember(Order = 11)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DeleteFlag", DbType = "Bit")]
        public System.Nullable<bool> DeleteFlag
        {
            get
            {
                return this._DeleteFlag;
            }
            set
            {
                if ((this._DeleteFlag != value))
                {
                    this.SendPropertyChanging();
                    this._DeleteFlag = value;
                    this.SendPropertyChanged("DeleteFlag");
                }
            }
        }

        [DataMember(Order = 12)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlertFlag", DbType = "Bit")]
        public System.Nullable<bool> AlertFlag
        {
            get
            {
                return this._AlertFlag;
            }
            set
            {
                if ((this._AlertFlag != value))
                {
                    this.SendPropertyChanging();
                    this._AlertFlag = value;
                    this.SendPropertyChanged("AlertFlag");
                }
            }
        }

        [DataMember(Order = 13)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OtherInfo", DbType = "NVarChar(2000)")]
        public string OtherInfo
        {
            get
            {
                return this._OtherInfo;
            }
            set
            {
                if ((this._OtherInfo != value))
                {
                    this.SendPropertyChanging();
                    this._OtherInfo = value;
                    this.SendPropertyChanged("OtherInfo");
                }
            }
        }

        /// <summary>
        /// SequenceNumber and Sequence are separate nullable columns, and nothing in this class
        /// ties one to the other.
        /// </summary>
        [DataMember(Order = 14)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SequenceNumber", DbType = "Int")]
        public System.Nullable<int> SequenceNumber
        {
            get
            {
                return this._SequenceNumber;
            }
            set
            {
                if ((this._SequenceNumber != value))
                {
                    this.SendPropertyChanging();
                    this._SequenceNumber = value;
                    this.SendPropertyChanged("SequenceNumber");
                }
            }
        }

        [DataMember(Order = 15)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Sequence", DbType = "Int")]
        public System.Nullable<int> Sequence
        {
            get
            {
                return this._Sequence;
            }
            set
            {
                if ((this._Sequence != value))
                {
                    this.SendPropertyChanging();
                    this._Sequence = value;
                    this.SendPropertyChanged("Sequence");
                }
            }
        }

        [DataMember(Order = 16)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DriverID", DbType = "Int")]
        public System.Nullable<int> DriverID
        {
            get
            {
                return this._DriverID;
            }
            set
            {
                if ((this._DriverID != value))
                {
                    // The same rule as Device_ID applies. Once DeviceDriver is loaded or assigned,
                    // change the driver through that property, which also sets _DriverID.
                    if (this._DeviceDriver.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._DriverID = value;
                    this.SendPropertyChanged("DriverID");
                }
            }
        }

        /// <summary>
        /// The value is stored as given; nothing here converts it to or from UTC.
        /// </summary>
        [DataMember(Order = 17)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Generated_Utc", DbType = "DateTime")]
        public System.Nullable<System.DateTime> Generated_Utc
        {
            get
            {
                return this._Generated_Utc;
            }
            set
            {
                if ((this._Generated_Utc != value))
                {
                    this.SendPropertyChanging();
                    this._Generated_Utc = value;
                    this.SendPropertyChanged("Generated_Utc");
                }
            }
        }

        /// <summary>
        /// EmitDefaultValue false works together with the getter returning null during
        /// serialization. An unloaded collection is then left out of the output instead of being
        /// written as an empty list.
        /// </summary>
        [DataMember(Order = 18, EmitDefaultValue = false)]
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "LocationReport_TripReport", Storage = "_TripReports", ThisKey = "ID", OtherKey = "Report_ID")]
        public EntitySet<TripReport> TripReports
        {
            get
            {
                // Enumerating an EntitySet that hasn't been loaded would start a deferred load.
                // Returning null only while serializing avoids that, and normal reads still get
                // the live set.
                if (serializing && !this._TripReports.HasLoadedOrAssignedValues) return null;
                return this._TripReports;
            }
            set
            {
                // Assign copies the given items into the existing set instead of replacing the
                // field. The attach and detach callbacks wired up in Initialize therefore stay in
                // place.
                this._TripReports.Assign(value);
            }
        }
        
        [DataMember(Order = 19, EmitDefaultValue = false)]
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "LocationReport_InfoReport", Storage = "_InfoReports", ThisKey = "ID", OtherKey = "Report_ID")]
        public EntitySet<InfoReport> InfoReports
        {
            get
            {
                if (serializing && !this._InfoReports.HasLoadedOrAssignedValues) return null;
                return this._InfoReports;
            }
            set
            {
                this._InfoReports.Assign(value);
            }
        }

        [DataMember(Order = 20, EmitDefaultValue = false)]
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "LocationReport_MainReport", Storage = "_MainReports", ThisKey = "ID", OtherKey = "Report_ID")]
        public EntitySet<MainReport> MainReports
        {
            get
            {
                if (serializing && !this._MainReports.HasLoadedOrAssignedValues) return null;
                return this._MainReports;
            }
            set
            {
                this._MainReports.Assign(value);
            }
        }

        /// <summary>
        /// This association matches on ReportID in the child table, while the other four use
        /// Report_ID.
        /// </summary>
        [DataMember(Order = 21, EmitDefaultValue = false)]
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "LocationReport_RL_LocationReport_TempSensor", Storage = "_RL_LocationReport_TempSensors", ThisKey = "ID", OtherKey = "ReportID")]
        public EntitySet<RL_LocationReport_TempSensor> RL_LocationReport_TempSensors
        {
            get
            {
                if (serializing && !this._RL_LocationReport_TempSensors.HasLoadedOrAssignedValues) return null;
                return this._RL_LocationReport_TempSensors;
            }
            set
            {
                this._RL_LocationReport_TempSensors.Assign(value);
            }
        }
        
        [DataMember(Order = 22, EmitDefaultValue = false)]
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "LocationReport_M2M_ReportCompact", Storage = "_M2M_ReportCompacts", ThisKey = "ID", OtherKey = "Report_ID")]
        public EntitySet<M2M_ReportCompact> M2M_ReportCompacts
        {
            get
            {
                if (serializing && !this._M2M_ReportCompacts.HasLoadedOrAssignedValues) return null;
                return this._M2M_ReportCompacts;
            }
            set
            {
                this._M2M_ReportCompacts.Assign(value);
            }
        }
        
        /// <summary>
        /// The two parent references have no DataMember, so they are never serialized. Only their
        /// key columns, DriverID and Device_ID, travel.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "DeviceDriver_LocationReport", Storage = "_DeviceDriver", ThisKey = "DriverID", OtherKey = "ID", IsForeignKey = true)]
        public DeviceDriver DeviceDriver
        {
            get
            {
                return this._DeviceDriver.Entity;
            }
            set
            {
                DeviceDriver previousValue = this._DeviceDriver.Entity;
                // The block also runs when the values match but the reference was never loaded or
                // assigned. For example, assigning null to a fresh report still records the
                // assignment and resets the key.
                if (((previousValue != value) 
							|| (this._DeviceDriver.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old driver's list is updated, so
                        // this report no longer points at that driver while it is removed from
                        // that driver's LocationReports.
                        this._DeviceDriver.Entity = null;
                        previousValue.LocationReports.Remove(this);
                    }
                    this._DeviceDriver.Entity = value;
                    if ((value != null))
                    {
                        value.LocationReports.Add(this);
                        // The key is copied from the driver at the moment of assignment. Clearing
                        // the driver sets DriverID back to null.
                        this._DriverID = value.ID;
                    }
                    else
                    {
                        this._DriverID = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("DeviceDriver");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Device_LocationReport", Storage = "_Device", ThisKey = "Device_ID", OtherKey = "ID", IsForeignKey = true)]
        public Device Device
        {
            get
            {
                return this._Device.Entity;
            }
            set
            {
                // The steps match DeviceDriver: raise Changing, leave the old device's
                // LocationReports, join the new one's, then copy its ID into _Device_ID.
                Device previousValue = this._Device.Entity;
                if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Device.Entity = null;
                        previousValue.LocationReports.Remove(this);
                    }
                    this._Device.Entity = value;
                    if ((value != null))
                    {
                        value.LocationReports.Add(this);
                        this._Device_ID = value.ID;
                    }
                    else
                    {
                        // Device_ID is not nullable, so removing the device leaves the key at 0
                        // rather than null.
                        this._Device_ID = default(int);
                    }
                    this.SendPropertyChanged("Device");
                }
            }
        }
		/// <summary>
		/// One shared args object with an empty property name is reused for every Changing event.
		/// Handlers learn only that something on this object is about to change, not which
		/// property.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
		
		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before every tracked mutation, including those made by the attach and detach
		/// callbacks. It is virtual so a subclass can extend it.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates new args on each call, carrying the property name, and fires after the field
		/// already holds the new value.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// EntitySet calls this when a TripReport is added to TripReports, and the child's
        /// back-reference is then set to this report. The matching detach sets it to null on
        /// removal, and each of the five collections has the same pair.
        /// </summary>
        private void attach_TripReports(TripReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = this;
        }
        
        private void detach_TripReports(TripReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = null;
        }

        private void attach_InfoReports(InfoReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = this;
        }
        
        private void detach_InfoReports(InfoReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = null;
        }

        private void attach_MainReports(MainReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = this;
        }

        private void detach_MainReports(MainReport entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = null;
        }

        private void attach_RL_LocationReport_TempSensors(RL_LocationReport_TempSensor entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = this;
        }
        
        private void detach_RL_LocationReport_TempSensors(RL_LocationReport_TempSensor entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = null;
        }

        private void attach_M2M_ReportCompacts(M2M_ReportCompact entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = this;
        }
        
        private void detach_M2M_ReportCompacts(M2M_ReportCompact entity)
        {
            this.SendPropertyChanging();
            entity.LocationReport = null;
        }

        /// <summary>
        /// Each EntitySet gets its attach and detach callbacks here. The EntityRefs are reset to
        /// default, meaning nothing is loaded or assigned, which the key setters and parent setters
        /// above test. Scalar fields and the serializing flag are left untouched.
        /// </summary>
        private void Initialize() 
		{
            this._TripReports = new EntitySet<TripReport>(new Action<TripReport>(this.attach_TripReports), new Action<TripReport>(this.detach_TripReports));
            this._InfoReports = new EntitySet<InfoReport>(new Action<InfoReport>(this.attach_InfoReports), new Action<InfoReport>(this.detach_InfoReports));
            this._MainReports = new EntitySet<MainReport>(new Action<MainReport>(this.attach_MainReports), new Action<MainReport>(this.detach_MainReports));
            this._RL_LocationReport_TempSensors = new EntitySet<RL_LocationReport_TempSensor>(new Action<RL_LocationReport_TempSensor>(this.attach_RL_LocationReport_TempSensors), new Action<RL_LocationReport_TempSensor>(this.detach_RL_LocationReport_TempSensors));
            this._M2M_ReportCompacts = new EntitySet<M2M_ReportCompact>(new Action<M2M_ReportCompact>(this.attach_M2M_ReportCompacts), new Action<M2M_ReportCompact>(this.detach_M2M_ReportCompacts));
            this._DeviceDriver = default(EntityRef<DeviceDriver>);
            this._Device = default(EntityRef<Device>);
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor when deserializing. Without this
        /// hook the EntitySet fields would be null, and the collection setters would throw a
        /// NullReferenceException when the incoming members are assigned.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(global::System.Runtime.Serialization.StreamingContext context)
        {
            Initialize();
        }

        /// <summary>
        /// Sets the flag that the collection getters check; it stays set only until OnSerialized
        /// clears it.
        /// </summary>
        [global::System.Runtime.Serialization.OnSerializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnSerializing(global::System.Runtime.Serialization.StreamingContext context)
        {
            serializing = true;
        }

        [global::System.Runtime.Serialization.OnSerialized]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnSerialized(global::System.Runtime.Serialization.StreamingContext context)
        {
            serializing = false;
        }

        /// <summary>
        /// These back the unmapped properties and are never touched by LINQ to SQL.
        /// </summary>
        private string sSMS;
        private bool bIsGPRS;
        private int nRefID;
        private string driverId;
        private string driverName;
        private List<TempSensor> tempSensors;
        private String usernameCleared;
        /// <summary>
        /// Storage fields named in the Column attributes. LINQ to SQL writes these directly when it
        /// materializes rows, bypassing the setters, so loading a row raises no change events.
        /// </summary>
        private int _ID;
        private int _Device_ID;
        private int _Type;
        private string _HeaderString;
        private System.Nullable<System.DateTime> _DateTime_Received;
        private System.Nullable<System.DateTime> _DateTime_Actual;
        private bool _IsOldPositionFlag;
        private string _NearestLocationStrings;
        private System.Nullable<int> _SMSId;
        private System.Nullable<int> _AssetId;
        private System.Nullable<bool> _DeleteFlag;
        private System.Nullable<bool> _AlertFlag;
        private string _OtherInfo;
        private System.Nullable<int> _SequenceNumber;
        private System.Nullable<int> _Sequence;
        private System.Nullable<int> _DriverID;
        private System.Nullable<System.DateTime> _Generated_Utc;
        /// <summary>
        /// Created in Initialize, and null in any instance that has skipped it.
        /// </summary>
        private EntitySet<TripReport> _TripReports;
        private EntitySet<InfoReport> _InfoReports;
        private EntitySet<MainReport> _MainReports;
        private EntitySet<RL_LocationReport_TempSensor> _RL_LocationReport_TempSensors;
        private EntitySet<M2M_ReportCompact> _M2M_ReportCompacts;
        /// <summary>
        /// These hold default EntityRef values until a parent is loaded or assigned.
        /// </summary>
        private EntityRef<DeviceDriver> _DeviceDriver;
        private EntityRef<Device> _Device;
        /// <summary>
        /// True only while this object is being written by the serializer.
        /// </summary>
        private bool serializing;
    }
}
