/*
 * Maps dbo.DeviceAnalogFuelSetup: the analog fuel sensor calibration of a device.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Pelvotra.M1.Core
{
	/// <summary>
	/// Row of dbo.DeviceAnalogFuelSetup mapped by LINQ to SQL attributes. Each column setter does
	/// nothing when the value is unchanged; otherwise it raises PropertyChanging before writing its
	/// field and PropertyChanged after, so a tracking DataContext can record the row as modified.
	/// The Device property keeps Device_ID and the device's DeviceAnalogFuelSetups collection in
	/// step.
	/// </summary>
	[DataContract, Table(Name = "dbo.DeviceAnalogFuelSetup")]
	public class DeviceAnalogFuelSetup : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private int _Device_ID;

		private System.DateTime _DateTimeCreated;

		private System.DateTime _DateTimeModified;

		private string _AnalogRange;

		private string _MinVoltage;

		private string _MaxVoltage;

		private string _MaxFuelRange;

		private string _MinFuelRange;

		private string _FuelUnit;

		private EntityRef<Device> _Device;

		#endregion

		public DeviceAnalogFuelSetup()
		{
			Initialize();
		}

		/// <summary>
		/// Database-generated identity: a new row holds 0 here until insert, when AutoSync.OnInsert
		/// copies the generated key back into _ID.
		/// </summary>
		[Column(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[DataMember(Order=1)]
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

		[Column(Storage="_Device_ID", DbType="Int NOT NULL")]
		[DataMember(Order=2)]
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
					// Once the Device reference has been loaded or assigned, changing the raw key
					// would put the two out of step, so the change is refused with an exception;
					// set Device instead.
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

		/// <summary>
		/// Required by the table and never filled in by this class. The DateTime default,
		/// DateTime.MinValue, is earlier than an SQL datetime column accepts, so set this before
		/// inserting.
		/// </summary>
		[Column(Storage="_DateTimeCreated", DbType="DateTime NOT NULL")]
		[DataMember(Order=3)]
		public System.DateTime DateTimeCreated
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

		[Column(Storage="_DateTimeModified", DbType="DateTime NOT NULL")]
		[DataMember(Order=4)]
		public System.DateTime DateTimeModified
		{
			get
			{
				return this._DateTimeModified;
			}
			set
			{
				if ((this._DateTimeModified != value))
				{
					this.SendPropertyChanging();
					this._DateTimeModified = value;
					this.SendPropertyChanged("DateTimeModified");
				}
			}
		}

		/// <summary>
		/// The calibration values from here on are free text, with no parsing or range check here.
		/// This one has no length limit; the voltage, fuel range and unit fields hold at most 50
		/// characters.
		/// </summary>
		[Column(Storage="_AnalogRange", DbType="NVarChar(MAX)")]
		[DataMember(Order=5)]
		public string AnalogRange
		{
			get
			{
				return this._AnalogRange;
			}
			set
			{
				if ((this._AnalogRange != value))
				{
					this.SendPropertyChanging();
					this._AnalogRange = value;
					this.SendPropertyChanged("AnalogRange");
				}
			}
		}

		[Column(Storage="_MinVoltage", DbType="NVarChar(50)")]
		[DataMember(Order=6)]
		public string MinVoltage
		{
			get
			{
				return this._MinVoltage;
			}
			set
			{
				if ((this._MinVoltage != value))
				{
					this.SendPropertyChanging();
					this._MinVoltage = value;
					this.SendPropertyChanged("MinVoltage");
				}
			}
		}

		[Column(Storage="_MaxVoltage", DbType="NVarChar(50)")]
		[DataMember(Order=7)]
		public string MaxVoltage
		{
			get
			{
				return this._MaxVoltage;
			}
			set
			{
				if ((this._MaxVoltage != value))
				{
					this.SendPropertyChanging();
					this._MaxVoltage = value;
					this.SendPropertyChanged("MaxVoltage");
				}
			}
		}

		[Column(Storage="_MaxFuelRange", DbType="NVarChar(50)")]
		[DataMember(Order=8)]
		public string MaxFuelRange
		{
			get
			{
				return this._MaxFuelRange;
			}
			set
			{
				if ((this._MaxFuelRange != value))
				{
					this.SendPropertyChanging();
					this._MaxFuelRange = value;
					this.SendPropertyChanged("MaxFuelRange");
				}
			}
		}

		[Column(Storage="_MinFuelRange", DbType="NVarChar(50)")]
		[DataMember(Order=9)]
		public string MinFuelRange
		{
			get
			{
				return this._MinFuelRange;
			}
			set
			{
				if ((this._MinFuelRange != value))
				{
					this.SendPropertyChanging();
					this._MinFuelRange = value;
					this.SendPropertyChanged("MinFuelRange");
				}
			}
		}

		[Column(Storage="_FuelUnit", DbType="NVarChar(50)")]
		[DataMember(Order=10)]
		public string FuelUnit
		{
			get
			{
				return this._FuelUnit;
			}
			set
			{
				if ((this._FuelUnit != value))
				{
					this.SendPropertyChanging();
					this._FuelUnit = value;
					this.SendPropertyChanged("FuelUnit");
				}
			}
		}

		/// <summary>
		/// Not a DataMember, so serialization carries only Device_ID and not the device itself.
		/// </summary>
		[Association(Name="Device_DeviceAnalogFuelSetup", Storage="_Device", ThisKey="Device_ID", OtherKey="ID", IsForeignKey=true)]
		public Device Device
		{
			get
			{
				return this._Device.Entity;
			}
			set
			{
				Device previousValue = this._Device.Entity;
				// The second test makes a first assignment of null on a new row still run, which
				// marks the reference as assigned and sets Device_ID to 0.
				if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove, so if removing from the old
						// device's collection leads back into this setter with null, previousValue
						// already equals value and that call does nothing.
						this._Device.Entity = null;
						previousValue.DeviceAnalogFuelSetups.Remove(this);
					}
					this._Device.Entity = value;
					if ((value != null))
					{
						value.DeviceAnalogFuelSetups.Add(this);
						// Written to the field, because the Device_ID setter would throw now that
						// the reference is assigned. For example, assigning a device with ID 42
						// sets Device_ID to 42 and adds this row to that device's
						// DeviceAnalogFuelSetups.
						this._Device_ID = value.ID;
					}
					else
					{
						this._Device_ID = default(int);
					}
					this.SendPropertyChanged("Device");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared instance with an empty property name: the changing event only signals that
		/// the entity is about to change, not which member.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		#endregion

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		private void Initialize()
		{
			// Leaves the reference empty, with nothing loaded or assigned. It is called again
			// before deserialization because DataContractSerializer does not run constructors.
			this._Device = default(EntityRef<Device>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
