/*
 * Maps dbo.User_Group: a group of users that permissions are given to.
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
	/// Mapped to dbo.User_Group and serialized as a data contract. Its members carry Order 1 to 7,
	/// so DataContractSerializer writes them in that order rather than alphabetically.
	/// </summary>
	[DataContract, Table(Name = "dbo.User_Group")]
	public class User_Group : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// Storage targets of the Column attributes. LINQ to SQL writes these directly when loading
		/// a row, so loading raises no change events.
		/// </summary>
		private int _User_Group_ID;

		private string _User_Group_Desc;

		private string _User_Group_Notes;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<bool> _Enabled;

		private System.Nullable<bool> _IsAccountAdminGroup;

		private System.Nullable<bool> _Flag;

		#endregion

		public User_Group()
		{
			Initialize();
		}

		/// <summary>
		/// Database identity: assigned on insert and copied back by AutoSync.OnInsert after submit,
		/// so a new group reads 0 before that.
		/// </summary>
		[Column(Storage="_User_Group_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[DataMember(Order=1)]
		public int User_Group_ID
		{
			get
			{
				return this._User_Group_ID;
			}
			set
			{
				// Only a real change raises the events, so re-assigning the current value leaves
				// the entity unmodified for the change tracker.
				if ((this._User_Group_ID != value))
				{
					this.SendPropertyChanging();
					this._User_Group_ID = value;
					this.SendPropertyChanged("User_Group_ID");
				}
			}
		}

		[Column(Storage="_User_Group_Desc", DbType="NVarChar(200)")]
		[DataMember(Order=2)]
		public string User_Group_Desc
		{
			get
			{
				return this._User_Group_Desc;
			}
			// NVarChar(200) is not enforced here; the setter accepts any length.
			set
			{
				if ((this._User_Group_Desc != value))
				{
					this.SendPropertyChanging();
					this._User_Group_Desc = value;
					this.SendPropertyChanged("User_Group_Desc");
				}
			}
		}

		[Column(Storage="_User_Group_Notes", DbType="NVarChar(1000)")]
		[DataMember(Order=3)]
		public string User_Group_Notes
		{
			get
			{
				return this._User_Group_Notes;
			}
			set
			{
				if ((this._User_Group_Notes != value))
				{
					this.SendPropertyChanging();
					this._User_Group_Notes = value;
					this.SendPropertyChanged("User_Group_Notes");
				}
			}
		}

		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember(Order=4)]
		public System.Nullable<int> Account_ID
		{
			get
			{
				return this._Account_ID;
			}
			set
			{
				if ((this._Account_ID != value))
				{
					this.SendPropertyChanging();
					this._Account_ID = value;
					this.SendPropertyChanged("Account_ID");
				}
			}
		}

		/// <summary>
		/// Unlike User.Enabled, this column allows NULL, so the property has three states. A test
		/// such as Enabled == true is false for both null and false.
		/// </summary>
		[Column(Storage="_Enabled", DbType="Bit")]
		[DataMember(Order=5)]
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

		[Column(Storage="_IsAccountAdminGroup", DbType="Bit")]
		[DataMember(Order=6)]
		public System.Nullable<bool> IsAccountAdminGroup
		{
			get
			{
				return this._IsAccountAdminGroup;
			}
			set
			{
				if ((this._IsAccountAdminGroup != value))
				{
					this.SendPropertyChanging();
					this._IsAccountAdminGroup = value;
					this.SendPropertyChanged("IsAccountAdminGroup");
				}
			}
		}

		[Column(Storage="_Flag", DbType="Bit")]
		[DataMember(Order=7)]
		public System.Nullable<bool> Flag
		{
			get
			{
				return this._Flag;
			}
			set
			{
				if ((this._Flag != value))
				{
					this.SendPropertyChanging();
					this._Flag = value;
					this.SendPropertyChanged("Flag");
				}
			}
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// Shared arguments with an empty name serve all PropertyChanging calls, so listeners learn
		/// that something will change but not which property.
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
		/// Raised after the field is set, with the property's name; there is no event when nobody
		/// has subscribed.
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
		/// Empty. It is reached both from the constructor and from OnDeserializing, because
		/// DataContractSerializer creates instances without running constructors.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Hidden from IntelliSense and invoked by the serializer before members are filled in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
