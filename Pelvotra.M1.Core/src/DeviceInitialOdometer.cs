/*
 * Maps dbo.DeviceInitialOdometer: the odometer value a device starts counting from.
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
	/// Row of dbo.DeviceInitialOdometer, tied to one device by a required key. Setters notify only
	/// on a real change, and Device keeps Device_ID and the device's DeviceInitialOdometers in
	/// step.
	/// </summary>
	[DataContract, Table(Name = "dbo.DeviceInitialOdometer")]
	public class DeviceInitialOdometer : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// Primary key, named InitialOdoID here. It is an identity value generated at insert and
		/// copied back by AutoSync.OnInsert.
		/// </summary>
		private int _InitialOdoID;

		private int _Device_ID;

		/// <summary>
		/// Nullable float: a row may exist without an odometer value.
		/// </summary>
		private System.Nullable<double> _OdoValue;

		private System.Nullable<System.DateTime> _DateTime_Effective;

		private EntityRef<Device> _Device;

		#endregion

		public DeviceInitialOdometer()
		{
			Initialize();
		}

		[Column(Storage="_InitialOdoID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[DataMember(Order=1)]
		public int InitialOdoID
		{
			get
			{
				return this._InitialOdoID;
			}
			set
			{
				if ((this._InitialOdoID != value))
				{
					this.SendPropertyChanging();
					this._InitialOdoID = value;
					this.SendPropertyChanged("InitialOdoID");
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
					// Direct key changes are refused once the Device reference is loaded or
					// assigned, since the two would disagree.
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

		[Column(Storage="_OdoValue", DbType="Float")]
		[DataMember(Order=3)]
		public System.Nullable<double> OdoValue
		{
			get
			{
				return this._OdoValue;
			}
			set
			{
				if ((this._OdoValue != value))
				{
					this.SendPropertyChanging();
					this._OdoValue = value;
					this.SendPropertyChanged("OdoValue");
				}
			}
		}

		[Column(Storage="_DateTime_Effective", DbType="DateTime")]
		[DataMember(Order=4)]
		public System.Nullable<System.DateTime> DateTime_Effective
		{
			get
			{
				return this._DateTime_Effective;
			}
			set
			{
				if ((this._DateTime_Effective != value))
				{
					this.SendPropertyChanging();
					this._DateTime_Effective = value;
					this.SendPropertyChanged("DateTime_Effective");
				}
			}
		}

		[Association(Name="Device_DeviceInitialOdometer", Storage="_Device", ThisKey="Device_ID", OtherKey="ID", IsForeignKey=true)]
		public Device Device
		{
			get
			{
				return this._Device.Entity;
			}
			set
			{
				Device previousValue = this._Device.Entity;
				// Skips work when the same device is assigned again, unless nothing has been
				// loaded or assigned yet.
				if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared before Remove, so a call back into this setter with null ends at
						// the guard above.
						this._Device.Entity = null;
						previousValue.DeviceInitialOdometers.Remove(this);
					}
					this._Device.Entity = value;
					if ((value != null))
					{
						value.DeviceInitialOdometers.Add(this);
						// Written to the field to avoid the throwing Device_ID setter. For
						// example, a device with ID 12 gives Device_ID 12 and puts this row in
						// that device's DeviceInitialOdometers.
						this._Device_ID = value.ID;
					}
					else
					{
						// Clearing Device sets the key to 0, because the column cannot hold null.
						this._Device_ID = default(int);
					}
					this.SendPropertyChanged("Device");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared, name-less arguments: the changing event does not say which member changes.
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
			// An empty reference with nothing loaded or assigned. It is called again on
			// deserializing because constructors are skipped.
			this._Device = default(EntityRef<Device>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
