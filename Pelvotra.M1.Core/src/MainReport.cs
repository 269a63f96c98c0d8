/*
 * Maps dbo.MainReport: the position part of a LocationReport (landmark, coordinates, speed, heading).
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
	/// Holds one row of dbo.MainReport as a LINQ to SQL entity and data contract. It carries
	/// distance and speed, text columns for bearing, landmark, latitude, longitude, direction,
	/// force and details, and the NOT NULL Report_ID tying it to one LocationReport. Every column
	/// setter follows the same order: compare, raise PropertyChanging, write, raise
	/// PropertyChanged. Setting LocationReport keeps Report_ID and that report's MainReports
	/// collection in step, and Report_ID is locked once the reference is loaded or assigned.
	/// </summary>
	[DataContract, Table(Name = "dbo.MainReport")]
	public class MainReport : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private int _Report_ID;

		private System.Nullable<double> _Distance;

		private string _Bearing;

		private string _Landmark;

		private string _Latitude;

		private string _Longitude;

		private System.Nullable<double> _Speed;

		private string _Direction;

		private string _Force;

		private string _Info_Details;

		private EntityRef<LocationReport> _LocationReport;

		#endregion

		public MainReport()
		{
			Initialize();
		}

		/// <summary>
		/// ID comes from the identity column: it is 0 on a new object, and AutoSync.OnInsert reads
		/// the generated value back into _ID after the insert.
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

		[Column(Storage="_Report_ID", DbType="Int NOT NULL")]
		[DataMember(Order=2)]
		public int Report_ID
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
					// LocationReport setter; writing another value throws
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

		[Column(Storage="_Distance", DbType="Float")]
		[DataMember(Order=3)]
		public System.Nullable<double> Distance
		{
			get
			{
				return this._Distance;
			}
			set
			{
				// NaN never equals itself in this comparison, so writing NaN over NaN raises both
				// events every time; writing 0 over null also counts as a change.
				if ((this._Distance != value))
				{
					this.SendPropertyChanging();
					this._Distance = value;
					this.SendPropertyChanged("Distance");
				}
			}
		}

		[Column(Storage="_Bearing", DbType="NVarChar(10)")]
		[DataMember(Order=4)]
		public string Bearing
		{
			get
			{
				return this._Bearing;
			}
			set
			{
				// String != is an ordinal, case-sensitive value comparison: "NE" over "ne" raises
				// the events, while an equal string in a new instance does not.
				if ((this._Bearing != value))
				{
					this.SendPropertyChanging();
					this._Bearing = value;
					this.SendPropertyChanged("Bearing");
				}
			}
		}

		[Column(Storage="_Landmark", DbType="NVarChar(500)")]
		[DataMember(Order=5)]
		public string Landmark
		{
			get
			{
				return this._Landmark;
			}
			set
			{
				if ((this._Landmark != value))
				{
					this.SendPropertyChanging();
					this._Landmark = value;
					this.SendPropertyChanged("Landmark");
				}
			}
		}

		/// <summary>
		/// Latitude and Longitude are kept as text and nothing here checks their format, so code
		/// that needs numbers must parse them itself.
		/// </summary>
		[Column(Storage="_Latitude", DbType="NVarChar(50)")]
		[DataMember(Order=6)]
		public string Latitude
		{
			get
			{
				return this._Latitude;
			}
			set
			{
				if ((this._Latitude != value))
				{
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
				}
			}
		}

		[Column(Storage="_Longitude", DbType="NVarChar(50)")]
		[DataMember(Order=7)]
		public string Longitude
		{
			get
			{
				return this._Longitude;
			}
			set
			{
				if ((this._Longitude != value))
				{
					this.SendPropertyChanging();
					this._Longitude = value;
					this.SendPropertyChanged("Longitude");
				}
			}
		}

		[Column(Storage="_Speed", DbType="Float")]
		[DataMember(Order=8)]
		public System.Nullable<double> Speed
		{
			get
			{
				return this._Speed;
			}
			set
			{
				if ((this._Speed != value))
				{
					this.SendPropertyChanging();
					this._Speed = value;
					this.SendPropertyChanged("Speed");
				}
			}
		}

		[Column(Storage="_Direction", DbType="NVarChar(10)")]
		[DataMember(Order=9)]
		public string Direction
		{
			get
			{
				return this._Direction;
			}
			set
			{
				if ((this._Direction != value))
				{
					this.SendPropertyChanging();
					this._Direction = value;
					this.SendPropertyChanged("Direction");
				}
			}
		}

		[Column(Storage="_Force", DbType="NVarChar(50)")]
		[DataMember(Order=10)]
		public string Force
		{
			get
			{
				return this._Force;
			}
			set
			{
				if ((this._Force != value))
				{
					this.SendPropertyChanging();
					this._Force = value;
					this.SendPropertyChanged("Force");
				}
			}
		}

		[Column(Storage="_Info_Details", DbType="NVarChar(2000)")]
		[DataMember(Order=11)]
		public string Info_Details
		{
			get
			{
				return this._Info_Details;
			}
			set
			{
				if ((this._Info_Details != value))
				{
					this.SendPropertyChanging();
					this._Info_Details = value;
					this.SendPropertyChanged("Info_Details");
				}
			}
		}

		[Association(Name="LocationReport_MainReport", Storage="_LocationReport", ThisKey="Report_ID", OtherKey="ID", IsForeignKey=true)]
		public LocationReport LocationReport
		{
			get
			{
				return this._LocationReport.Entity;
			}
			set
			{
				LocationReport previousValue = this._LocationReport.Entity;
				// The second test lets the first assignment run even when the value matches. On a
				// new MainReport, LocationReport = null still marks the reference as assigned and
				// sets Report_ID to 0, and from then on the Report_ID setter refuses other values.
				if (((previousValue != value) 
							|| (this._LocationReport.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. If the collection's removal
						// callback sets LocationReport back to null, the re-entrant call finds
						// null on both sides and does nothing.
						this._LocationReport.Entity = null;
						previousValue.MainReports.Remove(this);
					}
					this._LocationReport.Entity = value;
					if ((value != null))
					{
						value.MainReports.Add(this);
						// Written straight to the field, so the key lock is bypassed and only the
						// LocationReport notification is raised; the report's ID is copied as it
						// stands now.
						this._Report_ID = value.ID;
					}
					else
					{
						// Report_ID cannot be null, so clearing the link leaves 0 in the key
						// rather than null.
						this._Report_ID = default(int);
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
