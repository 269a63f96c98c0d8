/*
 * Maps dbo.DeviceDriver: a driver identified by a device (driver ID and name); LocationReport.DriverID holds its ID.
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
	/// Row of dbo.DeviceDriver and the parent side of its link to LocationReport. The
	/// LocationReports set is built with callbacks that set or clear each report's DeviceDriver as
	/// reports enter or leave it. A serializing flag, set and cleared by the serialization hooks,
	/// keeps an unloaded set out of serialized output.
	/// </summary>
	[DataContract, Table(Name = "dbo.DeviceDriver")]
	public class DeviceDriver : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private string _DriverID;

		private string _DriverName;

		private EntitySet<LocationReport> _LocationReports;

		/// <summary>
		/// True only between OnSerializing and OnSerialized.
		/// </summary>
		private bool serializing;
		#endregion

		public DeviceDriver()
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

		[Column(Storage="_DriverID", DbType="NVarChar(100)")]
		[DataMember(Order=2)]
		public string DriverID
		{
			get
			{
				return this._DriverID;
			}
			set
			{
				if ((this._DriverID != value))
				{
					this.SendPropertyChanging();
					this._DriverID = value;
					this.SendPropertyChanged("DriverID");
				}
			}
		}

		[Column(Storage="_DriverName", DbType="NVarChar(200)")]
		[DataMember(Order=3)]
		public string DriverName
		{
			get
			{
				return this._DriverName;
			}
			set
			{
				if ((this._DriverName != value))
				{
					this.SendPropertyChanging();
					this._DriverName = value;
					this.SendPropertyChanged("DriverName");
				}
			}
		}

		/// <summary>
		/// Joins this row's numeric ID to LocationReport.DriverID; the DriverID text column on this
		/// class plays no part in the join.
		/// </summary>
		[Association(Name="DeviceDriver_LocationReport", Storage="_LocationReports", ThisKey="ID", OtherKey="DriverID")]
		[DataMember(Order=4, EmitDefaultValue=false)]
		public EntitySet<LocationReport> LocationReports
		{
			get
			{
				// While serializing, a set that was never loaded returns null. With
				// EmitDefaultValue=false the member is then left out, instead of the serializer
				// enumerating the set and loading every report.
				if (serializing && !this._LocationReports.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._LocationReports;
			}
			set
			{
				// Assign replaces the set's contents. Each report removed passes through
				// detach_LocationReports, and each report added passes through
				// attach_LocationReports.
				this._LocationReports.Assign(value);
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

		private void attach_LocationReports(LocationReport entity)
		{
			// The driver is marked as changing before the report's back reference is set, so a
			// tracking DataContext sees the change on both sides.
			this.SendPropertyChanging();
			entity.DeviceDriver = this;
		}

		private void detach_LocationReports(LocationReport entity)
		{
			this.SendPropertyChanging();
			entity.DeviceDriver = null;
		}

		private void Initialize()
		{
			// Must be rebuilt here and not only in the constructor: deserialization skips
			// constructors, so without this call the set would be null afterwards.
			this._LocationReports = new EntitySet<LocationReport>(new Action<LocationReport>(this.attach_LocationReports), new Action<LocationReport>(this.detach_LocationReports));
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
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
