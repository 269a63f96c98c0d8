/*
 * Maps dbo.Personnel: the person details of an Asset of type PERSONNEL, joined on Asset_ID.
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
	/// Two associations meet here. Asset is the foreign-key reference reached through Asset_ID and
	/// is not serialized. RL_Vehicle_Personnels holds the link rows whose Personnel_ID equals this
	/// ID and is serialized when loaded.
	/// </summary>
	[DataContract, Table(Name = "dbo.Personnel")]
	public class Personnel : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _Asset_ID;

		private string _FirstName;

		private string _MiddleName;

		private string _LastName;

		private string _Alias;

		private System.Nullable<System.DateTime> _Birthdate;

		private System.Nullable<bool> _IsDriver;

		private string _LicenseNo;

		private System.Nullable<System.DateTime> _LicenseExpiration;

		private string _OtherInfo;

		private System.Nullable<bool> _Flag;

		/// <summary>
		/// Link rows pairing this person with vehicles. Initialize creates the set with callbacks
		/// that point each added or removed row at this person or at null.
		/// </summary>
		private EntitySet<RL_Vehicle_Personnel> _RL_Vehicle_Personnels;

		/// <summary>
		/// Reference to the owning Asset. While it is loaded or assigned, the Asset_ID setter
		/// refuses direct changes.
		/// </summary>
		private EntityRef<Asset> _Asset;

		/// <summary>
		/// True only during a serialization pass, between OnSerializing and OnSerialized.
		/// </summary>
		private bool serializing;
		#endregion

		/// <summary>
		/// Initialize creates the link-row set and resets the Asset reference; without it
		/// RL_Vehicle_Personnels would be null.
		/// </summary>
		public Personnel()
		{
			Initialize();
		}

		/// <summary>
		/// IDENTITY column assigned by the database on insert and copied back by AutoSync.OnInsert,
		/// so an unsaved Personnel reads 0.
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
					// With the Asset reference loaded or assigned, changing the key directly
					// throws ForeignKeyReferenceAlreadyHasValueException; setting Asset updates
					// both the reference and the key.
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
		/// Name columns are NVarChar(50). The setters take any length, but SQL Server rejects
		/// longer values when they are submitted.
		/// </summary>
		[Column(Storage="_FirstName", DbType="NVarChar(50)")]
		[DataMember(Order=3)]
		public string FirstName
		{
			get
			{
				return this._FirstName;
			}
			set
			{
				if ((this._FirstName != value))
				{
					this.SendPropertyChanging();
					this._FirstName = value;
					this.SendPropertyChanged("FirstName");
				}
			}
		}

		[Column(Storage="_MiddleName", DbType="NVarChar(50)")]
		[DataMember(Order=4)]
		public string MiddleName
		{
			get
			{
				return this._MiddleName;
			}
			set
			{
				if ((this._MiddleName != value))
				{
					this.SendPropertyChanging();
					this._MiddleName = value;
					this.SendPropertyChanged("MiddleName");
				}
			}
		}

		[Column(Storage="_LastName", DbType="NVarChar(50)")]
		[DataMember(Order=5)]
		public string LastName
		{
			get
			{
				return this._LastName;
			}
			set
			{
				if ((this._LastName != value))
				{
					this.SendPropertyChanging();
					this._LastName = value;
					this.SendPropertyChanged("LastName");
				}
			}
		}

		[Column(Storage="_Alias", DbType="NVarChar(50)")]
		[DataMember(Order=6)]
		public string Alias
		{
			get
			{
				return this._Alias;
			}
			set
			{
				if ((this._Alias != value))
				{
					this.SendPropertyChanging();
					this._Alias = value;
					this.SendPropertyChanged("Alias");
				}
			}
		}

		/// <summary>
		/// SQL Server datetime holds dates from 1753 onward, so an unset DateTime.MinValue fails on
		/// submit; null is the storable way to leave it blank.
		/// </summary>
		[Column(Storage="_Birthdate", DbType="DateTime")]
		[DataMember(Order=7)]
		public System.Nullable<System.DateTime> Birthdate
		{
			get
			{
				return this._Birthdate;
			}
			set
			{
				if ((this._Birthdate != value))
				{
					this.SendPropertyChanging();
					this._Birthdate = value;
					this.SendPropertyChanged("Birthdate");
				}
			}
		}

		/// <summary>
		/// Three-state value: a test of IsDriver == true excludes both false and null rows.
		/// </summary>
		[Column(Storage="_IsDriver", DbType="Bit")]
		[DataMember(Order=8)]
		public System.Nullable<bool> IsDriver
		{
			get
			{
				return this._IsDriver;
			}
			set
			{
				if ((this._IsDriver != value))
				{
					this.SendPropertyChanging();
					this._IsDriver = value;
					this.SendPropertyChanged("IsDriver");
				}
			}
		}

		[Column(Storage="_LicenseNo", DbType="NVarChar(50)")]
		[DataMember(Order=9)]
		public string LicenseNo
		{
			get
			{
				return this._LicenseNo;
			}
			set
			{
				if ((this._LicenseNo != value))
				{
					this.SendPropertyChanging();
					this._LicenseNo = value;
					this.SendPropertyChanged("LicenseNo");
				}
			}
		}

		/// <summary>
		/// Same datetime range rule as Birthdate: values before 1753 cannot be stored, but null
		/// can.
		/// </summary>
		[Column(Storage="_LicenseExpiration", DbType="DateTime")]
		[DataMember(Order=10)]
		public System.Nullable<System.DateTime> LicenseExpiration
		{
			get
			{
				return this._LicenseExpiration;
			}
			set
			{
				if ((this._LicenseExpiration != value))
				{
					this.SendPropertyChanging();
					this._LicenseExpiration = value;
					this.SendPropertyChanged("LicenseExpiration");
				}
			}
		}

		[Column(Storage="_OtherInfo", DbType="NVarChar(500)")]
		[DataMember(Order=11)]
		public string OtherInfo
		{
			get
			{
				return this._OtherInfo;
			}
			set
			{
				if ((this._OtherInfo != value))
				{
					this.SendPropertyChanging();
					this._OtherInfo = value;
					this.SendPropertyChanged("OtherInfo");
				}
			}
		}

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
		/// OtherKey Personnel_ID: the set holds every link row whose Personnel_ID equals this ID.
		/// EmitDefaultValue=false drops the member from the output when the getter returns null.
		/// </summary>
		[Association(Name="Personnel_RL_Vehicle_Personnel", Storage="_RL_Vehicle_Personnels", ThisKey="ID", OtherKey="Personnel_ID")]
		[DataMember(Order=13, EmitDefaultValue=false)]
		public EntitySet<RL_Vehicle_Personnel> RL_Vehicle_Personnels
		{
			get
			{
				// While serializing, a set that was never loaded returns null, so the serializer
				// does not start a deferred load and omits the member.
				if (serializing && !this._RL_Vehicle_Personnels.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._RL_Vehicle_Personnels;
			}
			set
			{
				// Refills the existing set rather than replacing it, so the attach and detach
				// callbacks created in Initialize keep working.
				this._RL_Vehicle_Personnels.Assign(value);
			}
		}

		[Association(Name="Asset_Personnel", Storage="_Asset", ThisKey="Asset_ID", OtherKey="ID", IsForeignKey=true)]
		public Asset Asset
		{
			get
			{
				return this._Asset.Entity;
			}
			set
			{
				Asset previousValue = this._Asset.Entity;
				// Skips the update when the same loaded asset is reassigned. A first assignment,
				// even of null, still goes through and marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._Asset.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removing from the old asset's
						// Personnels, so a callback that sets this property to null sees no change
						// and does not loop.
						this._Asset.Entity = null;
						previousValue.Personnels.Remove(this);
					}
					this._Asset.Entity = value;
					if ((value != null))
					{
						// Registers this person in the new asset's Personnels, then copies its
						// key. For example, an asset with ID 15 makes Asset_ID 15.
						value.Personnels.Add(this);
						this._Asset_ID = value.ID;
					}
					else
					{
						// With no asset the key becomes null, and SubmitChanges writes NULL to
						// Asset_ID.
						this._Asset_ID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("Asset");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared args with an empty property name, reused by every SendPropertyChanging call on
		/// every Personnel.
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
		/// Runs for each link row added to RL_Vehicle_Personnels. It points the row back at this
		/// person, and PropertyChanging is raised first because this object's collection is
		/// changing.
		/// </summary>
		private void attach_RL_Vehicle_Personnels(RL_Vehicle_Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Personnel = this;
		}

		/// <summary>
		/// Runs for each link row removed from the set and clears that row's Personnel reference.
		/// </summary>
		private void detach_RL_Vehicle_Personnels(RL_Vehicle_Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Personnel = null;
		}

		private void Initialize()
		{
			// Both callbacks are bound to this instance, which is why the set has to be rebuilt
			// after deserialization rather than carried over.
			this._RL_Vehicle_Personnels = new EntitySet<RL_Vehicle_Personnel>(new Action<RL_Vehicle_Personnel>(this.attach_RL_Vehicle_Personnels), new Action<RL_Vehicle_Personnel>(this.detach_RL_Vehicle_Personnels));
			this._Asset = default(EntityRef<Asset>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			// DataContractSerializer does not call the constructor, so the set and reference are
			// created here before member values are read in.
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			// Set before any member is written, so the RL_Vehicle_Personnels getter can answer
			// null for an unloaded set.
			this.serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			// Reset after writing, so later reads of RL_Vehicle_Personnels return the set and may
			// load it.
			this.serializing = false;
		}
	}
}
