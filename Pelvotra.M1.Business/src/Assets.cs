/*
 * Maps the dbo.Asset and dbo.AssetCategory tables to LINQ to SQL entities that can also travel as
 * WCF data contracts. Each column setter does nothing when the value is unchanged; otherwise it
 * raises PropertyChanging, stores the value, then raises PropertyChanged, so a DataContext
 * tracking the entity sees the change. Parent references (AssetCategory, AssetGroup) and child
 * EntitySets keep both ends of a relationship and the foreign-key column in step through the
 * setters and the attach/detach callbacks. During serialization a flag makes child sets that were
 * never loaded read as null, so they are left out of the payload instead of being enumerated.
 * Deserialization re-runs Initialize, because the serializer does not call the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Pelvotra.M1.Business {
	/// <summary>
	/// Base for the entities here; its EntityStatus is serialized along with every derived entity.
	/// </summary>
	[DataContract]
	public class BaseEntity
	{
		[DataMember]
		public EEntityStatus EntityStatus { get; set; }
	}


	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Asset")]
	[DataContract]
	public class Asset : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
        /// <summary>
        /// Not a mapped column, so it is never read from or written to the table; it exists only in
        /// memory and in the serialized contract.
        /// </summary>
        [DataMember]
        public int CurrentAssignedDeviceId
        {
            get { return m_nCurrentDeviceId; }
            set { m_nCurrentDeviceId = value; }
        }
        /// <summary>
        /// The -1 default applies to instances built by the constructor. The serializer skips field
        /// initializers, so a deserialized instance takes this value from the payload instead.
        /// </summary>
        private int m_nCurrentDeviceId = -1;

		private int _ID;

		private System.Nullable<int> _Type;

		private System.Nullable<int> _Category;

		private System.Nullable<int> _Group;

		private System.Nullable<bool> _Flag;

		private string _IconFile;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<System.DateTime> _DateTimeLastModified;

		/// <summary>
		/// The child collections are created in Initialize, each with callbacks that set or clear
		/// the child's back-reference to this asset.
		/// </summary>
		private EntitySet<OtherAsset> _OtherAssets;

		private EntitySet<Personnel> _Personnels;

		private EntitySet<RL_Asset_Device> _RL_Asset_Devices;

		private EntitySet<Vehicle> _Vehicles;

		private EntitySet<FuelRecord> _FuelRecords;

		/// <summary>
		/// Parent references start as default structs, so HasLoadedOrAssignedValue is false until
		/// the entity is loaded or a setter assigns one.
		/// </summary>
		private EntityRef<AssetCategory> _AssetCategory;

		private EntityRef<AssetGroup> _AssetGroup;

		/// <summary>
		/// True only between OnSerializing and OnSerialized; the collection getters read it.
		/// </summary>
		private bool serializing;

		public Asset()
		{
			this.Initialize();
		}

		/// <summary>
		/// Identity key. AutoSync.OnInsert copies the database-generated value back into _ID after
		/// an insert, so a new Asset holds 0 until it is submitted.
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
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="Int")]
        [DataMember(Order = 2)]
        public System.Nullable<int> Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				// Nullable comparison is lifted: null against null counts as equal, so no events
				// fire; null against 5 counts as different.
				if ((this._Type != value))
				{
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Category", DbType="Int")]
        [DataMember(Order = 3)]
        public System.Nullable<int> Category
		{
			get
			{
				return this._Category;
			}
			set
			{
				if ((this._Category != value))
				{
					// Once the AssetCategory reference is loaded or assigned, the key must be
					// changed through AssetCategory. Otherwise the column and the referenced
					// object could disagree, for example Category 3 while AssetCategory.ID is 7.
					if (this._AssetCategory.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Category = value;
					this.SendPropertyChanged("Category");
				}
			}
		}
		
		/// <summary>
		/// The column name is bracketed because GROUP is a reserved word in SQL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="[Group]", Storage="_Group", DbType="Int")]
        [DataMember(Order = 4)]
        public System.Nullable<int> Group
		{
			get
			{
				return this._Group;
			}
			set
			{
				if ((this._Group != value))
				{
					if (this._AssetGroup.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Group = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Flag", DbType="Bit")]
        [DataMember(Order = 5)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IconFile", DbType="NVarChar(50)")]
        [DataMember(Order = 6)]
        public string IconFile
		{
			get
			{
				return this._IconFile;
			}
			set
			{
				if ((this._IconFile != value))
				{
					this.SendPropertyChanging();
					this._IconFile = value;
					this.SendPropertyChanged("IconFile");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Account_ID", DbType="Int")]
        [DataMember(Order = 7)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTimeLastModified", DbType="DateTime")]
        [DataMember(Order = 8)]
        public System.Nullable<System.DateTime> DateTimeLastModified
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
		/// Assign replaces the set's contents, which runs detach_OtherAssets for removed items and
		/// attach_OtherAssets for added ones.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Asset_OtherAsset", Storage="_OtherAssets", ThisKey="ID", OtherKey="Asset_ID")]
        [DataMember(Order = 9, EmitDefaultValue = false)]
        public EntitySet<OtherAsset> OtherAssets
		{
			get
			{
				// Returning null here lets EmitDefaultValue=false omit the member. Handing back
				// the unloaded set could cause it to be enumerated and loaded while being written
				// out.
				if (serializing && !_OtherAssets.HasLoadedOrAssignedValues)
				{
					return null;
				}

				return this._OtherAssets;
			}
			set
			{
				this._OtherAssets.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Asset_Personnel", Storage="_Personnels", ThisKey="ID", OtherKey="Asset_ID")]
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public EntitySet<Personnel> Personnels
		{
			get
			{
				if (serializing && !_Personnels.HasLoadedOrAssignedValues)
				{
					return null;
				}

				return this._Personnels;
			}
			set
			{
				this._Personnels.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Asset_RL_Asset_Device", Storage="_RL_Asset_Devices", ThisKey="ID", OtherKey="Asset_ID")]
        [DataMember(Order = 11, EmitDefaultValue = false)]
        public EntitySet<RL_Asset_Device> RL_Asset_Devices
		{
			get
			{
				if (serializing && !_RL_Asset_Devices.HasLoadedOrAssignedValues)
				{
					return null;
				}
				
				return this._RL_Asset_Devices;
			}
			set
			{
				this._RL_Asset_Devices.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Asset_Vehicle", Storage="_Vehicles", ThisKey="ID", OtherKey="Asset_ID")]
        [DataMember(Order = 12, EmitDefaultValue = false)]
        public EntitySet<Vehicle> Vehicles
		{
			get
			{
				if (serializing && !_Vehicles.HasLoadedOrAssignedValues)
				{
					return null;
				}

				return this._Vehicles;
			}
			set
			{
				this._Vehicles.Assign(value);
			}
		}

		/// <summary>
		/// Unlike the other child associations, this one matches ID against a column named AssetID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Asset_FuelRecord", Storage="_FuelRecords", ThisKey="ID", OtherKey="AssetID")]
        [DataMember(Order = 13, EmitDefaultValue = false)]
        public EntitySet<FuelRecord> FuelRecords
		{
			get
			{
				if (serializing && !_FuelRecords.HasLoadedOrAssignedValues)
				{
					return null;
				}
				
				return this._FuelRecords;
			}
			set
			{
				this._FuelRecords.Assign(value);
			}
		}
		
		/// <summary>
		/// Not a DataMember, so only the Category number is serialized, not the category object.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AssetCategory_Asset", Storage="_AssetCategory", ThisKey="Category", OtherKey="ID", IsForeignKey=true)]
		public AssetCategory AssetCategory
		{
			get
			{
				return this._AssetCategory.Entity;
			}
			set
			{
				AssetCategory previousValue = this._AssetCategory.Entity;
				// The second condition lets a first assignment go through even when it equals the
				// current Entity (for example null). That marks the reference as assigned, which
				// then blocks direct writes to Category.
				if (((previousValue != value) 
							|| (this._AssetCategory.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The entity is cleared before Remove. Remove runs the old category's
						// detach_Assets, which sets this property to null; that nested call then
						// finds null equal to null with the reference already assigned, so it
						// returns without recursing.
						this._AssetCategory.Entity = null;
						previousValue.Assets.Remove(this);
					}
					// Entity is set before Add for the same reason. attach_Assets assigns this
					// same category back, and the nested call sees no change and does nothing.
					this._AssetCategory.Entity = value;
					if ((value != null))
					{
						value.Assets.Add(this);
						// The field is written directly because the Category setter would now
						// throw, since the reference is assigned. For example, assigning a
						// category with ID 7 leaves Category = 7 and puts the asset in that
						// category's Assets.
						this._Category = value.ID;
					}
					else
					{
						// Setting the reference to null also clears the foreign-key column.
						this._Category = default(Nullable<int>);
					}
					this.SendPropertyChanged("AssetCategory");
				}
			}
		}
		
		/// <summary>
		/// Follows the same steps as AssetCategory, keeping _Group and the group's Assets set in
		/// step.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AssetGroup_Asset", Storage="_AssetGroup", ThisKey="Group", OtherKey="ID", IsForeignKey=true)]
		public AssetGroup AssetGroup
		{
			get
			{
				return this._AssetGroup.Entity;
			}
			set
			{
				AssetGroup previousValue = this._AssetGroup.Entity;
				if (((previousValue != value) 
							|| (this._AssetGroup.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._AssetGroup.Entity = null;
						previousValue.Assets.Remove(this);
					}
					this._AssetGroup.Entity = value;
					if ((value != null))
					{
						value.Assets.Add(this);
						this._Group = value.ID;
					}
					else
					{
						this._Group = default(Nullable<int>);
					}
					this.SendPropertyChanged("AssetGroup");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field changes. One shared argument with an empty property name is
		/// reused for every property, so handlers cannot tell which property is changing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new argument is built for each call so that handlers get the exact property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// The EntitySet calls this when an item is added, including through Assign. The child's
		/// Asset setter is what links the child back to this asset.
		/// </summary>
		private void attach_OtherAssets(OtherAsset entity)
		{
			this.SendPropertyChanging();
			entity.Asset = this;
		}
		
		/// <summary>
		/// Called when an item is removed from the set; clearing the child's Asset reference
		/// unlinks it.
		/// </summary>
		private void detach_OtherAssets(OtherAsset entity)
		{
			this.SendPropertyChanging();
			entity.Asset = null;
		}
		
		private void attach_Personnels(Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Asset = this;
		}
		
		private void detach_Personnels(Personnel entity)
		{
			this.SendPropertyChanging();
			entity.Asset = null;
		}
		
		private void attach_RL_Asset_Devices(RL_Asset_Device entity)
		{
			this.SendPropertyChanging();
			entity.Asset = this;
		}
		
		private void detach_RL_Asset_Devices(RL_Asset_Device entity)
		{
			this.SendPropertyChanging();
			entity.Asset = null;
		}
		
		private void attach_Vehicles(Vehicle entity)
		{
			this.SendPropertyChanging();
			entity.Asset = this;
		}
		
		private void detach_Vehicles(Vehicle entity)
		{
			this.SendPropertyChanging();
			entity.Asset = null;
		}
		
		private void attach_FuelRecords(FuelRecord entity)
		{
			this.SendPropertyChanging();
			entity.Asset = this;
		}
		
		private void detach_FuelRecords(FuelRecord entity)
		{
			this.SendPropertyChanging();
			entity.Asset = null;
		}

		/// <summary>
		/// Shared by the constructor and OnDeserializing, so every instance has non-null child sets
		/// before any setter calls Assign on them.
		/// </summary>
		private void Initialize()
		{
			this._OtherAssets = new EntitySet<OtherAsset>(this.attach_OtherAssets, this.detach_OtherAssets);
			this._Personnels = new EntitySet<Personnel>(this.attach_Personnels, this.detach_Personnels);
			this._RL_Asset_Devices = new EntitySet<RL_Asset_Device>(this.attach_RL_Asset_Devices, this.detach_RL_Asset_Devices);
			this._Vehicles = new EntitySet<Vehicle>(this.attach_Vehicles, this.detach_Vehicles);
			this._FuelRecords = new EntitySet<FuelRecord>(this.attach_FuelRecords, this.detach_FuelRecords);
			this._AssetCategory = default(EntityRef<AssetCategory>);
			this._AssetGroup = default(EntityRef<AssetGroup>);
		}

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Runs before any member is read from the stream. Without it the EntitySet fields of a
		/// deserialized asset would be null, and the collection setters would fail on Assign.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerializing]
		public void OnSerializing(StreamingContext context)
		{
			// Turns on the null-when-unloaded behavior of the collection getters for the duration
			// of the write.
			serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerialized]
		public void OnSerialized(StreamingContext context)
		{
			// Restores normal getters, so later code that reads the collections gets the sets
			// rather than null.
			this.serializing = false;
		}
	}
	

	/// <summary>
	/// Category row that groups assets; its Assets set is the inverse of Asset.AssetCategory,
	/// matched on Asset.Category.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AssetCategory")]
	[DataContract]
	public class AssetCategory : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{	
		private int _ID;
		
		private string _Name;
		
		private System.Nullable<int> _Type;
		
		private System.Nullable<bool> _Flag;

		private EntitySet<Asset> _Assets;

		private bool serializing;

		public AssetCategory()
		{
			this.Initialize();
		}
		
		/// <summary>
		/// Identity key filled in from the database on insert; new categories hold 0 until
		/// submitted.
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
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(100)")]
        [DataMember(Order = 2)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="Int")]
        [DataMember(Order = 3)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Flag", DbType="Bit")]
        [DataMember(Order = 4)]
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AssetCategory_Asset", Storage="_Assets", ThisKey="ID", OtherKey="Category")]
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public EntitySet<Asset> Assets
		{
			get
			{
				// As in Asset, an unloaded set serializes as an omitted member rather than being
				// enumerated.
				if (serializing && !_Assets.HasLoadedOrAssignedValues)
				{
					return null;
				}

				return this._Assets;
			}
			set
			{
				// Assign runs attach_Assets and detach_Assets for each added or removed asset,
				// which rewrites that asset's Category column.
				this._Assets.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Setting the asset's AssetCategory also writes the asset's Category key to this
		/// category's ID.
		/// </summary>
		private void attach_Assets(Asset entity)
		{
			this.SendPropertyChanging();
			entity.AssetCategory = this;
		}
		
		/// <summary>
		/// Clearing the reference on the asset also sets its Category key to null.
		/// </summary>
		private void detach_Assets(Asset entity)
		{
			this.SendPropertyChanging();
			entity.AssetCategory = null;
		}

		/// <summary>
		/// Called from both the constructor and OnDeserializing so that _Assets is never null.
		/// </summary>
		private void Initialize()
		{
			this._Assets = new EntitySet<Asset>(this.attach_Assets, this.detach_Assets);
		}

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context)
		{
			// The serializer does not run the constructor, so the set is created here before
			// members are assigned.
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerializing]
		public void OnSerializing(StreamingContext context)
		{
			serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerialized]
		public void OnSerialized(StreamingContext context)
		{
			this.serializing = false;
		}
	}
}
