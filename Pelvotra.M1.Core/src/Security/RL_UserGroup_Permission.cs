/*
 * Maps dbo.RL_UserGroup_Permission: gives a group a permission.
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
	/// A link row joining a group to a permission by plain key values; no Association is declared,
	/// so queries join by hand.
	/// </summary>
	[DataContract, Table(Name = "dbo.RL_UserGroup_Permission")]
	public class RL_UserGroup_Permission : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		/// <summary>
		/// Nullable group key, with no reference object guarding it.
		/// </summary>
		private System.Nullable<int> _UserGroup_ID;

		/// <summary>
		/// Holds a Permission.Access_ID value; this class doesn't check that the permission exists.
		/// </summary>
		private System.Nullable<int> _Access_ID;

		/// <summary>
		/// Nullable, so a link can be neither enabled nor disabled; null is not the same as false.
		/// </summary>
		private System.Nullable<bool> _Enabled;

		#endregion

		public RL_UserGroup_Permission()
		{
			Initialize();
		}

		/// <summary>
		/// Generated by the database on insert and copied back.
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

		[Column(Storage="_UserGroup_ID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> UserGroup_ID
		{
			get
			{
				return this._UserGroup_ID;
			}
			set
			{
				// Only a real change fires the events, including null to a number or back.
				if ((this._UserGroup_ID != value))
				{
					this.SendPropertyChanging();
					this._UserGroup_ID = value;
					this.SendPropertyChanged("UserGroup_ID");
				}
			}
		}

		[Column(Storage="_Access_ID", DbType="Int")]
		[DataMember(Order=3)]
		public System.Nullable<int> Access_ID
		{
			get
			{
				return this._Access_ID;
			}
			set
			{
				if ((this._Access_ID != value))
				{
					this.SendPropertyChanging();
					this._Access_ID = value;
					this.SendPropertyChanged("Access_ID");
				}
			}
		}

		[Column(Storage="_Enabled", DbType="Bit")]
		[DataMember(Order=4)]
		public System.Nullable<bool> Enabled
		{
			get
			{
				return this._Enabled;
			}
			set
			{
				if ((this._Enabled != value))
				{
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared empty-name argument is used for all changing events.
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
		/// Builds new arguments carrying the property name each time.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Empty; this class has no entity references.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Runs before the DataContract members are filled, because the constructor is skipped.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
