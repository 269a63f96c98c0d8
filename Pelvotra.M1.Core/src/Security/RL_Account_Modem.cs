/*
 * Maps dbo.RL_Account_Modem: gives an account the use of a modem.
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
	/// A link row without Association attributes, so it has no navigation properties; both sides
	/// are set as plain values.
	/// </summary>
	[DataContract, Table(Name = "dbo.RL_Account_Modem")]
	public class RL_Account_Modem : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		/// <summary>
		/// Nullable and free to change, unlike an association-backed key, because no reference
		/// guards it.
		/// </summary>
		private System.Nullable<int> _Account_ID;

		/// <summary>
		/// The modem is named by its IMEI string rather than by a numeric key, and the setter
		/// doesn't check length against NVarChar(50).
		/// </summary>
		private string _IMEI;

		#endregion

		public RL_Account_Modem()
		{
			Initialize();
		}

		/// <summary>
		/// Generated by the database and read back on insert.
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

		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Account_ID
		{
			get
			{
				return this._Account_ID;
			}
			set
			{
				// Only a different value, including a change to or from null, raises the events.
				if ((this._Account_ID != value))
				{
					this.SendPropertyChanging();
					this._Account_ID = value;
					this.SendPropertyChanged("Account_ID");
				}
			}
		}

		[Column(Storage="_IMEI", DbType="NVarChar(50)")]
		[DataMember(Order=3)]
		public string IMEI
		{
			get
			{
				return this._IMEI;
			}
			set
			{
				if ((this._IMEI != value))
				{
					this.SendPropertyChanging();
					this._IMEI = value;
					this.SendPropertyChanged("IMEI");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared by every instance; the changing event carries an empty name.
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
		/// Empty, since there are no entity references.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Runs before the deserializer fills the members, in place of the constructor.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
