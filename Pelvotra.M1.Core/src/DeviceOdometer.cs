/*
 * Maps dbo.DeviceOdometer: an odometer reading of a device at a time.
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
	/// Holds one row of dbo.DeviceOdometer as a LINQ to SQL entity that is also a data contract.
	/// Each column setter compares the new value with the old, raises PropertyChanging, writes the
	/// field and raises PropertyChanged. A change tracker listening on PropertyChanging can
	/// therefore copy the row before it changes. The link to its Device lives in _Device, and
	/// setting Device keeps Device_ID and the device's DeviceOdometers collection in step.
	/// Device_ID itself is locked once that link is loaded or assigned, and Initialize resets the
	/// link both on construction and before deserialization.
	/// </summary>
	[DataContract, Table(Name = "dbo.DeviceOdometer")]
	public class DeviceOdometer : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private int _Device_ID;

		private System.Nullable<System.DateTime> _DateTime;

		private System.Nullable<double> _OdometerValue;

		private System.Nullable<double> _FixOdometerValue;

		private System.Nullable<int> _InitialOdoReference;

		private EntityRef<Device> _Device;

		#endregion

		public DeviceOdometer()
		{
			Initialize();
		}

		/// <summary>
		/// ID comes from the identity column: it stays 0 on a new object, and AutoSync.OnInsert
		/// reads the generated value back into _ID after the insert.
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
					// Once _Device holds a loaded or assigned device, the key can change only
					// through the Device setter. For example, after Device = d, writing any other
					// number here throws ForeignKeyReferenceAlreadyHasValueException.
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

		[Column(Storage="_DateTime", DbType="DateTime")]
		[DataMember(Order=3)]
		public System.Nullable<System.DateTime> DateTime
		{
			get
			{
				return this._DateTime;
			}
			set
			{
				if ((this._DateTime != value))
				{
					this.SendPropertyChanging();
					this._DateTime = value;
					this.SendPropertyChanged("DateTime");
				}
			}
		}

		[Column(Storage="_OdometerValue", DbType="Float")]
		[DataMember(Order=4)]
		public System.Nullable<double> OdometerValue
		{
			get
			{
				return this._OdometerValue;
			}
			set
			{
				// NaN never equals itself in this comparison, so writing NaN over NaN raises both
				// events every time, and writing 0 over null counts as a change.
				if ((this._OdometerValue != value))
				{
					this.SendPropertyChanging();
					this._OdometerValue = value;
					this.SendPropertyChanged("OdometerValue");
				}
			}
		}

		[Column(Storage="_FixOdometerValue", DbType="Float")]
		[DataMember(Order=5)]
		public System.Nullable<double> FixOdometerValue
		{
			get
			{
				return this._FixOdometerValue;
			}
			set
			{
				if ((this._FixOdometerValue != value))
				{
					this.SendPropertyChanging();
					this._FixOdometerValue = value;
					this.SendPropertyChanged("FixOdometerValue");
				}
			}
		}

		[Column(Storage="_InitialOdoReference", DbType="Int")]
		[DataMember(Order=6)]
		public System.Nullable<int> InitialOdoReference
		{
			get
			{
				return this._InitialOdoReference;
			}
			set
			{
				if ((this._InitialOdoReference != value))
				{
					this.SendPropertyChanging();
					this._InitialOdoReference = value;
					this.SendPropertyChanged("InitialOdoReference");
				}
			}
		}

		[Association(Name="Device_DeviceOdometer", Storage="_Device", ThisKey="Device_ID", OtherKey="ID", IsForeignKey=true)]
		public Device Device
		{
			get
			{
				return this._Device.Entity;
			}
			set
			{
				Device previousValue = this._Device.Entity;
				// The second test lets the first assignment run even when the value matches. On a
				// new reading, Device = null still marks the reference as assigned and sets
				// Device_ID to 0, and from then on the Device_ID setter refuses other values.
				if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. If the collection's removal
						// callback sets Device back to null, the re-entrant call then finds null
						// on both sides with the reference assigned, and does nothing.
						this._Device.Entity = null;
						previousValue.DeviceOdometers.Remove(this);
					}
					this._Device.Entity = value;
					if ((value != null))
					{
						value.DeviceOdometers.Add(this);
						// Written straight to the field, so the lock in the Device_ID setter is
						// bypassed and only the Device notification is raised; the device's ID is
						// copied as it stands at this moment.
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
			this._Device = default(EntityRef<Device>);
		}

		/// <summary>
		/// DataContractSerializer creates the object without running its constructor, so this hook
		/// runs Initialize before the members are read in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
