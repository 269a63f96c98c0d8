/*
 * Maps one row of the compact report table to an object that LINQ to SQL can query, insert and
 * update, and that a data contract serializer can send as a flat record of 36 numbered values.
 * Each column property guards its backing field with an equality check. Only a real change raises
 * PropertyChanging before the write and PropertyChanged after it, so a change-tracking DataContext
 * sees every edit. The Report_ID key and the LocationReport reference are two views of one link to
 * the parent report and must be changed through the reference once a parent is loaded or assigned.
 * Initialize must run before the object is used, and both the constructor and the deserializing
 * hook call it.
 */
#pragma warning disable 1591

namespace Pelvotra.M1.Core
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
    using System.Runtime.Serialization;

	/// <summary>
	/// Only members marked DataMember are part of the data contract, so the LocationReport
	/// reference below is never serialized; a receiver gets the parent only as the Report_ID
	/// number.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.M2M_ReportCompact")]
    [DataContract()]
	public class M2M_ReportCompact : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every change, so PropertyChanging
		/// subscribers learn that something is about to change but never which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing field for the identity key; the database supplies it on insert, so it stays 0 on
		/// a new object until a submit writes it back.
		/// </summary>
		private int _ID;
		
		/// <summary>
		/// Foreign key to the parent report; it is kept in step with _LocationReport by the
		/// LocationReport setter, which writes this field directly.
		/// </summary>
		private System.Nullable<int> _Report_ID;

		private System.Nullable<int> _Report_Trigger;
		
		private System.Nullable<int> _State_Flag;
		
		private System.Nullable<double> _Latitude;
		
		private System.Nullable<double> _Longitude;
		
		private System.Nullable<int> _Altitude;
		
		private System.Nullable<int> _Satellite_Fix;
		
		private System.Nullable<int> _Satellite_Track;
		
		private System.Nullable<int> _GPS_Antenna_State;
		
		private System.Nullable<int> _Speed;
		
		private System.Nullable<int> _Direction;
		
		private System.Nullable<int> _Distance;
		
		private System.Nullable<int> _Battery_Voltage;
		
		private System.Nullable<int> _Battery_ChargerStatus;
		
		private System.Nullable<int> _Fix_TimeStamp;
		
		private System.Nullable<int> _Status_Flag;
		
		private System.Nullable<int> _GSM_MCC;
		
		private System.Nullable<int> _GSM_MNC;
		
		private System.Nullable<int> _GSM_LAC;
		
		private System.Nullable<int> _GSM_CID;
		
		private System.Nullable<int> _GSM_NetworkStat;
		
		private System.Nullable<int> _GSM_ModuleTemp;
		
		private System.Nullable<int> _Max_Speed;
		
		private System.Nullable<int> _Min_Speed;
		
		private System.Nullable<int> _Reserved;
		
		private System.Nullable<int> _TLD_RefID;
		
		private System.Nullable<int> _Bearing;
		
		private System.Nullable<int> _Distance_Ref;
		
		private string _Country_Code;
		
		private string _Name1;
		
		private string _Name2;
		
		private string _Name3;
		
		private System.Nullable<int> _AnalogData;
		
		private System.Nullable<int> _OdometerData;
		
		private string _Info_Details;
		
		/// <summary>
		/// Holds the parent report. Its default value means no parent has been loaded or assigned,
		/// which is the state the Report_ID setter requires before it accepts a new key.
		/// </summary>
		private EntityRef<LocationReport> _LocationReport;
		
		/// <summary>
		/// Runs the same setup as deserialization so both ways of creating the object start with an
		/// empty parent reference.
		/// </summary>
		public M2M_ReportCompact()
		{
            Initialize();
        }
		
		/// <summary>
		/// AutoSync.OnInsert reads the generated identity back into _ID after an insert is
		/// submitted, so code that keeps the object can use ID right after SubmitChanges.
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
				// Skips both events when the value is unchanged, so assigning the same value again
				// never marks the entity as modified.
				if ((this._ID != value))
				{
					// Raised before the write so a tracking DataContext can keep the old values;
					// moving it after the assignment would lose the original state.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Report_ID", DbType="Int")]
        [DataMember(Order = 2)]
        public System.Nullable<int> Report_ID
		{
			get
			{
				return this._Report_ID;
			}
			set
			{
				// Nullable comparison treats null as different from any number, so changing 5 to
				// null or null to 5 both count as changes, while null to null does not.
				if ((this._Report_ID != value))
				{
					// Once a parent is loaded or assigned, the key may only change through the
					// LocationReport property. For example, after LocationReport is set to a
					// report with ID 42, setting Report_ID to 43 throws, even though no events
					// have fired yet.
					if (this._LocationReport.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Report_ID = value;
					this.SendPropertyChanged("Report_ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Report_Trigger", DbType="Int")]
        [DataMember(Order = 3)]
        public System.Nullable<int> Report_Trigger
		{
			get
			{
				return this._Report_Trigger;
			}
			set
			{
				if ((this._Report_Trigger != value))
				{
					this.SendPropertyChanging();
					this._Report_Trigger = value;
					this.SendPropertyChanged("Report_Trigger");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_State_Flag", DbType="Int")]
        [DataMember(Order = 4)]
        public System.Nullable<int> State_Flag
		{
			get
			{
				return this._State_Flag;
			}
			set
			{
				if ((this._State_Flag != value))
				{
					this.SendPropertyChanging();
					this._State_Flag = value;
					this.SendPropertyChanged("State_Flag");
				}
			}
		}
		
		/// <summary>
		/// Stored as a SQL float; the equality check compares doubles exactly, so even a tiny
		/// difference in the last digit counts as a change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Latitude", DbType="Float")]
        [DataMember(Order = 5)]
        public System.Nullable<double> Latitude
		{
			get
			{
				return this._Latitude;
			}
			set
			{
				if ((this._Latitude != value))
				{
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Longitude", DbType="Float")]
        [DataMember(Order = 6)]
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
		
		/// <summary>
		/// The integer columns from here on follow the same pattern: nullable in code and in the
		/// table, with no range checks, so any int, including negative values, is accepted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Altitude", DbType="Int")]
        [DataMember(Order = 7)]
        public System.Nullable<int> Altitude
		{
			get
			{
				return this._Altitude;
			}
			set
			{
				if ((this._Altitude != value))
				{
					this.SendPropertyChanging();
					this._Altitude = value;
					this.SendPropertyChanged("Altitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Satellite_Fix", DbType="Int")]
        [DataMember(Order = 8)]
        public System.Nullable<int> Satellite_Fix
		{
			get
			{
				return this._Satellite_Fix;
			}
			set
			{
				if ((this._Satellite_Fix != value))
				{
					this.SendPropertyChanging();
					this._Satellite_Fix = value;
					this.SendPropertyChanged("Satellite_Fix");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Satellite_Track", DbType="Int")]
        [DataMember(Order = 9)]
        public System.Nullable<int> Satellite_Track
		{
			get
			{
				return this._Satellite_Track;
			}
			set
			{
				if ((this._Satellite_Track != value))
				{
					this.SendPropertyChanging();
					this._Satellite_Track = value;
					this.SendPropertyChanged("Satellite_Track");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GPS_Antenna_State", DbType="Int")]
        [DataMember(Order = 10)]
        public System.Nullable<int> GPS_Antenna_State
		{
			get
			{
				return this._GPS_Antenna_State;
			}
			set
			{
				if ((this._GPS_Antenna_State != value))
				{
					this.SendPropertyChanging();
					this._GPS_Antenna_State = value;
					this.SendPropertyChanged("GPS_Antenna_State");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Speed", DbType="Int")]
        [DataMember(Order = 11)]
        public System.Nullable<int> Speed
		{
			get
			{
				return this._Speed;
			}
			set
			{
				if ((this._Speed != value))
				{
					this.SendPropertyChanging();
					this._Speed = value;
					this.SendPropertyChanged("Speed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Direction", DbType="Int")]
        [DataMember(Order = 12)]
        public System.Nullable<int> Direction
		{
			get
			{
				return this._Direction;
			}
			set
			{
				if ((this._Direction != value))
				{
					this.SendPropertyChanging();
					this._Direction = value;
					this.SendPropertyChanged("Direction");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Distance", DbType="Int")]
        [DataMember(Order = 13)]
        public System.Nullable<int> Distance
		{
			get
			{
				return this._Distance;
			}
			set
			{
				if ((this._Distance != value))
				{
					this.SendPropertyChanging();
					this._Distance = value;
					this.SendPropertyChanged("Distance");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Battery_Voltage", DbType="Int")]
        [DataMember(Order = 14)]
        public System.Nullable<int> Battery_Voltage
		{
			get
			{
				return this._Battery_Voltage;
			}
			set
			{
				if ((this._Battery_Voltage != value))
				{
					this.SendPropertyChanging();
					this._Battery_Voltage = value;
					this.SendPropertyChanged("Battery_Voltage");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Battery_ChargerStatus", DbType="Int")]
        [DataMember(Order = 15)]
        public System.Nullable<int> Battery_ChargerStatus
		{
			get
			{
				return this._Battery_ChargerStatus;
			}
			set
			{
				if ((this._Battery_ChargerStatus != value))
				{
					this.SendPropertyChanging();
					this._Battery_ChargerStatus = value;
					this.SendPropertyChanged("Battery_ChargerStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Fix_TimeStamp", DbType="Int")]
        [DataMember(Order = 16)]
        public System.Nullable<int> Fix_TimeStamp
		{
			get
			{
				return this._Fix_TimeStamp;
			}
			set
			{
				if ((this._Fix_TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._Fix_TimeStamp = value;
					this.SendPropertyChanged("Fix_TimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status_Flag", DbType="Int")]
        [DataMember(Order = 17)]
        public System.Nullable<int> Status_Flag
		{
			get
			{
				return this._Status_Flag;
			}
			set
			{
				if ((this._Status_Flag != value))
				{
					this.SendPropertyChanging();
					this._Status_Flag = value;
					this.SendPropertyChanged("Status_Flag");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_MCC", DbType="Int")]
        [DataMember(Order = 18)]
        public System.Nullable<int> GSM_MCC
		{
			get
			{
				return this._GSM_MCC;
			}
			set
			{
				if ((this._GSM_MCC != value))
				{
					this.SendPropertyChanging();
					this._GSM_MCC = value;
					this.SendPropertyChanged("GSM_MCC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_MNC", DbType="Int")]
        [DataMember(Order = 19)]
        public System.Nullable<int> GSM_MNC
		{
			get
			{
				return this._GSM_MNC;
			}
			set
			{
				if ((this._GSM_MNC != value))
				{
					this.SendPropertyChanging();
					this._GSM_MNC = value;
					this.SendPropertyChanged("GSM_MNC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_LAC", DbType="Int")]
        [DataMember(Order = 20)]
        public System.Nullable<int> GSM_LAC
		{
			get
			{
				return this._GSM_LAC;
			}
			set
			{
				if ((this._GSM_LAC != value))
				{
					this.SendPropertyChanging();
					this._GSM_LAC = value;
					this.SendPropertyChanged("GSM_LAC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_CID", DbType="Int")]
        [DataMember(Order = 21)]
        public System.Nullable<int> GSM_CID
		{
			get
			{
				return this._GSM_CID;
			}
			set
			{
				if ((this._GSM_CID != value))
				{
					this.SendPropertyChanging();
					this._GSM_CID = value;
					this.SendPropertyChanged("GSM_CID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_NetworkStat", DbType="Int")]
        [DataMember(Order = 22)]
        public System.Nullable<int> GSM_NetworkStat
		{
			get
			{
				return this._GSM_NetworkStat;
			}
			set
			{
				if ((this._GSM_NetworkStat != value))
				{
					this.SendPropertyChanging();
					this._GSM_NetworkStat = value;
					this.SendPropertyChanged("GSM_NetworkStat");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GSM_ModuleTemp", DbType="Int")]
        [DataMember(Order = 23)]
        public System.Nullable<int> GSM_ModuleTemp
		{
			get
			{
				return this._GSM_ModuleTemp;
			}
			set
			{
				if ((this._GSM_ModuleTemp != value))
				{
					this.SendPropertyChanging();
					this._GSM_ModuleTemp = value;
					this.SendPropertyChanged("GSM_ModuleTemp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Max_Speed", DbType="Int")]
        [DataMember(Order = 24)]
        public System.Nullable<int> Max_Speed
		{
			get
			{
				return this._Max_Speed;
			}
			set
			{
				if ((this._Max_Speed != value))
				{
					this.SendPropertyChanging();
					this._Max_Speed = value;
					this.SendPropertyChanged("Max_Speed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Min_Speed", DbType="Int")]
        [DataMember(Order = 25)]
        public System.Nullable<int> Min_Speed
		{
			get
			{
				return this._Min_Speed;
			}
			set
			{
				if ((this._Min_Speed != value))
				{
					this.SendPropertyChanging();
					this._Min_Speed = value;
					this.SendPropertyChanged("Min_Speed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Reserved", DbType="Int")]
        [DataMember(Order = 26)]
        public System.Nullable<int> Reserved
		{
			get
			{
				return this._Reserved;
			}
			set
			{
				if ((this._Reserved != value))
				{
					this.SendPropertyChanging();
					this._Reserved = value;
					this.SendPropertyChanged("Reserved");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TLD_RefID", DbType="Int")]
        [DataMember(Order = 27)]
        public System.Nullable<int> TLD_RefID
		{
			get
			{
				return this._TLD_RefID;
			}
			set
			{
				if ((this._TLD_RefID != value))
				{
					this.SendPropertyChanging();
					this._TLD_RefID = value;
					this.SendPropertyChanged("TLD_RefID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Bearing", DbType="Int")]
        [DataMember(Order = 28)]
        public System.Nullable<int> Bearing
		{
			get
			{
				return this._Bearing;
			}
			set
			{
				if ((this._Bearing != value))
				{
					this.SendPropertyChanging();
					this._Bearing = value;
					this.SendPropertyChanged("Bearing");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Distance_Ref", DbType="Int")]
        [DataMember(Order = 29)]
        public System.Nullable<int> Distance_Ref
		{
			get
			{
				return this._Distance_Ref;
			}
			set
			{
				if ((this._Distance_Ref != value))
				{
					this.SendPropertyChanging();
					this._Distance_Ref = value;
					this.SendPropertyChanged("Distance_Ref");
				}
			}
		}
		
		/// <summary>
		/// Fixed-width Unicode column of four characters; the setter does no trimming or length
		/// check, and string != compares contents, so an equal string held in a new instance raises
		/// no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Country_Code", DbType="NChar(4)")]
        [DataMember(Order = 30)]
        public string Country_Code
		{
			get
			{
				return this._Country_Code;
			}
			set
			{
				if ((this._Country_Code != value))
				{
					this.SendPropertyChanging();
					this._Country_Code = value;
					this.SendPropertyChanged("Country_Code");
				}
			}
		}
		
		/// <summary>
		/// The setter accepts strings of any length; the column declares 80 characters, and Name2
		/// and Name3 below declare 60 and 40.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name1", DbType="NVarChar(80)")]
        [DataMember(Order = 31)]
        public string Name1
		{
			get
			{
				return this._Name1;
			}
			set
			{
				if ((this._Name1 != value))
				{
					this.SendPropertyChanging();
					this._Name1 = value;
					this.SendPropertyChanged("Name1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name2", DbType="NVarChar(60)")]
        [DataMember(Order = 32)]
        public string Name2
		{
			get
			{
				return this._Name2;
			}
			set
			{
				if ((this._Name2 != value))
				{
					this.SendPropertyChanging();
					this._Name2 = value;
					this.SendPropertyChanged("Name2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name3", DbType="NVarChar(40)")]
        [DataMember(Order = 33)]
        public string Name3
		{
			get
			{
				return this._Name3;
			}
			set
			{
				if ((this._Name3 != value))
				{
					this.SendPropertyChanging();
					this._Name3 = value;
					this.SendPropertyChanged("Name3");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AnalogData", DbType="Int")]
        [DataMember(Order = 34)]
        public System.Nullable<int> AnalogData
		{
			get
			{
				return this._AnalogData;
			}
			set
			{
				if ((this._AnalogData != value))
				{
					this.SendPropertyChanging();
					this._AnalogData = value;
					this.SendPropertyChanged("AnalogData");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OdometerData", DbType="Int")]
        [DataMember(Order = 35)]
        public System.Nullable<int> OdometerData
		{
			get
			{
				return this._OdometerData;
			}
			set
			{
				if ((this._OdometerData != value))
				{
					this.SendPropertyChanging();
					this._OdometerData = value;
					this.SendPropertyChanged("OdometerData");
				}
			}
		}
		
		/// <summary>
		/// Unlike the name columns, this one is declared VarChar, a non-Unicode type, with room for
		/// 1000 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Info_Details", DbType="VarChar(1000)")]
        [DataMember(Order = 36)]
        public string Info_Details
		{
			get
			{
				return this._Info_Details;
			}
			set
			{
				if ((this._Info_Details != value))
				{
					this.SendPropertyChanging();
					this._Info_Details = value;
					this.SendPropertyChanged("Info_Details");
				}
			}
		}
		
		/// <summary>
		/// Joins this row's Report_ID to the parent's ID. The setter keeps both sides in step: it
		/// updates the parent's M2M_ReportCompacts collection and this object's key together.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="LocationReport_M2M_ReportCompact", Storage="_LocationReport", ThisKey="Report_ID", OtherKey="ID", IsForeignKey=true)]
		public LocationReport LocationReport
		{
			get
			{
				return this._LocationReport.Entity;
			}
			set
			{
				// Captured before anything changes, so the old parent can be detached after the
				// reference is cleared.
				LocationReport previousValue = this._LocationReport.Entity;
				// The second test lets the first assignment run even when it is null. On a new
				// object, setting LocationReport to null still enters the block, marks the
				// reference as assigned and sets Report_ID to null.
				if (((previousValue != value) 
							|| (this._LocationReport.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the parent's collection is changed. If
						// that removal calls back into this setter with null, the call finds
						// previous and new both null on an assigned reference and returns without
						// doing anything.
						this._LocationReport.Entity = null;
						previousValue.M2M_ReportCompacts.Remove(this);
					}
					// Assigned before the Add for the same reason: a call back from the collection
					// with this same parent finds nothing to change.
					this._LocationReport.Entity = value;
					if ((value != null))
					{
						value.M2M_ReportCompacts.Add(this);
						// Writes the field directly because the Report_ID setter would now throw,
						// since the reference counts as assigned. It also means no separate
						// Report_ID change event is raised. Example: a parent with ID 42 leaves
						// _Report_ID at 42.
						this._Report_ID = value.ID;
					}
					else
					{
						// Detaching from any parent also clears the key, so the row is stored with
						// a null Report_ID.
						this._Report_ID = default(Nullable<int>);
					}
					// Only "LocationReport" is named here; listeners bound to Report_ID get no
					// notice that the key changed with it.
					this.SendPropertyChanged("LocationReport");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a derived class can hook every pending change; with no subscribers it does
		/// nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike SendPropertyChanging, this creates new event args on each call so that the
		/// property name reaches subscribers.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
        #region Serialization
        /// <summary>
        /// DataContractSerializer does not run constructors, so this hook does the constructor's
        /// setup before the data members are filled in. Without it, the parent reference would keep
        /// whatever state the uninitialized object had.
        /// </summary>
        [OnDeserializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }
        #endregion

        /// <summary>
        /// Resets the parent reference to its empty, not-loaded state. This is what allows the
        /// Report_ID setter to accept a key on a fresh or deserialized object.
        /// </summary>
        private void Initialize()
        {
            this._LocationReport = default(EntityRef<LocationReport>);
	    }


	}
}
#pragma warning restore 1591
