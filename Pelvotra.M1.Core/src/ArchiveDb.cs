/*
 * Maps dbo.Archive: one archive database and whether it is the current one.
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
	/// <summary>
	/// Table binds the class to dbo.Archive for LINQ to SQL, and DataContract limits serialization
	/// to the properties marked DataMember, written in their Order values; renumbering an Order
	/// changes the element order that the other side of the wire reads.
	/// </summary>
	[DataContract, Table(Name = "dbo.Archive")]
	public class ArchiveDb : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// Each Column below names one of these fields as its Storage, so LINQ to SQL fills the
		/// field directly when it materializes a row; the property setters and their change events
		/// run only when code assigns a property.
		/// </summary>
		private int _ID;

		private string _DBName;

		private string _DBTable;

		private string _Parameters;

		/// <summary>
		/// Nullable because the Bit column allows NULL; callers have to treat null as a third state
		/// rather than as false.
		/// </summary>
		private System.Nullable<bool> _IsCurrent;

		private System.Nullable<bool> _Deleted;

		private System.Nullable<System.DateTime> _OldestReportDate;

		private System.Nullable<System.DateTime> _NewestReportDate;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		#endregion

		public ArchiveDb()
		{
			// Runs the same setup that OnDeserializing runs, so constructed and deserialized
			// instances start alike.
			Initialize();
		}

		/// <summary>
		/// Identity key: IsDbGenerated keeps the value out of the INSERT, and AutoSync.OnInsert
		/// reads the generated number back into _ID after the insert, so a new entity reads 0 until
		/// it has been saved.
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
				// Events fire only when the value differs; assigning the current ID again leaves
				// the entity unmarked.
				if ((this._ID != value))
				{
					// Changing is raised while the old value is still in the field, so a tracker
					// listening to it can keep the original before the write.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[Column(Storage="_DBName", DbType="NVarChar(200)")]
		[DataMember(Order=2)]
		public string DBName
		{
			get
			{
				return this._DBName;
			}
			set
			{
				if ((this._DBName != value))
				{
					this.SendPropertyChanging();
					this._DBName = value;
					this.SendPropertyChanged("DBName");
				}
			}
		}

		[Column(Storage="_DBTable", DbType="NVarChar(200)")]
		[DataMember(Order=3)]
		public string DBTable
		{
			get
			{
				return this._DBTable;
			}
			set
			{
				if ((this._DBTable != value))
				{
					this.SendPropertyChanging();
					this._DBTable = value;
					this.SendPropertyChanged("DBTable");
				}
			}
		}

		[Column(Storage="_Parameters", DbType="NVarChar(1000)")]
		[DataMember(Order=4)]
		public string Parameters
		{
			get
			{
				return this._Parameters;
			}
			set
			{
				if ((this._Parameters != value))
				{
					this.SendPropertyChanging();
					this._Parameters = value;
					this.SendPropertyChanged("Parameters");
				}
			}
		}

		[Column(Storage="_IsCurrent", DbType="Bit")]
		[DataMember(Order=5)]
		public System.Nullable<bool> IsCurrent
		{
			get
			{
				return this._IsCurrent;
			}
			set
			{
				// Lifted comparison on bool?: moving from null to false counts as a change and
				// raises both events, while null to null does not.
				if ((this._IsCurrent != value))
				{
					this.SendPropertyChanging();
					this._IsCurrent = value;
					this.SendPropertyChanged("IsCurrent");
				}
			}
		}

		[Column(Storage="_Deleted", DbType="Bit")]
		[DataMember(Order=6)]
		public System.Nullable<bool> Deleted
		{
			get
			{
				return this._Deleted;
			}
			set
			{
				if ((this._Deleted != value))
				{
					this.SendPropertyChanging();
					this._Deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		[Column(Storage="_OldestReportDate", DbType="DateTime")]
		[DataMember(Order=7)]
		public System.Nullable<System.DateTime> OldestReportDate
		{
			get
			{
				return this._OldestReportDate;
			}
			set
			{
				if ((this._OldestReportDate != value))
				{
					this.SendPropertyChanging();
					this._OldestReportDate = value;
					this.SendPropertyChanged("OldestReportDate");
				}
			}
		}

		[Column(Storage="_NewestReportDate", DbType="DateTime")]
		[DataMember(Order=8)]
		public System.Nullable<System.DateTime> NewestReportDate
		{
			get
			{
				return this._NewestReportDate;
			}
			set
			{
				if ((this._NewestReportDate != value))
				{
					this.SendPropertyChanging();
					this._NewestReportDate = value;
					this.SendPropertyChanged("NewestReportDate");
				}
			}
		}

		[Column(Storage="_DateTimeCreated", DbType="DateTime")]
		[DataMember(Order=9)]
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

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared instance with an empty property name, so PropertyChanging reports only that
		/// the entity is about to change, never which member.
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
		}

		/// <summary>
		/// DataContractSerializer builds the object without calling the constructor; this hook runs
		/// before members are read, so Initialize still runs on that path.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
