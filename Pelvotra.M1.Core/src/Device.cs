/*
 * Maps dbo.Device: one tracking unit with its reporting settings. OtherSettings holds the
 * serialized DeviceExtraSettings (see Device.ExtraSettings).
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
	[DataContract, Table(Name = "dbo.Device")]
	public partial class Device : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// The fields below back the mapped columns; LINQ to SQL assigns them directly through the
		/// Storage names when reading rows, so loading a device raises no change events.
		/// </summary>
		private int _ID;

		private string _IMEI;

		private System.Nullable<int> _Group_ID;

		private string _Name;

		private string _Password;

		private string _Mobile_No;

		private string _Firmware;

		private string _LD_Name;

		private string _LD_Version;

		private string _LF_Name;

		private string _LF_Version;

		private System.Nullable<bool> _IsTripReport;

		private System.Nullable<bool> _IsTripStart;

		private System.Nullable<bool> _IsPeriodicFind;

		private System.Nullable<double> _PF_Distance;

		private System.Nullable<int> _PF_TimeValue;

		private System.Nullable<bool> _IsZone;

		private System.Nullable<int> _Zone_DistanceValue;

		private string _Zone_Name;

		private System.Nullable<bool> _IsIgnition;

		private System.Nullable<bool> _IsSpeed;

		private System.Nullable<bool> _IsPower;

		private System.Nullable<int> _Speed_MaxValue;

		private System.Nullable<bool> _IsMotionAlarm;

		private System.Nullable<bool> _IsSensorOn;

		private System.Nullable<bool> _IsSensorOff;

		private System.Nullable<bool> _IsAcceleration;

		private System.Nullable<bool> _IsDeceleration;

		private System.Nullable<int> _Accel_Force;

		private System.Nullable<int> _Decel_Force;

		/// <summary>
		/// Non-nullable DateTime: a new Device holds DateTime.MinValue here until it is set, which
		/// is below the earliest value the SQL datetime type accepts, so both timestamp fields need
		/// a value before the device is inserted.
		/// </summary>
		private System.DateTime _DateTimeCreated;

		private System.DateTime _DateTimeLastModified;

		private System.Nullable<bool> _Enabled;

		private System.Nullable<bool> _Flag;

		private string _Alerts;

		private string _CustomInfo;

		private System.Nullable<int> _DeviceType;

		private System.Nullable<int> _APN;

		private System.Nullable<int> _CommMedium;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<bool> _IsIdleStart;

		private System.Nullable<bool> _IsIdleEnd;

		private System.Nullable<int> _Idle_TimeValue;

		private System.Nullable<bool> _IsSpeedEnd;

		private System.Nullable<int> _Speed_TimeValue;

		private System.Nullable<bool> _IsPeriodicM2M;

		private System.Nullable<double> _M2M_Distance;

		private System.Nullable<int> _M2M_TimeValue;

		private string _OtherSettings;

		private string _Language;

		private string _TimeZone;

		private string _LTFRB_ID;

		/// <summary>
		/// Child collections keyed by this device's ID; Initialize creates them with attach and
		/// detach callbacks, and until something loads or assigns them they report no loaded
		/// values.
		/// </summary>
		private EntitySet<DeviceOdometer> _DeviceOdometers;

		private EntitySet<DeviceInitialOdometer> _DeviceInitialOdometers;

		private EntitySet<LocationReport> _LocationReports;

		private EntitySet<DeviceCloud> _DeviceClouds;

		private EntitySet<DeviceAnalogFuelSetup> _DeviceAnalogFuelSetups;

		/// <summary>
		/// Reference to the owning group through Group_ID; as a struct it starts empty, with
		/// HasLoadedOrAssignedValue false.
		/// </summary>
		private EntityRef<Device_Group> _Device_Group;

		/// <summary>
		/// True only between OnSerializing and OnSerialized; the association getters read it to
		/// hide collections that were never loaded.
		/// </summary>
		private bool serializing;
		#endregion

		public Device()
		{
			Initialize();
		}

		/// <summary>
		/// Identity primary key filled by the database on insert and synced back into _ID; code
		/// should not rely on a value set here before the device is saved.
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

		/// <summary>
		/// Stored as text of up to 50 characters; this setter applies no format check.
		/// </summary>
		[Column(Storage="_IMEI", DbType="NVarChar(50)")]
		[DataMember(Order=2)]
		public string IMEI
		{
			get
			{
				return this._IMEI;
			}
			set
			{
				if ((this._IMEI != value))
				{
					this.SendPropertyChanging();
					this._IMEI = value;
					this.SendPropertyChanged("IMEI");
				}
			}
		}

		/// <summary>
		/// Foreign key to the group. It can be set directly only while the Device_Group reference
		/// has been neither loaded nor assigned; after that the key follows the reference.
		/// </summary>
		[Column(Storage="_Group_ID", DbType="Int")]
		[DataMember(Order=3)]
		public System.Nullable<int> Group_ID
		{
			get
			{
				return this._Group_ID;
			}
			set
			{
				if ((this._Group_ID != value))
				{
					// Example: once device.Device_Group has been loaded or set by code, assigning
					// Group_ID throws ForeignKeyReferenceAlreadyHasValueException; the group must
					// then be changed through Device_Group, which rewrites _Group_ID itself.
					if (this._Device_Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// Raised only after the guard, so a rejected assignment leaves no trace in the
					// change tracker.
					this.SendPropertyChanging();
					this._Group_ID = value;
					this.SendPropertyChanged("Group_ID");
				}
			}
		}

		[Column(Storage="_Name", DbType="NVarChar(100)")]
		[DataMember(Order=4)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Password", DbType="NVarChar(50)")]
		[DataMember(Order=5)]
		public string Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				if ((this._Password != value))
				{
					this.SendPropertyChanging();
					this._Password = value;
					this.SendPropertyChanged("Password");
				}
			}
		}

		[Column(Storage="_Mobile_No", DbType="NVarChar(50)")]
		[DataMember(Order=6)]
		public string Mobile_No
		{
			get
			{
				return this._Mobile_No;
			}
			set
			{
				if ((this._Mobile_No != value))
				{
					this.SendPropertyChanging();
					this._Mobile_No = value;
					this.SendPropertyChanged("Mobile_No");
				}
			}
		}

		[Column(Storage="_Firmware", DbType="NVarChar(100)")]
		[DataMember(Order=7)]
		public string Firmware
		{
			get
			{
				return this._Firmware;
			}
			set
			{
				if ((this._Firmware != value))
				{
					this.SendPropertyChanging();
					this._Firmware = value;
					this.SendPropertyChanged("Firmware");
				}
			}
		}

		[Column(Storage="_LD_Name", DbType="NVarChar(100)")]
		[DataMember(Order=8)]
		public string LD_Name
		{
			get
			{
				return this._LD_Name;
			}
			set
			{
				if ((this._LD_Name != value))
				{
					this.SendPropertyChanging();
					this._LD_Name = value;
					this.SendPropertyChanged("LD_Name");
				}
			}
		}

		[Column(Storage="_LD_Version", DbType="NVarChar(50)")]
		[DataMember(Order=9)]
		public string LD_Version
		{
			get
			{
				return this._LD_Version;
			}
			set
			{
				if ((this._LD_Version != value))
				{
					this.SendPropertyChanging();
					this._LD_Version = value;
					this.SendPropertyChanged("LD_Version");
				}
			}
		}

		[Column(Storage="_LF_Name", DbType="NVarChar(100)")]
		[DataMember(Order=10)]
		public string LF_Name
		{
			get
			{
				return this._LF_Name;
			}
			set
			{
				if ((this._LF_Name != value))
				{
					this.SendPropertyChanging();
					this._LF_Name = value;
					this.SendPropertyChanged("LF_Name");
				}
			}
		}

		[Column(Storage="_LF_Version", DbType="NVarChar(50)")]
		[DataMember(Order=11)]
		public string LF_Version
		{
			get
			{
				return this._LF_Version;
			}
			set
			{
				if ((this._LF_Version != value))
				{
					this.SendPropertyChanging();
					this._LF_Version = value;
					this.SendPropertyChanged("LF_Version");
				}
			}
		}

		/// <summary>
		/// The Is* flags in this class are all nullable bits with three states, and null compared
		/// with false counts as a change in their setters.
		/// </summary>
		[Column(Storage="_IsTripReport", DbType="Bit")]
		[DataMember(Order=12)]
		public System.Nullable<bool> IsTripReport
		{
			get
			{
				return this._IsTripReport;
			}
			set
			{
				if ((this._IsTripReport != value))
				{
					this.SendPropertyChanging();
					this._IsTripReport = value;
					this.SendPropertyChanged("IsTripReport");
				}
			}
		}

		[Column(Storage="_IsTripStart", DbType="Bit")]
		[DataMember(Order=13)]
		public System.Nullable<bool> IsTripStart
		{
			get
			{
				return this._IsTripStart;
			}
			set
			{
				if ((this._IsTripStart != value))
				{
					this.SendPropertyChanging();
					this._IsTripStart = value;
					this.SendPropertyChanged("IsTripStart");
				}
			}
		}

		[Column(Storage="_IsPeriodicFind", DbType="Bit")]
		[DataMember(Order=14)]
		public System.Nullable<bool> IsPeriodicFind
		{
			get
			{
				return this._IsPeriodicFind;
			}
			set
			{
				if ((this._IsPeriodicFind != value))
				{
					this.SendPropertyChanging();
					this._IsPeriodicFind = value;
					this.SendPropertyChanged("IsPeriodicFind");
				}
			}
		}

		/// <summary>
		/// PF_Distance is a nullable double and PF_TimeValue a nullable int; the setters accept
		/// zero and negative values alike, leaving any range rule to callers.
		/// </summary>
		[Column(Storage="_PF_Distance", DbType="Float")]
		[DataMember(Order=15)]
		public System.Nullable<double> PF_Distance
		{
			get
			{
				return this._PF_Distance;
			}
			set
			{
				if ((this._PF_Distance != value))
				{
					this.SendPropertyChanging();
					this._PF_Distance = value;
					this.SendPropertyChanged("PF_Distance");
				}
			}
		}

		[Column(Storage="_PF_TimeValue", DbType="Int")]
		[DataMember(Order=16)]
		public System.Nullable<int> PF_TimeValue
		{
			get
			{
				return this._PF_TimeValue;
			}
			set
			{
				if ((this._PF_TimeValue != value))
				{
					this.SendPropertyChanging();
					this._PF_TimeValue = value;
					this.SendPropertyChanged("PF_TimeValue");
				}
			}
		}

		[Column(Storage="_IsZone", DbType="Bit")]
		[DataMember(Order=17)]
		public System.Nullable<bool> IsZone
		{
			get
			{
				return this._IsZone;
			}
			set
			{
				if ((this._IsZone != value))
				{
					this.SendPropertyChanging();
					this._IsZone = value;
					this.SendPropertyChanged("IsZone");
				}
			}
		}

		/// <summary>
		/// Zone_DistanceValue is an int while PF_Distance and M2M_Distance are doubles, so this
		/// column cannot hold a fractional distance.
		/// </summary>
		[Column(Storage="_Zone_DistanceValue", DbType="Int")]
		[DataMember(Order=18)]
		public System.Nullable<int> Zone_DistanceValue
		{
			get
			{
				return this._Zone_DistanceValue;
			}
			set
			{
				if ((this._Zone_DistanceValue != value))
				{
					this.SendPropertyChanging();
					this._Zone_DistanceValue = value;
					this.SendPropertyChanged("Zone_DistanceValue");
				}
			}
		}

		/// <summary>
		/// Free text next to the integer Zone_DistanceValue; no association is declared for it, so
		/// it is not tied to any landmark row here.
		/// </summary>
		[Column(Storage="_Zone_Name", DbType="NVarChar(100)")]
		[DataMember(Order=19)]
		public string Zone_Name
		{
			get
			{
				return this._Zone_Name;
			}
			set
			{
				if ((this._Zone_Name != value))
				{
					this.SendPropertyChanging();
					this._Zone_Name = value;
					this.SendPropertyChanged("Zone_Name");
				}
			}
		}

		[Column(Storage="_IsIgnition", DbType="Bit")]
		[DataMember(Order=20)]
		public System.Nullable<bool> IsIgnition
		{
			get
			{
				return this._IsIgnition;
			}
			set
			{
				if ((this._IsIgnition != value))
				{
					this.SendPropertyChanging();
					this._IsIgnition = value;
					this.SendPropertyChanged("IsIgnition");
				}
			}
		}

		[Column(Storage="_IsSpeed", DbType="Bit")]
		[DataMember(Order=21)]
		public System.Nullable<bool> IsSpeed
		{
			get
			{
				return this._IsSpeed;
			}
			set
			{
				if ((this._IsSpeed != value))
				{
					this.SendPropertyChanging();
					this._IsSpeed = value;
					this.SendPropertyChanged("IsSpeed");
				}
			}
		}

		[Column(Storage="_IsPower", DbType="Bit")]
		[DataMember(Order=22)]
		public System.Nullable<bool> IsPower
		{
			get
			{
				return this._IsPower;
			}
			set
			{
				if ((this._IsPower != value))
				{
					this.SendPropertyChanging();
					this._IsPower = value;
					this.SendPropertyChanged("IsPower");
				}
			}
		}

		/// <summary>
		/// Nullable int with no bounds check; null and 0 are different values and switching between
		/// them raises change events.
		/// </summary>
		[Column(Storage="_Speed_MaxValue", DbType="Int")]
		[DataMember(Order=23)]
		public System.Nullable<int> Speed_MaxValue
		{
			get
			{
				return this._Speed_MaxValue;
			}
			set
			{
				if ((this._Speed_MaxValue != value))
				{
					this.SendPropertyChanging();
					this._Speed_MaxValue = value;
					this.SendPropertyChanged("Speed_MaxValue");
				}
			}
		}

		[Column(Storage="_IsMotionAlarm", DbType="Bit")]
		[DataMember(Order=24)]
		public System.Nullable<bool> IsMotionAlarm
		{
			get
			{
				return this._IsMotionAlarm;
			}
			set
			{
				if ((this._IsMotionAlarm != value))
				{
					this.SendPropertyChanging();
					this._IsMotionAlarm = value;
					this.SendPropertyChanged("IsMotionAlarm");
				}
			}
		}

		[Column(Storage="_IsSensorOn", DbType="Bit")]
		[DataMember(Order=25)]
		public System.Nullable<bool> IsSensorOn
		{
			get
			{
				return this._IsSensorOn;
			}
			set
			{
				if ((this._IsSensorOn != value))
				{
					this.SendPropertyChanging();
					this._IsSensorOn = value;
					this.SendPropertyChanged("IsSensorOn");
				}
			}
		}

		[Column(Storage="_IsSensorOff", DbType="Bit")]
		[DataMember(Order=26)]
		public System.Nullable<bool> IsSensorOff
		{
			get
			{
				return this._IsSensorOff;
			}
			set
			{
				if ((this._IsSensorOff != value))
				{
					this.SendPropertyChanging();
					this._IsSensorOff = value;
					this.SendPropertyChanged("IsSensorOff");
				}
			}
		}

		[Column(Storage="_IsAcceleration", DbType="Bit")]
		[DataMember(Order=27)]
		public System.Nullable<bool> IsAcceleration
		{
			get
			{
				return this._IsAcceleration;
			}
			set
			{
				if ((this._IsAcceleration != value))
				{
					this.SendPropertyChanging();
					this._IsAcceleration = value;
					this.SendPropertyChanged("IsAcceleration");
				}
			}
		}

		[Column(Storage="_IsDeceleration", DbType="Bit")]
		[DataMember(Order=28)]
		public System.Nullable<bool> IsDeceleration
		{
			get
			{
				return this._IsDeceleration;
			}
			set
			{
				if ((this._IsDeceleration != value))
				{
					this.SendPropertyChanging();
					this._IsDeceleration = value;
					this.SendPropertyChanged("IsDeceleration");
				}
			}
		}

		/// <summary>
		/// Accel_Force and Decel_Force are separate nullable ints with no shared validation, so one
		/// can be set while the other stays null.
		/// </summary>
		[Column(Storage="_Accel_Force", DbType="Int")]
		[DataMember(Order=29)]
		public System.Nullable<int> Accel_Force
		{
			get
			{
				return this._Accel_Force;
			}
			set
			{
				if ((this._Accel_Force != value))
				{
					this.SendPropertyChanging();
					this._Accel_Force = value;
					this.SendPropertyChanged("Accel_Force");
				}
			}
		}

		[Column(Storage="_Decel_Force", DbType="Int")]
		[DataMember(Order=30)]
		public System.Nullable<int> Decel_Force
		{
			get
			{
				return this._Decel_Force;
			}
			set
			{
				if ((this._Decel_Force != value))
				{
					this.SendPropertyChanging();
					this._Decel_Force = value;
					this.SendPropertyChanged("Decel_Force");
				}
			}
		}

		[Column(Storage="_DateTimeCreated", DbType="DateTime NOT NULL")]
		[DataMember(Order=31)]
		public System.DateTime DateTimeCreated
		{
			get
			{
				return this._DateTimeCreated;
			}
			set
			{
				// DateTime equality compares ticks only, so assigning the same instant with a
				// different DateTimeKind counts as no change, raises no events and leaves the
				// stored Kind as it was.
				if ((this._DateTimeCreated != value))
				{
					this.SendPropertyChanging();
					this._DateTimeCreated = value;
					this.SendPropertyChanged("DateTimeCreated");
				}
			}
		}

		[Column(Storage="_DateTimeLastModified", DbType="DateTime NOT NULL")]
		[DataMember(Order=32)]
		public System.DateTime DateTimeLastModified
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

		/// <summary>
		/// Enabled is nullable, so a device may be enabled, disabled or unset; callers that test it
		/// have to decide how null is treated.
		/// </summary>
		[Column(Storage="_Enabled", DbType="Bit")]
		[DataMember(Order=33)]
		public System.Nullable<bool> Enabled
		{
			get
			{
				return this._Enabled;
			}
			set
			{
				if ((this._Enabled != value))
				{
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
				}
			}
		}

		[Column(Storage="_Flag", DbType="Bit")]
		[DataMember(Order=34)]
		public System.Nullable<bool> Flag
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

		/// <summary>
		/// Alerts and CustomInfo are free text capped at 1000 characters by the column, not by the
		/// setter.
		/// </summary>
		[Column(Storage="_Alerts", DbType="NVarChar(1000)")]
		[DataMember(Order=35)]
		public string Alerts
		{
			get
			{
				return this._Alerts;
			}
			set
			{
				if ((this._Alerts != value))
				{
					this.SendPropertyChanging();
					this._Alerts = value;
					this.SendPropertyChanged("Alerts");
				}
			}
		}

		[Column(Storage="_CustomInfo", DbType="NVarChar(1000)")]
		[DataMember(Order=36)]
		public string CustomInfo
		{
			get
			{
				return this._CustomInfo;
			}
			set
			{
				if ((this._CustomInfo != value))
				{
					this.SendPropertyChanging();
					this._CustomInfo = value;
					this.SendPropertyChanged("CustomInfo");
				}
			}
		}

		/// <summary>
		/// DeviceType, APN and CommMedium hold plain integer codes; this class attaches no meaning
		/// or check to their values.
		/// </summary>
		[Column(Storage="_DeviceType", DbType="Int")]
		[DataMember(Order=37)]
		public System.Nullable<int> DeviceType
		{
			get
			{
				return this._DeviceType;
			}
			set
			{
				if ((this._DeviceType != value))
				{
					this.SendPropertyChanging();
					this._DeviceType = value;
					this.SendPropertyChanged("DeviceType");
				}
			}
		}

		[Column(Storage="_APN", DbType="Int")]
		[DataMember(Order=38)]
		public System.Nullable<int> APN
		{
			get
			{
				return this._APN;
			}
			set
			{
				if ((this._APN != value))
				{
					this.SendPropertyChanging();
					this._APN = value;
					this.SendPropertyChanged("APN");
				}
			}
		}

		[Column(Storage="_CommMedium", DbType="Int")]
		[DataMember(Order=39)]
		public System.Nullable<int> CommMedium
		{
			get
			{
				return this._CommMedium;
			}
			set
			{
				if ((this._CommMedium != value))
				{
					this.SendPropertyChanging();
					this._CommMedium = value;
					this.SendPropertyChanged("CommMedium");
				}
			}
		}

		/// <summary>
		/// A plain nullable int column with no association declared in this class, so setting it
		/// touches no loaded account object.
		/// </summary>
		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember(Order=40)]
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

		[Column(Storage="_IsIdleStart", DbType="Bit")]
		[DataMember(Order=41)]
		public System.Nullable<bool> IsIdleStart
		{
			get
			{
				return this._IsIdleStart;
			}
			set
			{
				if ((this._IsIdleStart != value))
				{
					this.SendPropertyChanging();
					this._IsIdleStart = value;
					this.SendPropertyChanged("IsIdleStart");
				}
			}
		}

		[Column(Storage="_IsIdleEnd", DbType="Bit")]
		[DataMember(Order=42)]
		public System.Nullable<bool> IsIdleEnd
		{
			get
			{
				return this._IsIdleEnd;
			}
			set
			{
				if ((this._IsIdleEnd != value))
				{
					this.SendPropertyChanging();
					this._IsIdleEnd = value;
					this.SendPropertyChanged("IsIdleEnd");
				}
			}
		}

		[Column(Storage="_Idle_TimeValue", DbType="Int")]
		[DataMember(Order=43)]
		public System.Nullable<int> Idle_TimeValue
		{
			get
			{
				return this._Idle_TimeValue;
			}
			set
			{
				if ((this._Idle_TimeValue != value))
				{
					this.SendPropertyChanging();
					this._Idle_TimeValue = value;
					this.SendPropertyChanged("Idle_TimeValue");
				}
			}
		}

		[Column(Storage="_IsSpeedEnd", DbType="Bit")]
		[DataMember(Order=44)]
		public System.Nullable<bool> IsSpeedEnd
		{
			get
			{
				return this._IsSpeedEnd;
			}
			set
			{
				if ((this._IsSpeedEnd != value))
				{
					this.SendPropertyChanging();
					this._IsSpeedEnd = value;
					this.SendPropertyChanged("IsSpeedEnd");
				}
			}
		}

		[Column(Storage="_Speed_TimeValue", DbType="Int")]
		[DataMember(Order=45)]
		public System.Nullable<int> Speed_TimeValue
		{
			get
			{
				return this._Speed_TimeValue;
			}
			set
			{
				if ((this._Speed_TimeValue != value))
				{
					this.SendPropertyChanging();
					this._Speed_TimeValue = value;
					this.SendPropertyChanged("Speed_TimeValue");
				}
			}
		}

		[Column(Storage="_IsPeriodicM2M", DbType="Bit")]
		[DataMember(Order=46)]
		public System.Nullable<bool> IsPeriodicM2M
		{
			get
			{
				return this._IsPeriodicM2M;
			}
			set
			{
				if ((this._IsPeriodicM2M != value))
				{
					this.SendPropertyChanging();
					this._IsPeriodicM2M = value;
					this.SendPropertyChanged("IsPeriodicM2M");
				}
			}
		}

		/// <summary>
		/// M2M_Distance and M2M_TimeValue use the same types as PF_Distance and PF_TimeValue: a
		/// double distance and an int time.
		/// </summary>
		[Column(Storage="_M2M_Distance", DbType="Float")]
		[DataMember(Order=47)]
		public System.Nullable<double> M2M_Distance
		{
			get
			{
				return this._M2M_Distance;
			}
			set
			{
				if ((this._M2M_Distance != value))
				{
					this.SendPropertyChanging();
					this._M2M_Distance = value;
					this.SendPropertyChanged("M2M_Distance");
				}
			}
		}

		[Column(Storage="_M2M_TimeValue", DbType="Int")]
		[DataMember(Order=48)]
		public System.Nullable<int> M2M_TimeValue
		{
			get
			{
				return this._M2M_TimeValue;
			}
			set
			{
				if ((this._M2M_TimeValue != value))
				{
					this.SendPropertyChanging();
					this._M2M_TimeValue = value;
					this.SendPropertyChanged("M2M_TimeValue");
				}
			}
		}

		/// <summary>
		/// Holds the serialized extra settings. ExtraSettings caches what it parsed from this text
		/// and assigning OtherSettings does not clear that cache, so after ExtraSettings has been
		/// read once it keeps returning the earlier object; text that fails to parse gives a null
		/// ExtraSettings rather than an exception, and SerializeExtraSettings writes back through
		/// this setter.
		/// </summary>
		[Column(Storage="_OtherSettings", DbType="NVarChar(MAX)")]
		[DataMember(Order=49)]
		public string OtherSettings
		{
			get
			{
				return this._OtherSettings;
			}
			set
			{
				if ((this._OtherSettings != value))
				{
					this.SendPropertyChanging();
					this._OtherSettings = value;
					this.SendPropertyChanged("OtherSettings");
				}
			}
		}

		/// <summary>
		/// Language and TimeZone are stored as plain text up to 100 characters; nothing here parses
		/// or checks them.
		/// </summary>
		[Column(Storage="_Language", DbType="NVarChar(100)")]
		[DataMember(Order=50)]
		public string Language
		{
			get
			{
				return this._Language;
			}
			set
			{
				if ((this._Language != value))
				{
					this.SendPropertyChanging();
					this._Language = value;
					this.SendPropertyChanged("Language");
				}
			}
		}

		[Column(Storage="_TimeZone", DbType="NVarChar(100)")]
		[DataMember(Order=51)]
		public string TimeZone
		{
			get
			{
				return this._TimeZone;
			}
			set
			{
				if ((this._TimeZone != value))
				{
					this.SendPropertyChanging();
					this._TimeZone = value;
					this.SendPropertyChanged("TimeZone");
				}
			}
		}

		/// <summary>
		/// A text column of up to 100 characters, not a numeric key, so leading zeros and letters
		/// are kept as entered.
		/// </summary>
		[Column(Storage="_LTFRB_ID", DbType="NVarChar(100)")]
		[DataMember(Order=52)]
		public string LTFRB_ID
		{
			get
			{
				return this._LTFRB_ID;
			}
			set
			{
				if ((this._LTFRB_ID != value))
				{
					this.SendPropertyChanging();
					this._LTFRB_ID = value;
					this.SendPropertyChanged("LTFRB_ID");
				}
			}
		}

		/// <summary>
		/// One-to-many from this device's ID to the children's Device_ID; EmitDefaultValue=false
		/// lets the serializer skip the member whenever the getter returns null.
		/// </summary>
		[Association(Name="Device_DeviceOdometer", Storage="_DeviceOdometers", ThisKey="ID", OtherKey="Device_ID")]
		[DataMember(Order=53, EmitDefaultValue=false)]
		public EntitySet<DeviceOdometer> DeviceOdometers
		{
			get
			{
				// While serializing, an unloaded set yields null instead of itself, so the
				// serializer does not enumerate it, which with deferred loading would query the
				// database for each device sent; loaded or assigned sets are serialized in full.
				if (serializing && !this._DeviceOdometers.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._DeviceOdometers;
			}
			set
			{
				// Assign replaces the set's contents with the given entities, and the callbacks
				// passed in Initialize keep each added or removed child's Device reference in
				// step.
				this._DeviceOdometers.Assign(value);
			}
		}

		/// <summary>
		/// Same getter pattern as DeviceOdometers, for a separate child table keyed by Device_ID.
		/// </summary>
		[Association(Name="Device_DeviceInitialOdometer", Storage="_DeviceInitialOdometers", ThisKey="ID", OtherKey="Device_ID")]
		[DataMember(Order=54, EmitDefaultValue=false)]
		public EntitySet<DeviceInitialOdometer> DeviceInitialOdometers
		{
			get
			{
				if (serializing && !this._DeviceInitialOdometers.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._DeviceInitialOdometers;
			}
			set
			{
				this._DeviceInitialOdometers.Assign(value);
			}
		}

		[Association(Name="Device_LocationReport", Storage="_LocationReports", ThisKey="ID", OtherKey="Device_ID")]
		[DataMember(Order=55, EmitDefaultValue=false)]
		public EntitySet<LocationReport> LocationReports
		{
			get
			{
				if (serializing && !this._LocationReports.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._LocationReports;
			}
			set
			{
				this._LocationReports.Assign(value);
			}
		}

		/// <summary>
		/// Joins on the child's Device_Id with a lower-case d, unlike the other associations;
		/// OtherKey has to match the member name on DeviceCloud exactly.
		/// </summary>
		[Association(Name="Device_DeviceCloud", Storage="_DeviceClouds", ThisKey="ID", OtherKey="Device_Id")]
		[DataMember(Order=56, EmitDefaultValue=false)]
		public EntitySet<DeviceCloud> DeviceClouds
		{
			get
			{
				if (serializing && !this._DeviceClouds.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._DeviceClouds;
			}
			set
			{
				this._DeviceClouds.Assign(value);
			}
		}

		[Association(Name="Device_DeviceAnalogFuelSetup", Storage="_DeviceAnalogFuelSetups", ThisKey="ID", OtherKey="Device_ID")]
		[DataMember(Order=57, EmitDefaultValue=false)]
		public EntitySet<DeviceAnalogFuelSetup> DeviceAnalogFuelSetups
		{
			get
			{
				if (serializing && !this._DeviceAnalogFuelSetups.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._DeviceAnalogFuelSetups;
			}
			set
			{
				this._DeviceAnalogFuelSetups.Assign(value);
			}
		}

		/// <summary>
		/// The owning group. It has no DataMember, so it is left out of serialization and only
		/// Group_ID travels; IsForeignKey marks Group_ID as the key this reference writes.
		/// </summary>
		[Association(Name="Device_Group_Device", Storage="_Device_Group", ThisKey="Group_ID", OtherKey="ID", IsForeignKey=true)]
		public Device_Group Device_Group
		{
			get
			{
				return this._Device_Group.Entity;
			}
			set
			{
				// The current group is read before anything changes so it can be removed from that
				// group's collection below.
				Device_Group previousValue = this._Device_Group.Entity;
				// Proceeds when the group actually changes, and also when the reference was never
				// loaded or assigned, so assigning null to an unloaded reference still marks it as
				// assigned and locks Group_ID.
				if (((previousValue != value) 
							|| (this._Device_Group.HasLoadedOrAssignedValue == false)))
				{
					// Raised once before the reference, both collections and the key change, so a
					// tracker snapshots the device before any of them.
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removing this device from the old
						// group's collection, so if that removal calls back into this setter with
						// null it finds nothing left to change.
						this._Device_Group.Entity = null;
						previousValue.Devices.Remove(this);
					}
					// Set before adding to the new collection so that, if the add calls back into
					// this setter with the same group, the comparison finds no change.
					this._Device_Group.Entity = value;
					if ((value != null))
					{
						// Adding to the new group's collection keeps both sides of the
						// relationship in step in memory before any save.
						value.Devices.Add(this);
						// Writes the field rather than Group_ID, whose setter would throw now that
						// the reference is assigned; example: moving to a group with ID 7 makes
						// Group_ID read 7 at once.
						this._Group_ID = value.ID;
					}
					else
					{
						// Leaving every group sets the key to null, which is what the nullable Int
						// column stores for an ungrouped device.
						this._Group_ID = default(System.Nullable<int>);
					}
					// Only Device_Group is named in the notification; listeners watching Group_ID
					// get no event of their own when the key changes here.
					this.SendPropertyChanged("Device_Group");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared args object with an empty name for every device instance, so a change
		/// allocates nothing and the Changing event names no property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Called before each setter's write and from the attach and detach callbacks, letting the
		/// change tracker capture the device while it is still unchanged.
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
		/// Raised after the field holds the new value, with the name of the property that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Called by _DeviceOdometers when an odometer is added; pointing the child's Device at
		/// this device keeps the child's side in step, and the same pattern repeats for the other
		/// four sets.
		/// </summary>
		private void attach_DeviceOdometers(DeviceOdometer entity)
		{
			// Marks this device as changing first, because its collection changes even though none
			// of its own columns do.
			this.SendPropertyChanging();
			entity.Device = this;
		}

		/// <summary>
		/// Called when an odometer leaves the set; clears the child's Device so the child no longer
		/// points here.
		/// </summary>
		private void detach_DeviceOdometers(DeviceOdometer entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// Same pairing for initial odometers: attach points the child at this device, detach
		/// clears it.
		/// </summary>
		private void attach_DeviceInitialOdometers(DeviceInitialOdometer entity)
		{
			this.SendPropertyChanging();
			entity.Device = this;
		}

		private void detach_DeviceInitialOdometers(DeviceInitialOdometer entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// Same pairing for location reports, driven by _LocationReports.
		/// </summary>
		private void attach_LocationReports(LocationReport entity)
		{
			this.SendPropertyChanging();
			entity.Device = this;
		}

		private void detach_LocationReports(LocationReport entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// Same pairing for DeviceClouds, whose key member is Device_Id.
		/// </summary>
		private void attach_DeviceClouds(DeviceCloud entity)
		{
			this.SendPropertyChanging();
			entity.Device = this;
		}

		private void detach_DeviceClouds(DeviceCloud entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// Same pairing for analog fuel setups, driven by _DeviceAnalogFuelSetups.
		/// </summary>
		private void attach_DeviceAnalogFuelSetups(DeviceAnalogFuelSetup entity)
		{
			this.SendPropertyChanging();
			entity.Device = this;
		}

		private void detach_DeviceAnalogFuelSetups(DeviceAnalogFuelSetup entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// Sets up the association holders; called from the constructor and from OnDeserializing,
		/// since a deserialized device would otherwise have null sets and the association getters
		/// would throw on them.
		/// </summary>
		private void Initialize()
		{
			// Each set gets its attach and detach callbacks here; a set built without them would
			// not update the child's Device when entities are added or removed.
			this._DeviceOdometers = new EntitySet<DeviceOdometer>(new Action<DeviceOdometer>(this.attach_DeviceOdometers), new Action<DeviceOdometer>(this.detach_DeviceOdometers));
			this._DeviceInitialOdometers = new EntitySet<DeviceInitialOdometer>(new Action<DeviceInitialOdometer>(this.attach_DeviceInitialOdometers), new Action<DeviceInitialOdometer>(this.detach_DeviceInitialOdometers));
			this._LocationReports = new EntitySet<LocationReport>(new Action<LocationReport>(this.attach_LocationReports), new Action<LocationReport>(this.detach_LocationReports));
			this._DeviceClouds = new EntitySet<DeviceCloud>(new Action<DeviceCloud>(this.attach_DeviceClouds), new Action<DeviceCloud>(this.detach_DeviceClouds));
			this._DeviceAnalogFuelSetups = new EntitySet<DeviceAnalogFuelSetup>(new Action<DeviceAnalogFuelSetup>(this.attach_DeviceAnalogFuelSetups), new Action<DeviceAnalogFuelSetup>(this.detach_DeviceAnalogFuelSetups));
			// Resets the group reference to empty, so HasLoadedOrAssignedValue is false and
			// Group_ID can be set directly again.
			this._Device_Group = default(EntityRef<Device_Group>);
		}

		/// <summary>
		/// DataContractSerializer creates the object without running the constructor; this runs
		/// before any member is read, so the sets exist when the serializer assigns them through
		/// the setters.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}

		/// <summary>
		/// Switches the association getters into their serialization mode for the duration of this
		/// write.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			this.serializing = true;
		}

		/// <summary>
		/// Turns the flag off after serialization so normal reads of the association properties see
		/// the live sets again, including deferred loading.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			this.serializing = false;
		}
	}
}
