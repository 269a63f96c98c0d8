/*
 * Maps dbo.Session: one sign-in of a user.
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

namespace Pelvotra.M1.Security
{
	/// <summary>
	/// One row per sign-in. The user is referenced by a plain key, and the session string is kept
	/// apart from the numeric key.
	/// </summary>
	[DataContract, Table(Name = "dbo.Session")]
	public class Session : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		/// <summary>
		/// Not nullable and without an association, so it reads 0 until it is set.
		/// </summary>
		private int _User_ID;

		/// <summary>
		/// A string kept apart from the numeric ID key; the setter doesn't check length against
		/// NVarChar(100).
		/// </summary>
		private string _Session_ID;

		/// <summary>
		/// Not nullable, so it starts at DateTime.MinValue, below SQL Server's DateTime range; it
		/// has to be set before insert.
		/// </summary>
		private System.DateTime _DateTimeCreated;

		#endregion

		public Session()
		{
			Initialize();
		}

		/// <summary>
		/// The identity column fills it on insert, and AutoSync copies the value back.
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

		[Column(Storage="_User_ID", DbType="Int NOT NULL")]
		[DataMember(Order=2)]
		public int User_ID
		{
			get
			{
				return this._User_ID;
			}
			set
			{
				if ((this._User_ID != value))
				{
					this.SendPropertyChanging();
					this._User_ID = value;
					this.SendPropertyChanged("User_ID");
				}
			}
		}

		[Column(Storage="_Session_ID", DbType="NVarChar(100)")]
		[DataMember(Order=3)]
		public string Session_ID
		{
			get
			{
				return this._Session_ID;
			}
			set
			{
				if ((this._Session_ID != value))
				{
					this.SendPropertyChanging();
					this._Session_ID = value;
					this.SendPropertyChanged("Session_ID");
				}
			}
		}

		[Column(Storage="_DateTimeCreated", DbType="DateTime NOT NULL")]
		[DataMember(Order=4)]
		public System.DateTime DateTimeCreated
		{
			get
			{
				return this._DateTimeCreated;
			}
			set
			{
				// DateTime equality compares ticks only, so a change of Kind alone raises nothing.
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
		/// Shared by every instance, so PropertyChanging never names the property.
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
		/// Empty; there are no entity references.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Runs before deserialization fills the members, because the constructor isn't called.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
