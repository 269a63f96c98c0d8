/*
 * Maps one row of dbo.Zone for LINQ to SQL and DataContractSerializer, using the same guarded
 * setter sequence for every column: return early on an unchanged value, Changing hook,
 * PropertyChanging, field write, PropertyChanged, Changed hook. ZonePoint children live in an
 * EntitySet whose add and remove callbacks point each child back at this zone. The serialize
 * callbacks toggle a flag so the ZonePoints getter can return null instead of an unloaded set. The
 * deserialize callback rebuilds that set before members are written. DeviceIds exists only in
 * serialized form and has no column.
 */
namespace Pelvotra.M1.Core
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    [Table(Name = "dbo.Zone")]
    [DataContract]
    public partial class Zone : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;

        private string _ZoneName;

        private string _ZoneDescription;

        private string _ZoneColor;

        /// <summary>
        /// Nullable Float; nothing in this class bounds the radius or relates it to the zone's
        /// points.
        /// </summary>
        private System.Nullable<double> _ZoneRadius;

        private System.Nullable<int> _Account_ID;

        private System.Nullable<System.DateTime> _DateTimeLastModified;

        private System.Nullable<System.DateTime> _DateTimeCreated;

        /// <summary>
        /// Nullable Bit, so a zone can be true, false or unset; rows are not filtered on it here.
        /// </summary>
        private System.Nullable<bool> _Deleted;

        /// <summary>
        /// Created in Initialize with the attach and detach callbacks, so it exists after
        /// construction and from the start of deserialization.
        /// </summary>
        private EntitySet<ZonePoint> _ZonePoints;

        /// <summary>
        /// True only between the OnSerializing and OnSerialized callbacks; it has no DataMember and
        /// is never stored.
        /// </summary>
        private bool serializing;


        /// <summary>
        /// With no Order value, this member is written before the ordered members 1 to 10, by the
        /// data contract ordering rule. It has no Column attribute and is never saved to dbo.Zone,
        /// and its setter raises no change events.
        /// </summary>
        [DataMember]
        public List<int> DeviceIds
        {
            get { return deviceIds; }
            set { deviceIds = value; }
        }

        /// <summary>
        /// The initializer gives constructed zones an empty list; a deserialized zone skips
        /// initializers and holds whatever the payload supplied for DeviceIds.
        /// </summary>
        List<int> deviceIds = new List<int>();
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnIDChanging(int value);
		partial void OnIDChanged();
		partial void OnZoneNameChanging(string value);
		partial void OnZoneNameChanged();
		partial void OnZoneDescriptionChanging(string value);
		partial void OnZoneDescriptionChanged();
		partial void OnZoneColorChanging(string value);
		partial void OnZoneColorChanged();
		partial void OnZoneRadiusChanging(System.Nullable<double> value);
		partial void OnZoneRadiusChanged();
		partial void OnAccount_IDChanging(System.Nullable<int> value);
		partial void OnAccount_IDChanged();
		partial void OnDateTimeLastModifiedChanging(System.Nullable<System.DateTime> value);
		partial void OnDateTimeLastModifiedChanged();
		partial void OnDateTimeCreatedChanging(System.Nullable<System.DateTime> value);
		partial void OnDateTimeCreatedChanged();
		partial void OnDeletedChanging(System.Nullable<bool> value);
		partial void OnDeletedChanged();
		#endregion

        /// <summary>
        /// Performs the same setup as OnDeserializing, so both ways of creating a zone start with
        /// an empty, wired ZonePoints set.
        /// </summary>
        public Zone()
        {
            this.Initialize();
        }

        /// <summary>
        /// LINQ to SQL fills _ID through Storage when loading, and after an insert it reads the
        /// generated identity back into the field.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                if ((this._ID != value))
                {
                    this.OnIDChanging(value);
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                    this.OnIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ZoneName", DbType = "NVarChar(100)")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
        public string ZoneName
        {
            get
            {
                return this._ZoneName;
            }
            set
            {
                if ((this._ZoneName != value))
                {
                    this.OnZoneNameChanging(value);
                    this.SendPropertyChanging();
                    this._ZoneName = value;
                    this.SendPropertyChanged("ZoneName");
                    this.OnZoneNameChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ZoneDescription", DbType = "NVarChar(2000)")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 3)]
        public string ZoneDescription
        {
            get
            {
                return this._ZoneDescription;
            }
            set
            {
                if ((this._ZoneDescription != value))
                {
                    this.OnZoneDescriptionChanging(value);
                    this.SendPropertyChanging();
                    this._ZoneDescription = value;
                    this.SendPropertyChanged("ZoneDescription");
                    this.OnZoneDescriptionChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ZoneColor", DbType = "NVarChar(100)")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 4)]
        public string ZoneColor
        {
            get
            {
                return this._ZoneColor;
            }
            set
            {
                if ((this._ZoneColor != value))
                {
                    this.OnZoneColorChanging(value);
                    this.SendPropertyChanging();
                    this._ZoneColor = value;
                    this.SendPropertyChanged("ZoneColor");
                    this.OnZoneColorChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ZoneRadius", DbType = "Float")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 5)]
        public System.Nullable<double> ZoneRadius
        {
            get
            {
                return this._ZoneRadius;
            }
            set
            {
                if ((this._ZoneRadius != value))
                {
                    this.OnZoneRadiusChanging(value);
                    this.SendPropertyChanging();
                    this._ZoneRadius = value;
                    this.SendPropertyChanged("ZoneRadius");
                    this.OnZoneRadiusChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Account_ID", DbType = "Int")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 6)]
        public System.Nullable<int> Account_ID
        {
            get
            {
                return this._Account_ID;
            }
            set
            {
                if ((this._Account_ID != value))
                {
                    this.OnAccount_IDChanging(value);
                    this.SendPropertyChanging();
                    this._Account_ID = value;
                    this.SendPropertyChanged("Account_ID");
                    this.OnAccount_IDChanged();
                }
            }
        }

        /// <summary>
        /// AutoSync.Always makes LINQ to SQL read this column back after every insert and update,
        /// so a value set here is replaced by the stored value once changes are submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateTimeLastModified", AutoSync = AutoSync.Always, DbType = "DateTime")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 7)]
        public System.Nullable<System.DateTime> DateTimeLastModified
        {
            get
            {
                return this._DateTimeLastModified;
            }
            set
            {
                if ((this._DateTimeLastModified != value))
                {
                    this.OnDateTimeLastModifiedChanging(value);
                    this.SendPropertyChanging();
                    this._DateTimeLastModified = value;
                    this.SendPropertyChanged("DateTimeLastModified");
                    this.OnDateTimeLastModifiedChanged();
                }
            }
        }

        /// <summary>
        /// Same read-back rule as DateTimeLastModified: a creation time set on a new zone is
        /// overwritten by the database value after submit.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateTimeCreated", AutoSync = AutoSync.Always, DbType = "DateTime")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 8)]
        public System.Nullable<System.DateTime> DateTimeCreated
        {
            get
            {
                return this._DateTimeCreated;
            }
            set
            {
                if ((this._DateTimeCreated != value))
                {
                    this.OnDateTimeCreatedChanging(value);
                    this.SendPropertyChanging();
                    this._DateTimeCreated = value;
                    this.SendPropertyChanged("DateTimeCreated");
                    this.OnDateTimeCreatedChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Deleted", DbType = "Bit")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 9)]
        public System.Nullable<bool> Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                if ((this._Deleted != value))
                {
                    this.OnDeletedChanging(value);
                    this.SendPropertyChanging();
                    this._Deleted = value;
                    this.SendPropertyChanged("Deleted");
                    this.OnDeletedChanged();
                }
            }
        }

        /// <summary>
        /// EmitDefaultValue = false omits the member whenever the getter returns null, which the
        /// serializing flag arranges for an unloaded set.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Zone_ZonePoint", Storage = "_ZonePoints", ThisKey = "ID", OtherKey = "ZoneID")]
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public EntitySet<ZonePoint> ZonePoints
        {
            get
            {
                // During serialization an unloaded set yields null instead of being enumerated, so
                // writing a zone does not start a deferred query for its points. Outside
                // serialization the set itself is returned and may load when used.
                if (serializing && !this._ZonePoints.HasLoadedOrAssignedValues)
                    return null;
                return this._ZonePoints;
            }
            set
            {
                // Assign replaces the set's contents with the given items, and the attach and
                // detach callbacks run for each item added or removed. During deserialization this
                // copies the incoming points into the set that Initialize built.
                this._ZonePoints.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the shared nameless args, so listeners learn only that the zone is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs when a point enters ZonePoints: the zone raises PropertyChanging first, then the
        /// point's Zone property is set to this zone.
        /// </summary>
        private void attach_ZonePoints(ZonePoint entity)
        {
            this.SendPropertyChanging();
            entity.Zone = this;
        }

        /// <summary>
        /// Runs when a point leaves the set: after the zone's PropertyChanging notice, the point's
        /// Zone is set to null.
        /// </summary>
        private void detach_ZonePoints(ZonePoint entity)
        {
            this.SendPropertyChanging();
            entity.Zone = null;
        }

        private void Initialize()
        {
            // Both callbacks are bound to this instance. Without this set, the ZonePoints setter
            // would have nothing to assign into.
            this._ZonePoints = new EntitySet<ZonePoint>(new Action<ZonePoint>(this.attach_ZonePoints), new Action<ZonePoint>(this.detach_ZonePoints));
            OnCreated();
        }

        /// <summary>
        /// The serializer skips constructors and runs this callback before reading any member, so
        /// the set exists before ZonePoints is assigned.
        /// </summary>
        [OnDeserializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }

        /// <summary>
        /// Raises the flag so ZonePoints hides an unloaded set while this object is being written.
        /// </summary>
        [OnSerializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnSerializing(StreamingContext context)
        {
            this.serializing = true;
        }

        /// <summary>
        /// Lowers the flag once writing ends, so ZonePoints returns the live set again.
        /// </summary>
        [OnSerialized]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnSerialized(StreamingContext context)
        {
            this.serializing = false;
        }
    }
}
