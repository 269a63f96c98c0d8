/*
 * Maps rows of the dbo.RL_Asset_Device table to objects for LINQ to SQL. Each object links a
 * nullable asset key and a nullable device key, with an assignment time and a current flag. A
 * column setter does nothing when the value is unchanged. Otherwise it raises PropertyChanging
 * before writing and PropertyChanged after, so a change tracker can capture the old value.
 * Assigning Asset rewrites Asset_ID and moves this row between the assets' RL_Asset_Devices
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Pelvotra.M1.Business
{
	[DataContract, Table(Name = "dbo.RL_Asset_Device")]
	public  class RL_Asset_Device : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		

		#region Private Fields
		private int _ID;
		
		private System.Nullable<int> _Asset_ID;
		
		private System.Nullable<int> _Device_ID;
		
		private System.Nullable<System.DateTime> _AssignedDateTime;
		
		private System.Nullable<bool> _IsCurrent;
		
		private EntityRef<Asset> _Asset;
		#endregion


		
		public RL_Asset_Device()
		{
			Initialize();
		}
		
		
		/// <summary>
		/// Identity key generated by the database; AutoSync.OnInsert copies the generated value
		/// back into _ID after an insert, so until then a new object keeps 0 unless set.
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
		
		[DataMember(Order=2)]
		[Column(Storage="_Asset_ID", DbType="Int")]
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
					// Once the Asset reference is loaded or assigned, writing the raw key would
					// let the two disagree, so the setter throws; change the asset through the
					// Asset property instead.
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
		/// No association is mapped on this key, so unlike Asset_ID it can be changed at any time.
		/// </summary>
		[DataMember(Order=3)]
		[Column(Storage="_Device_ID", DbType="Int")]
		public System.Nullable<int> Device_ID
		{
			get
			{
				return this._Device_ID;
			}
			set
			{
				if ((this._Device_ID != value))
				{
					this.SendPropertyChanging();
					this._Device_ID = value;
					this.SendPropertyChanged("Device_ID");
				}
			}
		}
		
		[DataMember(Order=4)]
		[Column(Storage="_AssignedDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> AssignedDateTime
		{
			get
			{
				return this._AssignedDateTime;
			}
			set
			{
				if ((this._AssignedDateTime != value))
				{
					this.SendPropertyChanging();
					this._AssignedDateTime = value;
					this.SendPropertyChanged("AssignedDateTime");
				}
			}
		}
		
		[DataMember(Order=5)]
		[Column(Storage="_IsCurrent", DbType="Bit")]
		public System.Nullable<bool> IsCurrent
		{
			get
			{
				return this._IsCurrent;
			}
			set
			{
				if ((this._IsCurrent != value))
				{
					this.SendPropertyChanging();
					this._IsCurrent = value;
					this.SendPropertyChanged("IsCurrent");
				}
			}
		}
		
		[Association(Name="Asset_RL_Asset_Device", Storage="_Asset", ThisKey="Asset_ID", OtherKey="ID", IsForeignKey=true)]
		public Asset Asset
		{
			get
			{
				return this._Asset.Entity;
			}
			set
			{
				Asset previousValue = this._Asset.Entity;
				// The second test lets a first assignment run even when it equals the current
				// entity, so setting null on a fresh object still records the reference as
				// assigned and clears Asset_ID.
				if (((previousValue != value) 
							|| (this._Asset.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is emptied before the old asset's collection drops this
						// row, so the link is already gone while that collection changes.
						this._Asset.Entity = null;
						previousValue.RL_Asset_Devices.Remove(this);
					}
					this._Asset.Entity = value;
					if ((value != null))
					{
						value.RL_Asset_Devices.Add(this);
						// Written to the field directly, bypassing the Asset_ID setter and its
						// exception, and only an "Asset" change is announced; an asset with ID 7
						// sets Asset_ID to 7, and null resets it to null.
						this._Asset_ID = value.ID;
					}
					else
					{
						this._Asset_ID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Asset");
				}
			}
		}
		#region INotifyPropertyChanging Members
		 

		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging call, so
		/// handlers learn that the object is about to change but not which member.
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
			this._Asset = default(EntityRef<Asset>);
		}
		
		/// <summary>
		/// Data contract deserialization does not run the constructor, so this hook resets the
		/// EntityRef before members are read in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
