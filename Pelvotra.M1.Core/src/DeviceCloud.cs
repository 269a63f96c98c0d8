/*
 * Maps dbo.DeviceCloud: a cloud identifier registered for a device.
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
	/// Row of dbo.DeviceCloud, with the same change notification as the calibration row. Its device
	/// key is nullable, so a row can exist with no device.
	/// </summary>
	[DataContract, Table(Name = "dbo.DeviceCloud")]
	public class DeviceCloud : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _Device_Id;

		private string _Cloud_Id;

		private System.Nullable<System.DateTime> _DateCreated;

		private System.Nullable<int> _Flag;

		private EntityRef<Device> _Device;

		#endregion

		public DeviceCloud()
		{
			Initialize();
		}

		/// <summary>
		/// Identity column: it stays 0 on a new row until insert, when the generated value is
		/// copied back.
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

		[Column(Storage="_Device_Id", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Device_Id
		{
			get
			{
				return this._Device_Id;
			}
			set
			{
				// Nullable comparison: null against null counts as equal and raises nothing, while
				// null against 5 counts as a change.
				if ((this._Device_Id != value))
				{
					// After Device has been loaded or assigned, the key can only change through
					// Device; a direct change throws.
					if (this._Device.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Device_Id = value;
					this.SendPropertyChanged("Device_Id");
				}
			}
		}

		[Column(Storage="_Cloud_Id", DbType="NVarChar(200)")]
		[DataMember(Order=3)]
		public string Cloud_Id
		{
			get
			{
				return this._Cloud_Id;
			}
			set
			{
				if ((this._Cloud_Id != value))
				{
					this.SendPropertyChanging();
					this._Cloud_Id = value;
					this.SendPropertyChanged("Cloud_Id");
				}
			}
		}

		[Column(Storage="_DateCreated", DbType="DateTime")]
		[DataMember(Order=4)]
		public System.Nullable<System.DateTime> DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}

		[Column(Storage="_Flag", DbType="Int")]
		[DataMember(Order=5)]
		public System.Nullable<int> Flag
		{
			get
			{
				return this._Flag;
			}
			set
			{
				if ((this._Flag != value))
				{
					this.SendPropertyChanging();
					this._Flag = value;
					this.SendPropertyChanged("Flag");
				}
			}
		}

		[Association(Name="Device_DeviceCloud", Storage="_Device", ThisKey="Device_Id", OtherKey="ID", IsForeignKey=true)]
		public Device Device
		{
			get
			{
				return this._Device.Entity;
			}
			set
			{
				Device previousValue = this._Device.Entity;
				// Also runs when nothing has been loaded or assigned yet, so the first assignment,
				// even of null, always takes effect.
				if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared first, so a call back into this setter triggered by Remove finds
						// previousValue equal to null and returns without work.
						this._Device.Entity = null;
						previousValue.DeviceClouds.Remove(this);
					}
					this._Device.Entity = value;
					if ((value != null))
					{
						value.DeviceClouds.Add(this);
						// Set on the field, because the Device_Id setter would throw once the
						// reference is assigned. For example, a device with ID 7 leaves Device_Id
						// at 7.
						this._Device_Id = value.ID;
					}
					else
					{
						// Clearing Device stores null here, not 0, which matches the nullable Int
						// column.
						this._Device_Id = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("Device");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared, name-less arguments: listeners learn only that this entity is about to change.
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
			// Also called on deserializing, because constructors are skipped there.
			this._Device = default(EntityRef<Device>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
