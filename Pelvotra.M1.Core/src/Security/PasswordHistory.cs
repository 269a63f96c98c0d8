/*
 * Maps dbo.PasswordHistory: a password a user had, kept so it is not chosen again.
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
	/// Holds only scalar columns; the user is linked by a plain key, with no association.
	/// </summary>
	[DataContract, Table(Name = "dbo.PasswordHistory")]
	public class PasswordHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		/// <summary>
		/// A plain int with no association, so it reads 0 until it is set; the column doesn't allow
		/// null.
		/// </summary>
		private int _User_ID;

		/// <summary>
		/// Holds whatever string the caller sets. This class itself doesn't transform or compare
		/// passwords.
		/// </summary>
		private string _Password;

		/// <summary>
		/// Not nullable, so an unset value is DateTime.MinValue, which lies below the range of SQL
		/// Server's DateTime type; it has to be set before insert.
		/// </summary>
		private System.DateTime _Created;

		#endregion

		public PasswordHistory()
		{
			Initialize();
		}

		/// <summary>
		/// Generated by the database and copied back after insert.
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
				// Setting the same user again raises no events.
				if ((this._User_ID != value))
				{
					this.SendPropertyChanging();
					this._User_ID = value;
					this.SendPropertyChanged("User_ID");
				}
			}
		}

		[Column(Storage="_Password", DbType="NVarChar(200)")]
		[DataMember(Order=3)]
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

		[Column(Storage="_Created", DbType="DateTime NOT NULL")]
		[DataMember(Order=4)]
		public System.DateTime Created
		{
			get
			{
				return this._Created;
			}
			set
			{
				// DateTime equality compares ticks only, so a value that differs only in Kind
				// counts as unchanged.
				if ((this._Created != value))
				{
					this.SendPropertyChanging();
					this._Created = value;
					this.SendPropertyChanged("Created");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// A single shared empty-name argument is used by all changing notifications.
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
		/// Empty, because there are no entity references to reset.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Called before deserialization fills the members; it stands in for the skipped
		/// constructor.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
