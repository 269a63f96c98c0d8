/*
 * Maps dbo.Vehicle: the vehicle details of an Asset of type VEHICLE, joined on Asset_ID.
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

namespace Pelvotra.M1.Business
{
	/// <summary>
	/// Maps vehicle columns plus two associations: the Asset reference through Asset_ID, which is
	/// not serialized, and the set of link rows whose Vehicle_ID equals this ID.
	/// </summary>
	[DataContract, Table(Name = "dbo.Vehicle")]
	public class Vehicle : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _Asset_ID;

		private string _PlateNo;

		private string _Model;

		private string _Make;

		private System.Nullable<int> _YearModel;

		private System.Nullable<int> _Type;

		private string _ChasisSerial;

		private string _EngineSerial;

		private System.Nullable<double> _FuelRate;

		private System.Nullable<double> _MaxFuelCapacity;

		private System.Nullable<bool> _Flag;

		/// <summary>
		/// Link rows pairing this vehicle with personnel. Its attach and detach callbacks, created
		/// in Initialize, set or clear each row's Vehicle.
		/// </summary>
		private EntitySet<RL_Vehicle_Personnel> _RL_Vehicle_Personnels;

		/// <summary>
		/// The owning Asset. While it is loaded or assigned, Asset_ID can only change through this
		/// reference.
		/// </summary>
		private EntityRef<Asset> _Asset;

		/// <summary>
		/// Marks an ongoing serialization pass; the RL_Vehicle_Personnels getter checks it to avoid
		/// a deferred load.
		/// </summary>
		private bool serializing;
		#endregion

		/// <summary>
		/// Initialize must run here, since the link-row set is created nowhere else and the getter
		/// would otherwise return null.
		/// </summary>
		public Vehicle()
		{
			Initialize();
		}

		/// <summary>
		/// The database fills this on insert and AutoSync.OnInsert copies it back; an unsaved
		/// Vehicle reads 0.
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

		[Column(Storage="_Asset_ID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Asset_ID
		{
			get
			{
				return this._Asset_ID;
			}
			set
			{
				if ((this._Asset_ID != value))
				{
					// Writing a different key after the Asset reference is loaded or assigned
					// throws ForeignKeyReferenceAlreadyHasValueException; reassign Asset instead.
					if (this._Asset.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Asset_ID = value;
					this.SendPropertyChanged("Asset_ID");
				}
			}
		}

		/// <summary>
		/// NVarChar(50); longer strings are accepted by the setter and rejected by SQL Server on
		/// submit.
		/// </summary>
		[Column(Storage="_PlateNo", DbType="NVarChar(50)")]
		[DataMember(Order=3)]
		public string PlateNo
		{
			get
			{
				return this._PlateNo;
			}
			set
			{
				if ((this._PlateNo != value))
				{
					this.SendPropertyChanging();
					this._PlateNo = value;
					this.SendPropertyChanged("PlateNo");
				}
			}
		}

		[Column(Storage="_Model", DbType="NVarChar(50)")]
		[DataMember(Order=4)]
		public string Model
		{
			get
			{
				return this._Model;
			}
			set
			{
				if ((this._Model != value))
				{
					this.SendPropertyChanging();
					this._Model = value;
					this.SendPropertyChanged("Model");
				}
			}
		}

		[Column(Storage="_Make", DbType="NVarChar(50)")]
		[DataMember(Order=5)]
		public string Make
		{
			get
			{
				return this._Make;
			}
			set
			{
				if ((this._Make != value))
				{
					this.SendPropertyChanging();
					this._Make = value;
					this.SendPropertyChanged("Make");
				}
			}
		}

		/// <summary>
		/// Plain Int column with no range check; null is stored as NULL.
		/// </summary>
		[Column(Storage="_YearModel", DbType="Int")]
		[DataMember(Order=6)]
		public System.Nullable<int> YearModel
		{
			get
			{
				return this._YearModel;
			}
			set
			{
				if ((this._YearModel != value))
				{
					this.SendPropertyChanging();
					this._YearModel = value;
					this.SendPropertyChanged("YearModel");
				}
			}
		}

		/// <summary>
		/// Plain Int column with no range check, stored as given.
		/// </summary>
		[Column(Storage="_Type", DbType="Int")]
		[DataMember(Order=7)]
		public System.Nullable<int> Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}

		[Column(Storage="_ChasisSerial", DbType="NVarChar(50)")]
		[DataMember(Order=8)]
		public string ChasisSerial
		{
			get
			{
				return this._ChasisSerial;
			}
			set
			{
				if ((this._ChasisSerial != value))
				{
					this.SendPropertyChanging();
					this._ChasisSerial = value;
					this.SendPropertyChanged("ChasisSerial");
				}
			}
		}

		[Column(Storage="_EngineSerial", DbType="NVarChar(50)")]
		[DataMember(Order=9)]
		public string EngineSerial
		{
			get
			{
				return this._EngineSerial;
			}
			set
			{
				if ((this._EngineSerial != value))
				{
					this.SendPropertyChanging();
					this._EngineSerial = value;
					this.SendPropertyChanged("EngineSerial");
				}
			}
		}

		/// <summary>
		/// SQL Float read as double, so stored values may differ slightly from the decimal figures
		/// that were entered.
		/// </summary>
		[Column(Storage="_FuelRate", DbType="Float")]
		[DataMember(Order=10)]
		public System.Nullable<double> FuelRate
		{
			get
			{
				return this._FuelRate;
			}
			set
			{
				if ((this._FuelRate != value))
				{
					this.SendPropertyChanging();
					this._FuelRate = value;
					this.SendPropertyChanged("FuelRate");
				}
			}
		}

		/// <summary>
		/// Another Float column; nothing here relates it to FuelRate or checks that it is positive.
		/// </summary>
		[Column(Storage="_MaxFuelCapacity", DbType="Float")]
		[DataMember(Order=11)]
		public System.Nullable<double> MaxFuelCapacity
		{
			get
			{
				return this._MaxFuelCapacity;
			}
			set
			{
				if ((this._MaxFuelCapacity != value))
				{
					this.SendPropertyChanging();
					this._MaxFuelCapacity = value;
					this.SendPropertyChanged("MaxFuelCapacity");
				}
			}
		}

		/// <summary>
		/// Nullable bit, so three states; Flag.Value throws when the column is NULL.
		/// </summary>
		[Column(Storage="_Flag", DbType="Bit")]
		[DataMember(Order=12)]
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
		/// OtherKey Vehicle_ID: the set holds every link row whose Vehicle_ID equals this ID.
		/// EmitDefaultValue=false lets a null getter result drop the member from the output.
		/// </summary>
		[Association(Name="Vehicle_RL_Vehicle_Personnel", Storage="_RL_Vehicle_Personnels", ThisKey="ID", OtherKey="Vehicle_ID")]
		[DataMember(Order=13, EmitDefaultValue=false)]
		public EntitySet<RL_Vehicle_Personnel> RL_Vehicle_Personnels
		{
			get
			{
				// An unloaded set during serialization comes back as null, so writing a Vehicle
				// does not query its link rows.
				if (serializing && !this._RL_Vehicle_Personnels.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._RL_Vehicle_Personnels;
			}
			set
			{
				// Assign refills the existing EntitySet, keeping the callbacks that update each
				// row's Vehicle reference.
				this._RL_Vehicle_Personnels.Assign(value);
			}
		}

		[Association(Name="Asset_Vehicle", Storage="_Asset", ThisKey="Asset_ID", OtherKey="ID", IsForeignKey=true)]
		public Asset Asset
		{
			get
			{
				return this._Asset.Entity;
			}
			set
			{
				Asset previousValue = this._Asset.Entity;
				// Reassigning the already-loaded asset is skipped. Any other assignment, including
				// a first null, raises the events and updates the key.
				if (((previousValue != value) 
							|| (this._Asset.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared first so that removing from the old asset's Vehicles, if it
						// calls back with null, meets the guard and stops.
						this._Asset.Entity = null;
						previousValue.Vehicles.Remove(this);
					}
					this._Asset.Entity = value;
					if ((value != null))
					{
						// Adds this vehicle to the new asset's Vehicles and copies the key; an
						// asset with ID 3 gives Asset_ID 3.
						value.Vehicles.Add(this);
						this._Asset_ID = value.ID;
					}
					else
					{
						// Detaching from every asset leaves Asset_ID null.
						this._Asset_ID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("Asset");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared empty-name args: listeners learn that some property of this Vehicle is about to
		/// change, not which one.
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

		/// <summary>
		/// Called for each link row added to the set. It points the row's Vehicle at this instance
		/// after announcing the change.
		/// </summary>
		private void attach_RL_Vehicle_Personnels(RL_Vehicle_Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Vehicle = this;
		}

		/// <summary>
		/// Called for each link row removed from the set; it clears the row's Vehicle reference.
		/// </summary>
		private void detach_RL_Vehicle_Personnels(RL_Vehicle_Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Vehicle = null;
		}

		private void Initialize()
		{
			// The callbacks capture this instance, so a deserialized Vehicle needs a fresh set;
			// the Asset reference is reset to empty at the same time.
			this._RL_Vehicle_Personnels = new EntitySet<RL_Vehicle_Personnel>(new Action<RL_Vehicle_Personnel>(this.attach_RL_Vehicle_Personnels), new Action<RL_Vehicle_Personnel>(this.detach_RL_Vehicle_Personnels));
			this._Asset = default(EntityRef<Asset>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			// DataContractSerializer skips constructors; this recreates the set and reference
			// before member values are read in.
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			// Turned on before members are written so unloaded link rows are skipped rather than
			// loaded.
			this.serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			// Turned off after writing so later reads return the live set again.
			this.serializing = false;
		}
	}
}
