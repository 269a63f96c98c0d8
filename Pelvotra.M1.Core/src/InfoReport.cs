/*
 * Maps dbo.InfoReport: the free text of a LocationReport that carries no position.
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
	/// Holds one row of dbo.InfoReport as a LINQ to SQL entity and data contract: an identity ID,
	/// the nullable Report_ID key and the Info_Details text. Setting LocationReport keeps Report_ID
	/// and that report's InfoReports collection in step. Report_ID itself is locked once the
	/// reference is loaded or assigned.
	/// </summary>
	[DataContract, Table(Name = "dbo.InfoReport")]
	public class InfoReport : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private System.Nullable<int> _Report_ID;

		private string _Info_Details;

		private EntityRef<LocationReport> _LocationReport;

		#endregion

		public InfoReport()
		{
			Initialize();
		}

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

		[Column(Storage="_Report_ID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Report_ID
		{
			get
			{
				return this._Report_ID;
			}
			set
			{
				if ((this._Report_ID != value))
				{
					// With LocationReport loaded or assigned, this key can change only through the
					// LocationReport setter; writing any other value throws
					// ForeignKeyReferenceAlreadyHasValueException.
					if (this._LocationReport.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Report_ID = value;
					this.SendPropertyChanged("Report_ID");
				}
			}
		}

		[Column(Storage="_Info_Details", DbType="NVarChar(2000)")]
		[DataMember(Order=3)]
		public string Info_Details
		{
			get
			{
				return this._Info_Details;
			}
			set
			{
				// The setter does no length check against NVarChar(2000); only the column limits
				// the text, and only when the row is written.
				if ((this._Info_Details != value))
				{
					this.SendPropertyChanging();
					this._Info_Details = value;
					this.SendPropertyChanged("Info_Details");
				}
			}
		}

		[Association(Name="LocationReport_InfoReport", Storage="_LocationReport", ThisKey="Report_ID", OtherKey="ID", IsForeignKey=true)]
		public LocationReport LocationReport
		{
			get
			{
				return this._LocationReport.Entity;
			}
			set
			{
				LocationReport previousValue = this._LocationReport.Entity;
				if (((previousValue != value) 
							|| (this._LocationReport.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. If the collection's removal
						// callback sets LocationReport back to null, the re-entrant call then
						// finds null on both sides and does nothing.
						this._LocationReport.Entity = null;
						previousValue.InfoReports.Remove(this);
					}
					this._LocationReport.Entity = value;
					if ((value != null))
					{
						value.InfoReports.Add(this);
						// Written straight to the field, so the key lock is bypassed and only the
						// LocationReport notification is raised, not Report_ID.
						this._Report_ID = value.ID;
					}
					else
					{
						// Because Report_ID is nullable, clearing the link stores null rather than
						// 0, so an InfoReport with no LocationReport carries no key at all.
						this._Report_ID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("LocationReport");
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
			this._LocationReport = default(EntityRef<LocationReport>);
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			// DataContractSerializer skips the constructor, so this hook resets the report
			// reference before the members are read in.
			Initialize();
		}
	}
}
