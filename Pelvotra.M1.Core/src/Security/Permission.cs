/*
 * Maps dbo.Permission: one right (Access_Type) on one object or feature (Access_Value).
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
	/// The key column is Access_ID rather than ID. RL_UserGroup_Permission rows refer to a
	/// permission by that value.
	/// </summary>
	[DataContract, Table(Name = "dbo.Permission")]
	public class Permission : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _Access_ID;

		private System.Nullable<int> _Access_Type;

		private string _Access_Value;

		private string _Access_Notes;

		#endregion

		public Permission()
		{
			Initialize();
		}

		/// <summary>
		/// Filled in by the database on insert and read back through AutoSync, so a new permission
		/// reads 0 until it is submitted.
		/// </summary>
		[Column(Storage="_Access_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[DataMember(Order=1)]
		public int Access_ID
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

		/// <summary>
		/// Nullable, so a permission can have no type; this class defines no list of values.
		/// </summary>
		[Column(Storage="_Access_Type", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Access_Type
		{
			get
			{
				return this._Access_Type;
			}
			set
			{
				if ((this._Access_Type != value))
				{
					this.SendPropertyChanging();
					this._Access_Type = value;
					this.SendPropertyChanged("Access_Type");
				}
			}
		}

		/// <summary>
		/// The setter doesn't check length against NVarChar(100).
		/// </summary>
		[Column(Storage="_Access_Value", DbType="NVarChar(100)")]
		[DataMember(Order=3)]
		public string Access_Value
		{
			get
			{
				return this._Access_Value;
			}
			set
			{
				if ((this._Access_Value != value))
				{
					this.SendPropertyChanging();
					this._Access_Value = value;
					this.SendPropertyChanged("Access_Value");
				}
			}
		}

		/// <summary>
		/// Free text of up to NVarChar(1000), with no length check in the setter.
		/// </summary>
		[Column(Storage="_Access_Notes", DbType="NVarChar(1000)")]
		[DataMember(Order=4)]
		public string Access_Notes
		{
			get
			{
				return this._Access_Notes;
			}
			set
			{
				// String comparison is by contents; only a real change fires the events.
				if ((this._Access_Notes != value))
				{
					this.SendPropertyChanging();
					this._Access_Notes = value;
					this.SendPropertyChanged("Access_Notes");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared by all instances, so PropertyChanging carries no property name.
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
		/// Each call builds new arguments with the name the setter passes.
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
		/// Empty: there are no entity references to set up.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Runs before DataContract fills the members, because the serializer doesn't call the
		/// constructor.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
