/*
 * Maps one row of dbo.TripReport to an object that LINQ to SQL can load, track and save, and that
 * DataContractSerializer can exchange. Every column property follows the same guarded setter
 * sequence: it returns early on an unchanged value, otherwise it runs the partial Changing hook,
 * raises PropertyChanging, stores the field, raises PropertyChanged and runs the partial Changed
 * hook. Report_ID and the LocationReport reference describe the same link and are kept in step.
 * The reference setter writes the key field itself, and the key setter refuses changes once the
 * reference is loaded or assigned. Initialize runs both on construction and before
 * deserialization.
 */
namespace Pelvotra.M1.Core
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    
    
    [global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TripReport")]
	public partial class TripReport : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args instance with an empty property name serves every PropertyChanging
		/// raise, so no allocation happens per change; listeners learn only that something is about
		/// to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing field for the identity key; a new object holds 0 here until an insert reads the
		/// generated value back.
		/// </summary>
		private int _ID;
		
		/// <summary>
		/// Foreign key to the parent LocationReport's ID; the reference setter sets it to null when
		/// the parent is cleared.
		/// </summary>
		private System.Nullable<int> _Report_ID;
		
		/// <summary>
		/// Times, bearings and coordinates are kept as the text stored in their NVarChar columns;
		/// nothing in this class parses or checks them.
		/// </summary>
		private string _Start_Time;
		
		private System.Nullable<double> _Start_Distance;
		
		private string _Start_Bearing;
		
		private string _Start_Landmark;
		
		private string _Start_Latitude;
		
		private string _Start_Longitude;
		
		private string _End_Time;
		
		private System.Nullable<double> _End_Distance;
		
		private string _End_Bearing;
		
		private string _End_Landmark;
		
		private string _End_Latitude;
		
		private string _End_Longitude;
		
		private System.Nullable<double> _Avg_Speed;
		
		private System.Nullable<double> _Max_Speed;
		
		private string _Trip_Time;

        private string _Idle_Time;
		
		private System.Nullable<double> _Trip_Distance;
		
		/// <summary>
		/// Deferred reference to the parent report; HasLoadedOrAssignedValue stays false until the
		/// entity is fetched or set, and the Report_ID setter checks exactly that flag.
		/// </summary>
		private EntityRef<LocationReport> _LocationReport;
		
		#region Extensibility Method Definitions
		/// <summary>
		/// Hooks for another partial declaration of this class; calls to any hook left without a
		/// body are removed by the language, so they cost nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(int value);
		partial void OnIDChanged();
		partial void OnReport_IDChanging(System.Nullable<int> value);
		partial void OnReport_IDChanged();
		partial void OnStart_TimeChanging(string value);
		partial void OnStart_TimeChanged();
		partial void OnStart_DistanceChanging(System.Nullable<double> value);
		partial void OnStart_DistanceChanged();
		partial void OnStart_BearingChanging(string value);
		partial void OnStart_BearingChanged();
		partial void OnStart_LandmarkChanging(string value);
		partial void OnStart_LandmarkChanged();
		partial void OnStart_LatitudeChanging(string value);
		partial void OnStart_LatitudeChanged();
		partial void OnStart_LongitudeChanging(string value);
		partial void OnStart_LongitudeChanged();
		partial void OnEnd_TimeChanging(string value);
		partial void OnEnd_TimeChanged();
		partial void OnEnd_DistanceChanging(System.Nullable<double> value);
		partial void OnEnd_DistanceChanged();
		partial void OnEnd_BearingChanging(string value);
		partial void OnEnd_BearingChanged();
		partial void OnEnd_LandmarkChanging(string value);
		partial void OnEnd_LandmarkChanged();
		partial void OnEnd_LatitudeChanging(string value);
		partial void OnEnd_LatitudeChanged();
		partial void OnEnd_LongitudeChanging(string value);
		partial void OnEnd_LongitudeChanged();
		partial void OnAvg_SpeedChanging(System.Nullable<double> value);
		partial void OnAvg_SpeedChanged();
		partial void OnMax_SpeedChanging(System.Nullable<double> value);
		partial void OnMax_SpeedChanged();
		partial void OnTrip_TimeChanging(string value);
		partial void OnTrip_TimeChanged();
		partial void OnIdle_TimeChanging(string value);
		partial void OnIdle_TimeChanged();
		partial void OnTrip_DistanceChanging(System.Nullable<double> value);
		partial void OnTrip_DistanceChanged();
		#endregion

		/// <summary>
		/// Runs the same setup that OnDeserializing uses, so both ways of creating a trip start
		/// with an unloaded parent reference.
		/// </summary>
		public TripReport()
		{
			this.Initialize();
		}

		/// <summary>
		/// When loading rows, LINQ to SQL writes _ID directly through Storage and bypasses this
		/// setter; after an insert, AutoSync.OnInsert reads the identity value back into the field.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=1)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// Equal values return early, so no hooks or events fire and a change tracker never
				// sees an assignment that changes nothing.
				if ((this._ID != value))
				{
					// The Changing hook runs before any notice is raised, so an exception thrown
					// there leaves both the field and the listeners untouched.
					this.OnIDChanging(value);
					// PropertyChanging must come before the field write so that a listening
					// DataContext sees the entity while it still holds the old value.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Report_ID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=2)]
		public System.Nullable<int> Report_ID
		{
			get
			{
				return this._Report_ID;
			}
			set
			{
				if ((this._Report_ID != value))
				{
					// Once the parent reference is loaded or assigned, the key can change only
					// through LocationReport. For example, after trip.LocationReport is set to a
					// report with ID 7, setting Report_ID = 9 throws; before any load or
					// assignment, the same call simply stores 9.
					if (this._LocationReport.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnReport_IDChanging(value);
					this.SendPropertyChanging();
					this._Report_ID = value;
					this.SendPropertyChanged("Report_ID");
					this.OnReport_IDChanged();
				}
			}
		}
		
		/// <summary>
		/// NVarChar(50): the property accepts a longer string, but such a string does not fit the
		/// column when changes are submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Time", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=3)]
		public string Start_Time
		{
			get
			{
				return this._Start_Time;
			}
			set
			{
				if ((this._Start_Time != value))
				{
					this.OnStart_TimeChanging(value);
					this.SendPropertyChanging();
					this._Start_Time = value;
					this.SendPropertyChanged("Start_Time");
					this.OnStart_TimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Distance", DbType="Float")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=4)]
		public System.Nullable<double> Start_Distance
		{
			get
			{
				return this._Start_Distance;
			}
			set
			{
				// Lifted != on nullable doubles treats two nulls as equal, and null versus 0 as
				// different; NaN never equals itself, so assigning NaN always raises the events.
				if ((this._Start_Distance != value))
				{
					this.OnStart_DistanceChanging(value);
					this.SendPropertyChanging();
					this._Start_Distance = value;
					this.SendPropertyChanged("Start_Distance");
					this.OnStart_DistanceChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Bearing", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=5)]
		public string Start_Bearing
		{
			get
			{
				return this._Start_Bearing;
			}
			set
			{
				if ((this._Start_Bearing != value))
				{
					this.OnStart_BearingChanging(value);
					this.SendPropertyChanging();
					this._Start_Bearing = value;
					this.SendPropertyChanged("Start_Bearing");
					this.OnStart_BearingChanged();
				}
			}
		}
		
		/// <summary>
		/// Landmarks get NVarChar(100), twice the width of the other text columns in this table.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Landmark", DbType="NVarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=6)]
		public string Start_Landmark
		{
			get
			{
				return this._Start_Landmark;
			}
			set
			{
				if ((this._Start_Landmark != value))
				{
					this.OnStart_LandmarkChanging(value);
					this.SendPropertyChanging();
					this._Start_Landmark = value;
					this.SendPropertyChanged("Start_Landmark");
					this.OnStart_LandmarkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Latitude", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=7)]
		public string Start_Latitude
		{
			get
			{
				return this._Start_Latitude;
			}
			set
			{
				if ((this._Start_Latitude != value))
				{
					this.OnStart_LatitudeChanging(value);
					this.SendPropertyChanging();
					this._Start_Latitude = value;
					this.SendPropertyChanged("Start_Latitude");
					this.OnStart_LatitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Start_Longitude", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=8)]
		public string Start_Longitude
		{
			get
			{
				return this._Start_Longitude;
			}
			set
			{
				if ((this._Start_Longitude != value))
				{
					this.OnStart_LongitudeChanging(value);
					this.SendPropertyChanging();
					this._Start_Longitude = value;
					this.SendPropertyChanged("Start_Longitude");
					this.OnStart_LongitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Time", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=9)]
		public string End_Time
		{
			get
			{
				return this._End_Time;
			}
			set
			{
				if ((this._End_Time != value))
				{
					this.OnEnd_TimeChanging(value);
					this.SendPropertyChanging();
					this._End_Time = value;
					this.SendPropertyChanged("End_Time");
					this.OnEnd_TimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Distance", DbType="Float")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=10)]
		public System.Nullable<double> End_Distance
		{
			get
			{
				return this._End_Distance;
			}
			set
			{
				if ((this._End_Distance != value))
				{
					this.OnEnd_DistanceChanging(value);
					this.SendPropertyChanging();
					this._End_Distance = value;
					this.SendPropertyChanged("End_Distance");
					this.OnEnd_DistanceChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Bearing", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=11)]
		public string End_Bearing
		{
			get
			{
				return this._End_Bearing;
			}
			set
			{
				if ((this._End_Bearing != value))
				{
					this.OnEnd_BearingChanging(value);
					this.SendPropertyChanging();
					this._End_Bearing = value;
					this.SendPropertyChanged("End_Bearing");
					this.OnEnd_BearingChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Landmark", DbType="NVarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=12)]
		public string End_Landmark
		{
			get
			{
				return this._End_Landmark;
			}
			set
			{
				if ((this._End_Landmark != value))
				{
					this.OnEnd_LandmarkChanging(value);
					this.SendPropertyChanging();
					this._End_Landmark = value;
					this.SendPropertyChanged("End_Landmark");
					this.OnEnd_LandmarkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Latitude", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=13)]
		public string End_Latitude
		{
			get
			{
				return this._End_Latitude;
			}
			set
			{
				if ((this._End_Latitude != value))
				{
					this.OnEnd_LatitudeChanging(value);
					this.SendPropertyChanging();
					this._End_Latitude = value;
					this.SendPropertyChanged("End_Latitude");
					this.OnEnd_LatitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_End_Longitude", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=14)]
		public string End_Longitude
		{
			get
			{
				return this._End_Longitude;
			}
			set
			{
				if ((this._End_Longitude != value))
				{
					this.OnEnd_LongitudeChanging(value);
					this.SendPropertyChanging();
					this._End_Longitude = value;
					this.SendPropertyChanged("End_Longitude");
					this.OnEnd_LongitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Avg_Speed", DbType="Float")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=15)]
		public System.Nullable<double> Avg_Speed
		{
			get
			{
				return this._Avg_Speed;
			}
			set
			{
				if ((this._Avg_Speed != value))
				{
					this.OnAvg_SpeedChanging(value);
					this.SendPropertyChanging();
					this._Avg_Speed = value;
					this.SendPropertyChanged("Avg_Speed");
					this.OnAvg_SpeedChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Max_Speed", DbType="Float")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=16)]
		public System.Nullable<double> Max_Speed
		{
			get
			{
				return this._Max_Speed;
			}
			set
			{
				if ((this._Max_Speed != value))
				{
					this.OnMax_SpeedChanging(value);
					this.SendPropertyChanging();
					this._Max_Speed = value;
					this.SendPropertyChanged("Max_Speed");
					this.OnMax_SpeedChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Trip_Time", DbType="NVarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=17)]
		public string Trip_Time
		{
			get
			{
				return this._Trip_Time;
			}
			set
			{
				if ((this._Trip_Time != value))
				{
					this.OnTrip_TimeChanging(value);
					this.SendPropertyChanging();
					this._Trip_Time = value;
					this.SendPropertyChanged("Trip_Time");
					this.OnTrip_TimeChanged();
				}
			}
		}

        /// <summary>
        /// Order 18 places Idle_Time between Trip_Time (17) and Trip_Distance (19) in the
        /// serialized element sequence.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Idle_Time", DbType = "NVarChar(50)")]
        [global::System.Runtime.Serialization.DataMemberAttribute(Order = 18)]
        public string Idle_Time
        {
            get
            {
                return this._Idle_Time;
            }
            set
            {
                if ((this._Idle_Time != value))
                {
                    this.OnIdle_TimeChanging(value);
                    this.SendPropertyChanging();
                    this._Idle_Time = value;
                    this.SendPropertyChanged("Idle_Time");
                    this.OnIdle_TimeChanged();
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Trip_Distance", DbType="Float")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=19)]
		public System.Nullable<double> Trip_Distance
		{
			get
			{
				return this._Trip_Distance;
			}
			set
			{
				if ((this._Trip_Distance != value))
				{
					this.OnTrip_DistanceChanging(value);
					this.SendPropertyChanging();
					this._Trip_Distance = value;
					this.SendPropertyChanged("Trip_Distance");
					this.OnTrip_DistanceChanged();
				}
			}
		}

        /// <summary>
        /// This property carries no DataMember, so a serialized trip carries only Report_ID and
        /// arrives with an unloaded reference.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="LocationReport_TripReport", Storage="_LocationReport", ThisKey="Report_ID", OtherKey="ID", IsForeignKey=true)]
		public LocationReport LocationReport
		{
			get
			{
				return this._LocationReport.Entity;
			}
			set
			{
				LocationReport previousValue = this._LocationReport.Entity;
				// The write also proceeds when nothing has been loaded or assigned yet, so even a
				// first assignment of null marks the reference as assigned and from then on blocks
				// the Report_ID setter.
				if (((previousValue != value) 
							|| (this._LocationReport.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old parent's collection is touched.
						// A call back into this setter with null then finds previousValue already
						// null and the reference assigned, and does nothing.
						this._LocationReport.Entity = null;
						previousValue.TripReports.Remove(this);
					}
					this._LocationReport.Entity = value;
					if ((value != null))
					{
						// The reference is stored before the trip is added to the new parent, so a
						// call back with the same value matches previousValue and stops.
						value.TripReports.Add(this);
						// The key goes straight to the field, because the Report_ID setter would
						// throw now that the reference is assigned; as a result, no Report_ID
						// hooks or events fire. Moving a trip to report 9 leaves _Report_ID = 9.
						this._Report_ID = value.ID;
					}
					else
					{
						// Clearing the parent also sets the key to null.
						this._Report_ID = default(Nullable<int>);
					}
					this.SendPropertyChanged("LocationReport");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual, so a derived type can change how notices are raised; the null check skips the
		/// call when nobody is listening.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object per call carries the changed property's name, unlike the shared,
		/// nameless args used for PropertyChanging.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Resets the parent reference to an unloaded, unassigned state and then runs the OnCreated
		/// hook; both the constructor and OnDeserializing depend on this.
		/// </summary>
		private void Initialize()
		{
			this._LocationReport = default(EntityRef<LocationReport>);
			OnCreated();
		}

        /// <summary>
        /// DataContractSerializer builds the object without running a constructor or field
        /// initializers. This callback, invoked before any member is read, therefore performs the
        /// setup the constructor would.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializingAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }
	}
}
