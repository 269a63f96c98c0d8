/*
 * Maps dbo.RL_User_UserGroup: puts a user in a group.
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
	/// A link row joining a user to a group by plain keys, with no Association attributes.
	/// </summary>
	[DataContract, Table(Name = "dbo.RL_User_UserGroup")]
	public class RL_User_UserGroup : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		/// <summary>
		/// Spelled UserID, with no underscore, unlike the other user keys; it is nullable and
		/// unguarded.
		/// </summary>
		private System.Nullable<int> _UserID;

		private System.Nullable<int> _UserGroup_ID;

		/// <summary>
		/// Nullable, so null, true and false are three separate states.
		/// </summary>
		private System.Nullable<bool> _IsCurrent;

		#endregion

		public RL_User_UserGroup()
		{
			Initialize();
		}

		/// <summary>
		/// Generated by the database and synced back after insert.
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

		[Column(Storage="_UserID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> UserID
		{
			get
			{
				return this._UserID;
			}
			set
			{
				// Assigning the same key raises nothing; null to a number counts as a change.
				if ((this._UserID != value))
				{
					this.SendPropertyChanging();
					this._UserID = value;
					this.SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage="_UserGroup_ID", DbType="Int")]
		[DataMember(Order=3)]
		public System.Nullable<int> UserGroup_ID
		{
			get
			{
				return this._UserGroup_ID;
			}
			set
			{
				if ((this._UserGroup_ID != value))
				{
					this.SendPropertyChanging();
					this._UserGroup_ID = value;
					this.SendPropertyChanged("UserGroup_ID");
				}
			}
		}

		[Column(Storage="_IsCurrent", DbType="Bit")]
		[DataMember(Order=4)]
		public System.Nullable<bool> IsCurrent
		{
			get
			{
				return this._IsCurrent;
			}
			set
			{
				if ((this._IsCurrent != value))
				{
					this.SendPropertyChanging();
					this._IsCurrent = value;
					this.SendPropertyChanged("IsCurrent");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared by all instances, so the changing event has an empty name.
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
		/// Empty, with no entity references to reset.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Stands in for the constructor when DataContract deserializes an instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
