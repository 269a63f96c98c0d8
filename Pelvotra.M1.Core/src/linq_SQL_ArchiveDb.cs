/*
 * Maps the ZonePoints and RL_Modem_Device tables to entity classes that both LINQ to SQL and
 * DataContractSerializer can handle. Each column setter does nothing when the value is unchanged.
 * Otherwise it raises PropertyChanging, writes the field, then raises PropertyChanged, and that is
 * how the data context's change tracker sees edits. DataMember Order fixes the serialized member
 * order. OnDeserializing runs Initialize because deserialization skips constructors. ZonePoint
 * also keeps its Zone reference and ZoneID foreign key consistent with each other.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;



namespace Pelvotra.M1.Core
{
	/// <summary>
	/// Each row is one point tied to a zone through ZoneID, which the Zone_ZonePoint association
	/// links to Zone.ID.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ZonePoints")]
    [DataContract]
	public class ZonePoint : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every changing notification, so
		/// no arguments object is allocated per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _ZoneID;
		
		private System.Nullable<double> _Latitude;
		
		private System.Nullable<double> _Longitude;
		
		private System.Nullable<int> _ZIndex;
		
		private System.Nullable<System.DateTime> _DateTimeLastModified;
		
		private System.Nullable<System.DateTime> _DateTimeCreated;
		
		/// <summary>
		/// Not a DataMember, so a serialized ZonePoint carries ZoneID but not the related Zone
		/// object.
		/// </summary>
		private EntityRef<Zone> _Zone;
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		public ZonePoint()
		{
			this.Initialize();
		}
		
		/// <summary>
		/// IsDbGenerated with AutoSync.OnInsert means the database assigns the ID and the value is
		/// read back into the entity after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        [DataMember(Order = 1)]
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
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZoneID", DbType="Int")]
		[DataMember(Order = 2)]
		public System.Nullable<int> ZoneID
		{
			get
			{
				return this._ZoneID;
			}
			set
			{
				if ((this._ZoneID != value))
				{
					// Once the Zone reference is loaded or assigned, changing the foreign key
					// directly throws, so the zone must be changed through the Zone property.
					if (this._Zone.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ZoneID = value;
					this.SendPropertyChanged("ZoneID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Latitude", DbType="Float")]
		[DataMember(Order = 3)]
		public System.Nullable<double> Latitude
		{
			get
			{
				return this._Latitude;
			}
			set
			{
				// The lifted != on nullable values counts null against a number as a change, so
				// going from null to 0.0 still raises both events.
				if ((this._Latitude != value))
				{
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Longitude", DbType="Float")]
        [DataMember(Order = 4)]
		public System.Nullable<double> Longitude
		{
			get
			{
				return this._Longitude;
			}
			set
			{
				if ((this._Longitude != value))
				{
					this.SendPropertyChanging();
					this._Longitude = value;
					this.SendPropertyChanged("Longitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZIndex", DbType="Int")]
        [DataMember(Order = 5)]
		public System.Nullable<int> ZIndex
		{
			get
			{
				return this._ZIndex;
			}
			set
			{
				if ((this._ZIndex != value))
				{
					this.SendPropertyChanging();
					this._ZIndex = value;
					this.SendPropertyChanged("ZIndex");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTimeLastModified", DbType="DateTime")]
        [DataMember(Order = 6)]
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
					this.SendPropertyChanging();
					this._DateTimeLastModified = value;
					this.SendPropertyChanged("DateTimeLastModified");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTimeCreated", DbType="DateTime")]
        [DataMember(Order = 7)]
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
					this.SendPropertyChanging();
					this._DateTimeCreated = value;
					this.SendPropertyChanged("DateTimeCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Zone_ZonePoint", Storage="_Zone", ThisKey="ZoneID", OtherKey="ID", IsForeignKey=true)]
		public Zone Zone
		{
			get
			{
				return this._Zone.Entity;
			}
			set
			{
				Zone previousValue = this._Zone.Entity;
				// The setter also runs when the reference was never loaded or assigned, so an
				// unloaded reference gets marked assigned even when the value equals the current
				// one.
				if (((previousValue != value) 
							|| (this._Zone.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared first, so the point no longer points to the old
						// zone while it is removed from that zone's ZonePoints.
						this._Zone.Entity = null;
						previousValue.ZonePoints.Remove(this);
					}
					this._Zone.Entity = value;
					if ((value != null))
					{
						value.ZonePoints.Add(this);
						// Writes the field directly because the ZoneID setter would throw now that
						// the reference holds a value. Setting Zone to a zone with ID 7, then to
						// one with ID 9, leaves the point only in the second zone's collection,
						// with ZoneID 9.
						this._ZoneID = value.ID;
					}
					else
					{
						// Clearing the zone also clears the foreign key to null.
						this._ZoneID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Zone");
				}
			}
		}
		
		/// <summary>
		/// Raised before the field is written, so a listener such as the change tracker can still
		/// read the original value.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, this names the property that changed and allocates new
		/// arguments on each call.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void Initialize()
		{
			// Resets the reference to an empty, unloaded EntityRef, which is the state both
			// construction and deserialization start from.
			this._Zone = default(EntityRef<Zone>);
		}

        // Required in .NET 4.0 to not close and exceptions because of Database attributes in constructor (Zone)
        [EditorBrowsable(EditorBrowsableState.Never), OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer does not call the constructor, so this hook is the only point
            // where the Zone reference is reset before the members are read.
            this.Initialize();
        }
	}
	
	
	/// <summary>
	/// Each row links a Device_ID to an IMEI with an IsCurrent flag. The class has no association,
	/// so unlike ZonePoint.ZoneID, Device_ID can be changed freely.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RL_Modem_Device")]
    [DataContract]
	public class RL_Modem_Device : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _Device_ID;
		
		private string _IMEI;
		
		private System.Nullable<bool> _IsCurrent;
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		public RL_Modem_Device()
		{
			this.Initialize();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        [DataMember(Order = 1)]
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
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Device_ID", DbType="Int")]
        [DataMember(Order = 2)]
		public System.Nullable<int> Device_ID
		{
			get
			{
				return this._Device_ID;
			}
			set
			{
				if ((this._Device_ID != value))
				{
					this.SendPropertyChanging();
					this._Device_ID = value;
					this.SendPropertyChanged("Device_ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IMEI", DbType="NVarChar(50)")]
        [DataMember(Order = 3)]
		public string IMEI
		{
			get
			{
				return this._IMEI;
			}
			set
			{
				// String != compares by value, so assigning an equal string raises no events.
				if ((this._IMEI != value))
				{
					this.SendPropertyChanging();
					this._IMEI = value;
					this.SendPropertyChanged("IMEI");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsCurrent", DbType="Bit")]
        [DataMember(Order = 4)]
		public System.Nullable<bool> IsCurrent
		{
			get
			{
				return this._IsCurrent;
			}
			set
			{
				if ((this._IsCurrent != value))
				{
					this.SendPropertyChanging();
					this._IsCurrent = value;
					this.SendPropertyChanged("IsCurrent");
				}
			}
		}
		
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
        /// There is no entity reference to reset here, so both the constructor and the
        /// deserialization hook run an empty method.
        /// </summary>
        private void Initialize()
		{
        }

        // Required in .NET 4.0 to not close and exceptions because of Database attributes in constructor
        [EditorBrowsable(EditorBrowsableState.Never), OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }
	}
}
#pragma warning restore 1591
