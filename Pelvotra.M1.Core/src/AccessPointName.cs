/*
 * Maps dbo.AccessPointName: a GPRS access point a device can be set to use (Device.APN holds its ID).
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
	/// LINQ to SQL maps this class to the table, and the DataContract attributes let it be
	/// serialized with its members in DataMember Order. The change notifications let a DataContext
	/// track edits.
	/// </summary>
	[DataContract, Table(Name = "dbo.AccessPointName")]
	public class AccessPointName : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private string _APNValue;

		private string _Username;

		private string _Password;

		private string _IMSI;

		private string _ProfileName;

		#endregion

		public AccessPointName()
		{
			Initialize();
		}

		/// <summary>
		/// The database assigns the identity, and AutoSync.OnInsert reads the new value back into
		/// ID after an insert, replacing whatever was set before.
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
				// Setting the same value raises no events, so the entity is not marked as changed.
				if ((this._ID != value))
				{
					// PropertyChanging is raised before the field changes so that a listener can
					// still see the old value; PropertyChanged follows with the property name.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[Column(Storage="_APNValue", DbType="NVarChar(100)")]
		[DataMember(Order=2)]
		public string APNValue
		{
			get
			{
				return this._APNValue;
			}
			set
			{
				if ((this._APNValue != value))
				{
					this.SendPropertyChanging();
					this._APNValue = value;
					this.SendPropertyChanged("APNValue");
				}
			}
		}

		[Column(Storage="_Username", DbType="NVarChar(100)")]
		[DataMember(Order=3)]
		public string Username
		{
			get
			{
				return this._Username;
			}
			set
			{
				if ((this._Username != value))
				{
					this.SendPropertyChanging();
					this._Username = value;
					this.SendPropertyChanged("Username");
				}
			}
		}

		[Column(Storage="_Password", DbType="NVarChar(100)")]
		[DataMember(Order=4)]
		public string Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				if ((this._Password != value))
				{
					this.SendPropertyChanging();
					this._Password = value;
					this.SendPropertyChanged("Password");
				}
			}
		}

		[Column(Storage="_IMSI", DbType="NVarChar(100)")]
		[DataMember(Order=5)]
		public string IMSI
		{
			get
			{
				return this._IMSI;
			}
			set
			{
				if ((this._IMSI != value))
				{
					this.SendPropertyChanging();
					this._IMSI = value;
					this.SendPropertyChanged("IMSI");
				}
			}
		}

		[Column(Storage="_ProfileName", DbType="NVarChar(100)")]
		[DataMember(Order=6)]
		public string ProfileName
		{
			get
			{
				return this._ProfileName;
			}
			set
			{
				if ((this._ProfileName != value))
				{
					this.SendPropertyChanging();
					this._ProfileName = value;
					this.SendPropertyChanged("ProfileName");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared instance with an empty name serves every changing notification, so listeners
		/// learn that something is about to change but not which property.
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

		/// <summary>
		/// Raised after each real change; it is protected virtual so that a subclass can hook or
		/// replace the notification.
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
		/// Data contract deserialization does not run the constructor, so this callback runs
		/// Initialize before members are filled in, giving the same setup as new AccessPointName().
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
