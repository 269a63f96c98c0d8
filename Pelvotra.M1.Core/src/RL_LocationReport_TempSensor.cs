/*
 * Maps dbo.RL_LocationReport_TempSensor: one temperature reading (value x100) of a sensor in a LocationReport.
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
	/// Each instance is one row that LINQ to SQL loads, tracks and saves, and that DataContract
	/// serialization can send over the wire. The two change events let a DataContext see edits
	/// without keeping a copy of every row.
	/// </summary>
	[DataContract, Table(Name = "dbo.RL_LocationReport_TempSensor")]
	public class RL_LocationReport_TempSensor : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _SensorID;

		private System.Nullable<double> _SensorValue;

		private System.Nullable<int> _ReportID;

		/// <summary>
		/// Holds the TempSensor row that SensorID points to, once it has been loaded or assigned.
		/// The TempSensor property reads and writes it, and no DataMember is placed on it, so only
		/// the raw key is serialized.
		/// </summary>
		private EntityRef<TempSensor> _TempSensor;

		/// <summary>
		/// Holds the LocationReport row for ReportID in the same way; the LocationReport property
		/// is its only reader and writer.
		/// </summary>
		private EntityRef<LocationReport> _LocationReport;

		#endregion

		public RL_LocationReport_TempSensor()
		{
			// Sets both entity references to empty. OnDeserializing repeats this call, because
			// deserialization skips the constructor.
			Initialize();
		}

		/// <summary>
		/// The key comes from the database identity column, and AutoSync.OnInsert copies the new
		/// value back into _ID after the insert. A new row therefore reads 0 until it is submitted.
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
				// Setting the same value again raises no events. SendPropertyChanging runs before
				// the field changes, so a change tracker sees the object before the edit.
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[Column(Storage="_SensorID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> SensorID
		{
			get
			{
				return this._SensorID;
			}
			set
			{
				if ((this._SensorID != value))
				{
					// Once a TempSensor has been loaded or assigned, changing the raw key throws
					// ForeignKeyReferenceAlreadyHasValueException, so the key and the reference
					// can't disagree. In that case the change has to go through the TempSensor
					// property.
					if (this._TempSensor.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SensorID = value;
					this.SendPropertyChanged("SensorID");
				}
			}
		}

		[Column(Storage="_SensorValue", DbType="Float")]
		[DataMember(Order=3)]
		public System.Nullable<double> SensorValue
		{
			get
			{
				return this._SensorValue;
			}
			set
			{
				// This is a lifted comparison: null against any number counts as a change, and NaN
				// never equals NaN, so assigning NaN raises the events every time.
				if ((this._SensorValue != value))
				{
					this.SendPropertyChanging();
					this._SensorValue = value;
					this.SendPropertyChanged("SensorValue");
				}
			}
		}

		[Column(Storage="_ReportID", DbType="Int")]
		[DataMember(Order=4)]
		public System.Nullable<int> ReportID
		{
			get
			{
				return this._ReportID;
			}
			set
			{
				if ((this._ReportID != value))
				{
					// Follows the same rule as SensorID: once the LocationReport has been loaded
					// or assigned, ReportID can only change through the LocationReport property.
					if (this._LocationReport.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ReportID = value;
					this.SendPropertyChanged("ReportID");
				}
			}
		}

		/// <summary>
		/// SensorID on this row matches TempSensor.ID. The TempSensor side keeps the reverse list
		/// in its RL_LocationReport_TempSensors collection.
		/// </summary>
		[Association(Name="TempSensor_RL_LocationReport_TempSensor", Storage="_TempSensor", ThisKey="SensorID", OtherKey="ID", IsForeignKey=true)]
		public TempSensor TempSensor
		{
			get
			{
				return this._TempSensor.Entity;
			}
			set
			{
				TempSensor previousValue = this._TempSensor.Entity;
				// The second test lets the first assignment through, even of null or of the same
				// object, so that the reference is marked as assigned.
				if (((previousValue != value) 
							|| (this._TempSensor.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Entity is cleared before Remove runs. If the removal calls back into
						// this setter with null, the guard then sees no change and stops.
						this._TempSensor.Entity = null;
						previousValue.RL_LocationReport_TempSensors.Remove(this);
					}
					this._TempSensor.Entity = value;
					if ((value != null))
					{
						// Adds this row to the new sensor's list, so both sides point at each
						// other.
						value.RL_LocationReport_TempSensors.Add(this);
						// Writes the field directly rather than through SensorID, whose setter
						// would now throw because the reference has been assigned. For example,
						// assigning a sensor whose ID is 7 leaves SensorID at 7.
						this._SensorID = value.ID;
					}
					else
					{
						// A null sensor also clears the key, so SensorID becomes null.
						this._SensorID = default(System.Nullable<int>);
					}
					// Only "TempSensor" is announced; the change to SensorID made in this setter
					// raises no event of its own.
					this.SendPropertyChanged("TempSensor");
				}
			}
		}

		/// <summary>
		/// ReportID on this row matches LocationReport.ID, and the report keeps the reverse list in
		/// RL_LocationReport_TempSensors. The setter below detaches, attaches and copies the key in
		/// the same order as TempSensor.
		/// </summary>
		[Association(Name="LocationReport_RL_LocationReport_TempSensor", Storage="_LocationReport", ThisKey="ReportID", OtherKey="ID", IsForeignKey=true)]
		public LocationReport LocationReport
		{
			get
			{
				return this._LocationReport.Entity;
			}
			set
			{
				LocationReport previousValue = this._LocationReport.Entity;
				if (((previousValue != value) 
							|| (this._LocationReport.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._LocationReport.Entity = null;
						previousValue.RL_LocationReport_TempSensors.Remove(this);
					}
					this._LocationReport.Entity = value;
					if ((value != null))
					{
						value.RL_LocationReport_TempSensors.Add(this);
						// The field is written directly for the same reason as in TempSensor: the
						// ReportID setter would throw now that a report is assigned.
						this._ReportID = value.ID;
					}
					else
					{
						this._ReportID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("LocationReport");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared instance with an empty name is reused for every changing notification, so
		/// PropertyChanging never says which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Every setter calls this before it writes its field.
		/// </summary>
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

		/// <summary>
		/// Unlike the changing event, each call makes new event arguments that carry the property
		/// name.
		/// </summary>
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
			// The default EntityRef is empty and unloaded, so HasLoadedOrAssignedValue is false
			// until something is loaded or assigned.
			this._TempSensor = default(EntityRef<TempSensor>);
			this._LocationReport = default(EntityRef<LocationReport>);
		}

		/// <summary>
		/// Runs before the serializer fills the data members. Without it, the EntityRef fields of a
		/// deserialized object would never be set up by Initialize.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
