/*
 * Maps dbo.CustomLandmark: a named place (point and radius) defined by users or reported by a device.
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
	[DataContract, Table(Name = "dbo.CustomLandmark")]
	public partial class CustomLandmark : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// Backing fields for the columns; LINQ to SQL writes them through the Storage names when
		/// loading, bypassing the notifying setters.
		/// </summary>
		private int _ID;

		private string _PlaceName;

		private System.Nullable<double> _Latitude;

		private System.Nullable<double> _Longitude;

		private string _OtherInfo;

		private System.Nullable<int> _DeviceID;

		private System.Nullable<bool> _IsEnabled;

		private System.Nullable<double> _Radius;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		private System.Nullable<System.DateTime> _DateTimeLastModified;

		#endregion

		public CustomLandmark()
		{
			Initialize();
		}

		/// <summary>
		/// Database-generated identity; it is not sent on insert, and the new value is copied back
		/// into _ID once the insert completes, so it stays 0 on an unsaved landmark.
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

		/// <summary>
		/// The 200-character limit belongs to the column; this setter accepts any length, and
		/// longer text only fails when the row is written.
		/// </summary>
		[Column(Storage="_PlaceName", DbType="NVarChar(200)")]
		[DataMember(Order=2)]
		public string PlaceName
		{
			get
			{
				return this._PlaceName;
			}
			set
			{
				if ((this._PlaceName != value))
				{
					this.SendPropertyChanging();
					this._PlaceName = value;
					this.SendPropertyChanged("PlaceName");
				}
			}
		}

		/// <summary>
		/// Stored as given with no range check on latitude or longitude; null means no coordinate
		/// was set.
		/// </summary>
		[Column(Storage="_Latitude", DbType="Float")]
		[DataMember(Order=3)]
		public System.Nullable<double> Latitude
		{
			get
			{
				return this._Latitude;
			}
			set
			{
				// Nullable double comparison: assigning double.NaN when NaN is already stored
				// still counts as a change, because NaN never equals itself, so both events fire
				// on every such assignment.
				if ((this._Latitude != value))
				{
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
				}
			}
		}

		[Column(Storage="_Longitude", DbType="Float")]
		[DataMember(Order=4)]
		public System.Nullable<double> Longitude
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

		[Column(Storage="_OtherInfo", DbType="NVarChar(1000)")]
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

		/// <summary>
		/// A single nullable device reference held in its own column, distinct from the DeviceIds
		/// list below.
		/// </summary>
		[Column(Storage="_DeviceID", DbType="Int")]
		[DataMember(Order=6)]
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

		[Column(Storage="_IsEnabled", DbType="Bit")]
		[DataMember(Order=7)]
		public System.Nullable<bool> IsEnabled
		{
			get
			{
				return this._IsEnabled;
			}
			set
			{
				if ((this._IsEnabled != value))
				{
					this.SendPropertyChanging();
					this._IsEnabled = value;
					this.SendPropertyChanged("IsEnabled");
				}
			}
		}

		/// <summary>
		/// Stored as given: the setter checks neither sign nor range, and null stays null.
		/// </summary>
		[Column(Storage="_Radius", DbType="Float")]
		[DataMember(Order=8)]
		public System.Nullable<double> Radius
		{
			get
			{
				return this._Radius;
			}
			set
			{
				if ((this._Radius != value))
				{
					this.SendPropertyChanging();
					this._Radius = value;
					this.SendPropertyChanged("Radius");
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

		[Column(Storage="_DateTimeLastModified", DbType="DateTime")]
		[DataMember(Order=10)]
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
		/// Plain field with no Column: LINQ to SQL neither loads nor saves it, and its setter
		/// raises no change events. Having no Order, its DataMember is written before the ordered
		/// members.
		/// </summary>
		private int[] _DeviceIds;

		/// <summary>
		/// Not a column: the IDs of the devices the landmark is linked to (RL_CustomLandmark_Device),
		/// filled in by the service before it sends the landmark.
		/// </summary>
		[DataMember]
		public int[] DeviceIds
		{
			get { return this._DeviceIds; }
			// Stores the array reference itself, so later edits to the caller's array show up
			// here.
			set { this._DeviceIds = value; }
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared by every landmark; the empty name tells listeners that the entity is changing but
		/// not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Runs before a setter overwrites its field, giving the change tracker the chance to
		/// snapshot the old row values.
		/// </summary>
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

		/// <summary>
		/// A fresh args object per call carries the name of the property that just changed.
		/// </summary>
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
		/// Runs before deserialized members are assigned, since DataContractSerializer skips the
		/// constructor; it keeps both creation paths going through Initialize.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
