/*
 * Maps dbo.AssetGroup: a named group of assets; Asset.Group holds its ID. Flag false marks it deleted.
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
	/// DataContractSerializer writes only the members marked DataMember, in their Order, and LINQ
	/// to SQL maps each Column to a field of dbo.AssetGroup; the Assets set is the many side of the
	/// AssetGroup_Asset association.
	/// </summary>
	[DataContract, Table(Name = "dbo.AssetGroup")]
	public class AssetGroup : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private string _Name;

		private string _Description;

		private System.Nullable<int> _Type;

		private string _IconFile;

		private System.Nullable<bool> _Flag;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		private System.Nullable<System.DateTime> _DateTimeLastModified;

		/// <summary>
		/// Holds this group's assets. Initialize creates it with attach and detach callbacks, so
		/// adding or removing an Asset also moves that asset's AssetGroup reference.
		/// </summary>
		private EntitySet<Asset> _Assets;

		/// <summary>
		/// True only between OnSerializing and OnSerialized; the Assets getter reads it so that
		/// writing this object out does not start loading assets.
		/// </summary>
		private bool serializing;
		#endregion

		/// <summary>
		/// Initialize has to run here because the Assets EntitySet exists only after it; without it
		/// the Assets getter would dereference null.
		/// </summary>
		public AssetGroup()
		{
			Initialize();
		}

		/// <summary>
		/// IDENTITY key. The database assigns it on insert and AutoSync.OnInsert copies the new
		/// value back after SubmitChanges, so a new group reads 0 until then.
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
				// The inequality check makes writing the current value a no-op: no events are
				// raised and the entity is not reported as changed.
				if ((this._ID != value))
				{
					// Raised before the field is overwritten so a listener such as a tracking
					// DataContext can capture the original values first.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[Column(Storage="_Name", DbType="NVarChar(100)")]
		[DataMember(Order=2)]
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

		[Column(Storage="_Description", DbType="NVarChar(500)")]
		[DataMember(Order=3)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		[Column(Storage="_Type", DbType="Int")]
		[DataMember(Order=4)]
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

		[Column(Storage="_IconFile", DbType="NVarChar(50)")]
		[DataMember(Order=5)]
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

		/// <summary>
		/// Nullable, so the column holds three states; reading Flag.Value throws when the column is
		/// NULL.
		/// </summary>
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

		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember(Order=7)]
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

		[Column(Storage="_DateTimeCreated", DbType="DateTime")]
		[DataMember(Order=8)]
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

		[Column(Storage="_DateTimeLastModified", DbType="DateTime")]
		[DataMember(Order=9)]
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
		/// ThisKey ID is matched against Asset.Group, so the set holds every Asset whose Group
		/// equals this ID. EmitDefaultValue=false lets the serializer omit the member whenever the
		/// getter returns null.
		/// </summary>
		[Association(Name="AssetGroup_Asset", Storage="_Assets", ThisKey="ID", OtherKey="Group")]
		[DataMember(Order=10, EmitDefaultValue=false)]
		public EntitySet<Asset> Assets
		{
			get
			{
				// During serialization an unloaded set yields null, so no deferred load runs and
				// the member is left out. At other times the set itself is returned and loads on
				// first enumeration.
				if (serializing && !this._Assets.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return this._Assets;
			}
			set
			{
				// Assign refills the existing set with the given items instead of swapping the
				// EntitySet instance, so the attach and detach callbacks stay in place.
				this._Assets.Assign(value);
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared args object with an empty property name: listeners learn only that this
		/// object is about to change, not which property.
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
		/// Called by the EntitySet for each Asset added. Pointing the asset back at this group
		/// keeps both ends of the association in agreement. PropertyChanging is raised first
		/// because this group's collection is changing.
		/// </summary>
		private void attach_Assets(Asset entity)
		{
			this.SendPropertyChanging();
			entity.AssetGroup = this;
		}

		/// <summary>
		/// Mirror of attach_Assets: an Asset removed from the set loses its group reference.
		/// </summary>
		private void detach_Assets(Asset entity)
		{
			this.SendPropertyChanging();
			entity.AssetGroup = null;
		}

		private void Initialize()
		{
			this._Assets = new EntitySet<Asset>(new Action<Asset>(this.attach_Assets), new Action<Asset>(this.detach_Assets));
		}

		/// <summary>
		/// DataContractSerializer does not run the constructor, so Initialize is called here to
		/// create the EntitySet before member values are filled in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			// Set before any member is written, so the Assets getter can answer null for a set
			// that was never loaded.
			this.serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			// Cleared once writing ends, so ordinary reads of Assets load and return the set
			// again.
			this.serializing = false;
		}
	}
}
