/*
 * Maps dbo.OtherAsset: the details of an Asset of type OTHER, joined on Asset_ID.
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
	/// Only the column fields are DataMembers; the Asset reference is not, so the serialized form
	/// carries Asset_ID without the parent Asset object.
	/// </summary>
	[DataContract, Table(Name = "dbo.OtherAsset")]
	public class OtherAsset : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _Asset_ID;

		private string _UID;

		private string _Name;

		private string _OtherInfo;

		private System.Nullable<bool> _Flag;

		/// <summary>
		/// Empty and unloaded after Initialize. While it holds a loaded or assigned value, Asset_ID
		/// is locked to it.
		/// </summary>
		private EntityRef<Asset> _Asset;

		#endregion

		public OtherAsset()
		{
			Initialize();
		}

		/// <summary>
		/// Database-generated key, copied back after insert; an unsaved OtherAsset reads 0.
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
					// Keeps the key and the reference consistent: with Asset loaded or assigned,
					// writing a different Asset_ID throws. Writing the same value never reaches
					// this check because the outer comparison skips it.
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
		/// NVarChar(50): the setter accepts any length, but SQL Server rejects a longer string when
		/// SubmitChanges writes it.
		/// </summary>
		[Column(Storage="_UID", DbType="NVarChar(50)")]
		[DataMember(Order=3)]
		public string UID
		{
			get
			{
				return this._UID;
			}
			set
			{
				if ((this._UID != value))
				{
					this.SendPropertyChanging();
					this._UID = value;
					this.SendPropertyChanged("UID");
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

		/// <summary>
		/// Up to 500 characters in the column; null is allowed and is stored as NULL.
		/// </summary>
		[Column(Storage="_OtherInfo", DbType="NVarChar(500)")]
		[DataMember(Order=5)]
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
		[DataMember(Order=6)]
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

		[Association(Name="Asset_OtherAsset", Storage="_Asset", ThisKey="Asset_ID", OtherKey="ID", IsForeignKey=true)]
		public Asset Asset
		{
			get
			{
				return this._Asset.Entity;
			}
			set
			{
				Asset previousValue = this._Asset.Entity;
				// Runs when a different asset is given or nothing was loaded yet; reassigning the
				// already-loaded asset does nothing and raises no events.
				if (((previousValue != value) 
							|| (this._Asset.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old asset's OtherAssets.Remove, so a
						// callback into this setter finds nothing left to change.
						this._Asset.Entity = null;
						previousValue.OtherAssets.Remove(this);
					}
					this._Asset.Entity = value;
					if ((value != null))
					{
						// Adding to the new asset's OtherAssets keeps the parent's collection in
						// step. The key is then copied, so an asset with ID 7 gives Asset_ID 7.
						value.OtherAssets.Add(this);
						this._Asset_ID = value.ID;
					}
					else
					{
						// Detaching by assigning null leaves Asset_ID null, so SubmitChanges
						// writes NULL to the column.
						this._Asset_ID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("Asset");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// A single shared instance with an empty name tells listeners only that the object is
		/// changing, not which property.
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

		private void Initialize()
		{
			// Resets to an empty EntityRef, so Asset reads null and Asset_ID can be written freely
			// until a reference is assigned.
			this._Asset = default(EntityRef<Asset>);
		}

		/// <summary>
		/// The serializer bypasses the constructor; this restores the reference field before
		/// members are read in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
