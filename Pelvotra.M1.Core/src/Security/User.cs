/*
 * Maps dbo.User: a person who signs in to the client. Password holds md5(clear + salt) + ":" + salt.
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
	[DataContract, Table(Name = "dbo.User")]
	public partial class User : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		/// <summary>
		/// Backing fields named in each Column's Storage. LINQ to SQL fills them directly when it
		/// materializes a row, so loading from the database goes around the setters and raises no
		/// change events.
		/// </summary>
		private int _User_ID;

		private string _Username;

		private string _Password;

		private string _First_Name;

		private string _Middle_Name;

		private string _Last_Name;

		private string _Email;

		private string _Mobile_No;

		/// <summary>
		/// Maps a Bit NOT NULL column, so it is a plain bool that starts false. A new User inserted
		/// without setting Enabled is stored as false.
		/// </summary>
		private bool _Enabled;

		private System.Nullable<bool> _Flag;

		private System.Nullable<bool> _IsMainAccountAdmin;

		private System.Nullable<int> _Account_ID;

		private System.Nullable<int> _NoAccess_Flag;

		private string _Params;

		private System.Nullable<int> _User_Group_ID;

		private System.Nullable<System.DateTime> _Locked;

		private System.Nullable<int> _LoginAttempts;

		private System.Nullable<System.DateTime> _PasswordModified;

		private System.Nullable<bool> _ForcePasswordReset;

		#endregion

		/// <summary>
		/// Runs Initialize. Deserialization skips constructors, so OnDeserializing calls the same
		/// method to give both paths the same setup.
		/// </summary>
		public User()
		{
			Initialize();
		}

		/// <summary>
		/// Identity key: the database assigns it on insert, and AutoSync.OnInsert copies the new
		/// value back into User_ID after the insert is submitted, so a new User reads 0 until then.
		/// </summary>
		[Column(Storage="_User_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[DataMember]
		public int User_ID
		{
			get
			{
				return this._User_ID;
			}
			set
			{
				// Assigning the value the property already holds raises neither event, so it does
				// not mark the entity changed. For strings != compares text, so an equal but
				// separate string instance counts as unchanged.
				if ((this._User_ID != value))
				{
					// PropertyChanging goes out before the field changes, which lets LINQ to SQL's
					// change tracker record the entity's original values before its first edit.
					this.SendPropertyChanging();
					this._User_ID = value;
					// The name passed must match the property name exactly, because
					// PropertyChanged listeners such as WPF bindings match on it.
					this.SendPropertyChanged("User_ID");
				}
			}
		}

		/// <summary>
		/// DbType lengths such as NVarChar(100) are not checked by the setters; they only describe
		/// the column.
		/// </summary>
		[Column(Storage="_Username", DbType="NVarChar(100)")]
		[DataMember]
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

		[Column(Storage="_Password", DbType="NVarChar(200)")]
		[DataMember]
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

		[Column(Storage="_First_Name", DbType="NVarChar(100)")]
		[DataMember]
		public string First_Name
		{
			get
			{
				return this._First_Name;
			}
			set
			{
				if ((this._First_Name != value))
				{
					this.SendPropertyChanging();
					this._First_Name = value;
					this.SendPropertyChanged("First_Name");
				}
			}
		}

		[Column(Storage="_Middle_Name", DbType="NVarChar(100)")]
		[DataMember]
		public string Middle_Name
		{
			get
			{
				return this._Middle_Name;
			}
			set
			{
				if ((this._Middle_Name != value))
				{
					this.SendPropertyChanging();
					this._Middle_Name = value;
					this.SendPropertyChanged("Middle_Name");
				}
			}
		}

		[Column(Storage="_Last_Name", DbType="NVarChar(100)")]
		[DataMember]
		public string Last_Name
		{
			get
			{
				return this._Last_Name;
			}
			set
			{
				if ((this._Last_Name != value))
				{
					this.SendPropertyChanging();
					this._Last_Name = value;
					this.SendPropertyChanged("Last_Name");
				}
			}
		}

		[Column(Storage="_Email", DbType="NVarChar(200)")]
		[DataMember]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}

		[Column(Storage="_Mobile_No", DbType="NVarChar(50)")]
		[DataMember]
		public string Mobile_No
		{
			get
			{
				return this._Mobile_No;
			}
			set
			{
				if ((this._Mobile_No != value))
				{
					this.SendPropertyChanging();
					this._Mobile_No = value;
					this.SendPropertyChanged("Mobile_No");
				}
			}
		}

		[Column(Storage="_Enabled", DbType="Bit NOT NULL")]
		[DataMember]
		public bool Enabled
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

		[Column(Storage="_Flag", DbType="Bit")]
		[DataMember]
		public System.Nullable<bool> Flag
		{
			get
			{
				return this._Flag;
			}
			set
			{
				// Nullable comparison is lifted: null against false counts as a change and raises
				// both events, while null against null does not.
				if ((this._Flag != value))
				{
					this.SendPropertyChanging();
					this._Flag = value;
					this.SendPropertyChanged("Flag");
				}
			}
		}

		[Column(Storage="_IsMainAccountAdmin", DbType="Bit")]
		[DataMember]
		public System.Nullable<bool> IsMainAccountAdmin
		{
			get
			{
				return this._IsMainAccountAdmin;
			}
			set
			{
				if ((this._IsMainAccountAdmin != value))
				{
					this.SendPropertyChanging();
					this._IsMainAccountAdmin = value;
					this.SendPropertyChanged("IsMainAccountAdmin");
				}
			}
		}

		[Column(Storage="_Account_ID", DbType="Int")]
		[DataMember]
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

		[Column(Storage="_NoAccess_Flag", DbType="Int")]
		[DataMember]
		public System.Nullable<int> NoAccess_Flag
		{
			get
			{
				return this._NoAccess_Flag;
			}
			set
			{
				if ((this._NoAccess_Flag != value))
				{
					this.SendPropertyChanging();
					this._NoAccess_Flag = value;
					this.SendPropertyChanged("NoAccess_Flag");
				}
			}
		}

		[Column(Storage="_Params", DbType="NVarChar(1000)")]
		[DataMember]
		public string Params
		{
			get
			{
				return this._Params;
			}
			set
			{
				if ((this._Params != value))
				{
					this.SendPropertyChanging();
					this._Params = value;
					this.SendPropertyChanged("Params");
				}
			}
		}

		[Column(Storage="_User_Group_ID", DbType="Int")]
		[DataMember]
		public System.Nullable<int> User_Group_ID
		{
			get
			{
				return this._User_Group_ID;
			}
			set
			{
				if ((this._User_Group_ID != value))
				{
					this.SendPropertyChanging();
					this._User_Group_ID = value;
					this.SendPropertyChanged("User_Group_ID");
				}
			}
		}

		/// <summary>
		/// Locked, LoginAttempts and PasswordModified have no DataMember, so DataContractSerializer
		/// leaves them out. A User that crosses the service boundary arrives with these three null.
		/// </summary>
		[Column(Storage="_Locked", DbType="DateTime")]
		public System.Nullable<System.DateTime> Locked
		{
			get
			{
				return this._Locked;
			}
			set
			{
				if ((this._Locked != value))
				{
					this.SendPropertyChanging();
					this._Locked = value;
					this.SendPropertyChanged("Locked");
				}
			}
		}

		[Column(Storage="_LoginAttempts", DbType="Int")]
		public System.Nullable<int> LoginAttempts
		{
			get
			{
				return this._LoginAttempts;
			}
			set
			{
				if ((this._LoginAttempts != value))
				{
					this.SendPropertyChanging();
					this._LoginAttempts = value;
					this.SendPropertyChanged("LoginAttempts");
				}
			}
		}

		[Column(Storage="_PasswordModified", DbType="DateTime")]
		public System.Nullable<System.DateTime> PasswordModified
		{
			get
			{
				return this._PasswordModified;
			}
			set
			{
				if ((this._PasswordModified != value))
				{
					this.SendPropertyChanging();
					this._PasswordModified = value;
					this.SendPropertyChanged("PasswordModified");
				}
			}
		}

		[Column(Storage="_ForcePasswordReset", DbType="Bit")]
		[DataMember]
		public System.Nullable<bool> ForcePasswordReset
		{
			get
			{
				return this._ForcePasswordReset;
			}
			set
			{
				if ((this._ForcePasswordReset != value))
				{
					this.SendPropertyChanging();
					this._ForcePasswordReset = value;
					this.SendPropertyChanged("ForcePasswordReset");
				}
			}
		}

		/// <summary>
		/// The next three fields have no Column attribute, so LINQ to SQL neither loads nor saves
		/// them. Their setters raise no events, so changing them does not mark the entity dirty.
		/// </summary>
		private string _ClearTextPassword;

		private string _Session;

		private string _UserAccess;

		/// <summary>
		/// Not a column: the password as typed, sent by the client where the service needs it in clear.
		/// </summary>
		[DataMember]
		public string ClearTextPassword
		{
			// Kept only in memory and in serialized form; a User loaded from the database has it
			// null until it is set.
			get { return this._ClearTextPassword; }
			set { this._ClearTextPassword = value; }
		}

		/// <summary>
		/// Not a column: the session ID Authenticate gives the user (also kept in dbo.Session).
		/// </summary>
		[DataMember]
		public string Session
		{
			get { return this._Session; }
			set { this._Session = value; }
		}

		/// <summary>
		/// Not a column: the descriptions of the user's groups, each followed by '|'.
		/// </summary>
		[DataMember]
		public string UserAccess
		{
			get { return this._UserAccess; }
			set { this._UserAccess = value; }
		}

		#region INotifyPropertyChanging Members
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging call, so a
		/// handler cannot tell from the arguments which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Called by every mapped setter before assignment; does nothing when no one has
		/// subscribed.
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
		/// Builds new arguments each time, carrying the property name, unlike the Changing side.
		/// Data binding uses that name to refresh only the matching field.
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
		/// Empty body. Any setup placed here runs both for constructed instances and, through
		/// OnDeserializing, for deserialized ones.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// DataContractSerializer calls this before filling the members of a deserialized User,
		/// since it creates the object without running the constructor. EditorBrowsable hides it
		/// from IntelliSense.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
