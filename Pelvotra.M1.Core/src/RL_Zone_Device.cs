/*
 * Maps one row of dbo.RL_Zone_Device, pairing a ZoneID with a DeviceID and an AssignType, as a
 * LINQ to SQL entity that is also a data contract. Each setter compares the new value with the
 * stored one. Only when they differ does it raise PropertyChanging before writing the field and
 * PropertyChanged after it, so a tracking DataContext can keep the old value first. No association
 * is declared, so ZoneID and DeviceID are plain nullable ints with no navigation to other records.
 */
namespace Pelvotra.M1.Core
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Runtime.Serialization;

	[global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RL_Zone_Device")]
	public class RL_Zone_Device : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args instance with an empty property name serves every PropertyChanging
		/// event, so listeners learn that something is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _ZoneID;
		
		private System.Nullable<int> _DeviceID;
		
		private System.Nullable<int> _AssignType;
		
		public RL_Zone_Device()
		{
			this.Initialize();
		}

		/// <summary>
		/// The database assigns this identity on insert and AutoSync copies it back into the object
		/// after SubmitChanges; a new, unsaved record reads 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[global::System.Runtime.Serialization.DataMember(Order=1)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZoneID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=2)]
		public System.Nullable<int> ZoneID
		{
			get
			{
				return this._ZoneID;
			}
			set
			{
				// Lifted Nullable<int> comparison: null to null counts as unchanged and raises
				// nothing, while null to 5 or 5 to null counts as a change.
				if ((this._ZoneID != value))
				{
					this.SendPropertyChanging();
					this._ZoneID = value;
					this.SendPropertyChanged("ZoneID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=3)]
		public System.Nullable<int> DeviceID
		{
			get
			{
				return this._DeviceID;
			}
			set
			{
				if ((this._DeviceID != value))
				{
					this.SendPropertyChanging();
					this._DeviceID = value;
					this.SendPropertyChanged("DeviceID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AssignType", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=4)]
		public System.Nullable<int> AssignType
		{
			get
			{
				return this._AssignType;
			}
			set
			{
				if ((this._AssignType != value))
				{
					this.SendPropertyChanging();
					this._AssignType = value;
					this.SendPropertyChanged("AssignType");
				}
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
		
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void Initialize()
		{
		}

		/// <summary>
		/// DataContractSerializer builds objects without running the constructor, so this hook
		/// reruns Initialize before members are filled.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			this.Initialize();
		}
	}
}
