/*
 * Maps dbo.Device_Group: a named group of devices; Device.Group_ID holds its ID.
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
	/// Holds one row of dbo.Device_Group as a LINQ to SQL entity and data contract, together with
	/// the devices whose Group_ID points at it. Devices is an EntitySet built in Initialize with
	/// attach_Devices and detach_Devices as callbacks. Adding a device to the set therefore points
	/// that device's Device_Group at this group, and removing it clears that link. The serializing
	/// flag is set between OnSerializing and OnSerialized, and it lets the Devices getter hide a
	/// set that was never loaded.
	/// </summary>
	[DataContract, Table(Name = "dbo.Device_Group")]
	public class Device_Group : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private string _Name;

		private string _Description;

		private string _IconFile;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		private System.Nullable<System.DateTime> _DateTimeLastModified;

		private EntitySet<Device> _Devices;

		/// <summary>
		/// True only while a serializer is writing this object; the Devices getter reads it.
		/// </summary>
		private bool serializing;
		#endregion

		public Device_Group()
		{
			Initialize();
		}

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

		[Column(Storage="_Name", DbType="NVarChar(100)")]
		[DataMember(Order=2)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				// String != compares by value and is case-sensitive: "North" written over "north"
				// is a change, while an equal string in a new instance is not.
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Description", DbType="NVarChar(500)")]
		[DataMember(Order=3)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		[Column(Storage="_IconFile", DbType="NVarChar(50)")]
		[DataMember(Order=4)]
		public string IconFile
		{
			get
			{
				return this._IconFile;
			}
			set
			{
				if ((this._IconFile != value))
				{
					this.SendPropertyChanging();
					this._IconFile = value;
					this.SendPropertyChanged("IconFile");
				}
			}
		}

		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember(Order=5)]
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
					this.SendPropertyChanging();
					this._Account_ID = value;
					this.SendPropertyChanged("Account_ID");
				}
			}
		}

		[Column(Storage="_DateTimeCreated", DbType="DateTime")]
		[DataMember(Order=6)]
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

		[Column(Storage="_DateTimeLastModified", DbType="DateTime")]
		[DataMember(Order=7)]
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

		[Association(Name="Device_Group_Device", Storage="_Devices", ThisKey="ID", OtherKey="Group_ID")]
		[DataMember(Order=8, EmitDefaultValue=false)]
		public EntitySet<Device> Devices
		{
			get
			{
				// While serializing, a set that was never loaded is returned as null, and
				// EmitDefaultValue=false then leaves it out of the output. Writing a group
				// therefore neither loads nor writes its devices. Outside serialization, the
				// EntitySet itself is returned.
				if (serializing && !this._Devices.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._Devices;
			}
			set
			{
				// Assign copies value's items into the existing EntitySet instead of replacing the
				// field, so the attach and detach callbacks set up in Initialize stay in place.
				this._Devices.Assign(value);
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// call, so listeners learn that the entity is about to change but not which member.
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

		private void attach_Devices(Device entity)
		{
			// The group's own PropertyChanging fires first, and only then is the device's
			// Device_Group pointed at this group.
			this.SendPropertyChanging();
			entity.Device_Group = this;
		}

		private void detach_Devices(Device entity)
		{
			this.SendPropertyChanging();
			entity.Device_Group = null;
		}

		private void Initialize()
		{
			// Every path that creates the object must build the set with its two callbacks before
			// Devices is used, which is why both the constructor and OnDeserializing call this.
			this._Devices = new EntitySet<Device>(new Action<Device>(this.attach_Devices), new Action<Device>(this.detach_Devices));
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			// The serializer skips the constructor, so without this call _Devices would hold no
			// set and both the Devices getter and its setter would fail.
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			this.serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			this.serializing = false;
		}
	}
}
