/*
 * Maps dbo.FuelRecord: one fuel purchase (volume and amount) for the asset named by AssetID.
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
	/// Only the column fields are DataMembers; the Asset reference, which is the foreign-key side
	/// of Asset_FuelRecord, is not, so a serialized record carries AssetID but no Asset object.
	/// </summary>
	[DataContract, Table(Name = "dbo.FuelRecord")]
	public class FuelRecord : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _AssetID;

		private System.Nullable<double> _FuelValue;

		private System.Nullable<double> _AmountValue;

		private System.Nullable<System.DateTime> _DateTimePurchased;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		/// <summary>
		/// Empty and unloaded after Initialize. Once it has a loaded or assigned value, AssetID can
		/// no longer be written directly.
		/// </summary>
		private EntityRef<Asset> _Asset;

		#endregion

		public FuelRecord()
		{
			Initialize();
		}

		/// <summary>
		/// Filled by the database on insert and copied back by AutoSync.OnInsert; a record not yet
		/// submitted reads 0.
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

		[Column(Storage="_AssetID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> AssetID
		{
			get
			{
				return this._AssetID;
			}
			set
			{
				if ((this._AssetID != value))
				{
					// Once the Asset reference is loaded or assigned, the key must follow it. A
					// direct change then throws ForeignKeyReferenceAlreadyHasValueException, so
					// change the key by setting Asset instead.
					if (this._Asset.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._AssetID = value;
					this.SendPropertyChanged("AssetID");
				}
			}
		}

		/// <summary>
		/// SQL Float maps to double, so values carry binary rounding. Comparing two of them with ==
		/// can fail where the decimal amounts look equal.
		/// </summary>
		[Column(Storage="_FuelValue", DbType="Float")]
		[DataMember(Order=3)]
		public System.Nullable<double> FuelValue
		{
			get
			{
				return this._FuelValue;
			}
			set
			{
				if ((this._FuelValue != value))
				{
					this.SendPropertyChanging();
					this._FuelValue = value;
					this.SendPropertyChanged("FuelValue");
				}
			}
		}

		[Column(Storage="_AmountValue", DbType="Float")]
		[DataMember(Order=4)]
		public System.Nullable<double> AmountValue
		{
			get
			{
				return this._AmountValue;
			}
			set
			{
				if ((this._AmountValue != value))
				{
					this.SendPropertyChanging();
					this._AmountValue = value;
					this.SendPropertyChanged("AmountValue");
				}
			}
		}

		[Column(Storage="_DateTimePurchased", DbType="DateTime")]
		[DataMember(Order=5)]
		public System.Nullable<System.DateTime> DateTimePurchased
		{
			get
			{
				return this._DateTimePurchased;
			}
			set
			{
				if ((this._DateTimePurchased != value))
				{
					this.SendPropertyChanging();
					this._DateTimePurchased = value;
					this.SendPropertyChanged("DateTimePurchased");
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

		[Association(Name="Asset_FuelRecord", Storage="_Asset", ThisKey="AssetID", OtherKey="ID", IsForeignKey=true)]
		public Asset Asset
		{
			get
			{
				return this._Asset.Entity;
			}
			set
			{
				Asset previousValue = this._Asset.Entity;
				// Proceeds when a different asset is given, or when the reference was never loaded
				// or assigned. Because of the second case, even a first assignment of null marks
				// the reference as assigned.
				if (((previousValue != value) 
							|| (this._Asset.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the record is removed from the old
						// asset's FuelRecords. If that removal calls back into this setter with
						// null, the guard above then sees no change and stops.
						this._Asset.Entity = null;
						previousValue.FuelRecords.Remove(this);
					}
					this._Asset.Entity = value;
					if ((value != null))
					{
						value.FuelRecords.Add(this);
						// The key is copied from the entity: assigning an Asset whose ID is 42
						// sets AssetID to 42, while assigning null takes the else branch and
						// leaves AssetID null.
						this._AssetID = value.ID;
					}
					else
					{
						this._AssetID = default(System.Nullable<int>);
					}
					// Only "Asset" is announced; a listener watching AssetID gets no separate
					// notice even though that field changed too.
					this.SendPropertyChanged("Asset");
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
			// A default EntityRef has no entity and no deferred source, so Asset reads null until
			// something is assigned.
			this._Asset = default(EntityRef<Asset>);
		}

		/// <summary>
		/// DataContractSerializer skips the constructor, so this resets the reference before member
		/// values are filled in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
