/*
 * Maps one row of dbo.RL_Zone_LocationReport_Transaction as a LINQ to SQL entity and data
 * contract. A row records a ZoneID, a DevID, a ZoneType, a TransactionDateTime and a ReportID.
 * Setters raise PropertyChanging before and PropertyChanged after writing, and only when the value
 * actually differs, which lets a tracking DataContext keep original values for its update. Every
 * column except ID is nullable, and no association ties the ids to other records, so a row may
 * hold any mix of set and null values.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RL_Zone_LocationReport_Transaction")]
	public class RL_Zone_LocationReport_Transaction : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Reused for every PropertyChanging event; its empty name tells listeners only that some
		/// property of this record is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _ZoneID;
		
		private System.Nullable<int> _DevID;
		
		private System.Nullable<int> _ZoneType;
		
		private System.Nullable<System.DateTime> _TransactionDateTime;
		
		private System.Nullable<int> _ReportID;
		
		public RL_Zone_LocationReport_Transaction()
		{
			this.Initialize();
		}

		/// <summary>
		/// Filled by the database on insert and synced back after SubmitChanges; a new record reads
		/// 0 until then.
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
		
		/// <summary>
		/// The DataMember Order values 1 to 6 fix the element order in the serialized form, so
		/// renumbering them changes the layout other parties read.
		/// </summary>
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
				if ((this._ZoneID != value))
				{
					this.SendPropertyChanging();
					this._ZoneID = value;
					this.SendPropertyChanged("ZoneID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DevID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=3)]
		public System.Nullable<int> DevID
		{
			get
			{
				return this._DevID;
			}
			set
			{
				if ((this._DevID != value))
				{
					this.SendPropertyChanging();
					this._DevID = value;
					this.SendPropertyChanged("DevID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZoneType", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=4)]
		public System.Nullable<int> ZoneType
		{
			get
			{
				return this._ZoneType;
			}
			set
			{
				if ((this._ZoneType != value))
				{
					this.SendPropertyChanging();
					this._ZoneType = value;
					this.SendPropertyChanged("ZoneType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransactionDateTime", DbType="DateTime")]
		[global::System.Runtime.Serialization.DataMember(Order=5)]
		public System.Nullable<System.DateTime> TransactionDateTime
		{
			get
			{
				return this._TransactionDateTime;
			}
			set
			{
				// DateTime equality compares ticks only, so assigning a value with the same tick
				// count but a different Kind counts as no change and raises no events.
				if ((this._TransactionDateTime != value))
				{
					this.SendPropertyChanging();
					this._TransactionDateTime = value;
					this.SendPropertyChanged("TransactionDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReportID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMember(Order=6)]
		public System.Nullable<int> ReportID
		{
			get
			{
				return this._ReportID;
			}
			set
			{
				if ((this._ReportID != value))
				{
					this.SendPropertyChanging();
					this._ReportID = value;
					this.SendPropertyChanged("ReportID");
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
		
		/// <summary>
		/// A new args object is built on each call, unlike the shared changing args, because each
		/// one carries the property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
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
		/// Reruns Initialize because the serializer skips constructors; here Initialize is empty,
		/// so nothing else is restored.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			this.Initialize();
		}
	}
}
