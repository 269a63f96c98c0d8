/*
 * Maps dbo.Account: a customer account that users, devices and modems belong to.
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
	/// Holds scalar columns only, with no associations, and the DataMember order fixes the order in
	/// which the members are serialized.
	/// </summary>
	[DataContract, Table(Name = "dbo.Account")]
	public class Account : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private string _AccountName;

		private string _Description;

		private System.Nullable<System.DateTime> _DateTimeCreated;

		private System.Nullable<bool> _IsEnabled;

		private System.Nullable<bool> _Flag;

		#endregion

		public Account()
		{
			// Initialize is empty here, but the constructor and OnDeserializing both call it.
			Initialize();
		}

		/// <summary>
		/// The database assigns the ID on insert and AutoSync copies it back, so an unsaved account
		/// reads 0.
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
				// An unchanged value raises neither event; otherwise PropertyChanging fires before
				// the write and PropertyChanged after it.
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		/// <summary>
		/// The setter doesn't check length against NVarChar(200); the length appears only in the
		/// mapping.
		/// </summary>
		[Column(Storage="_AccountName", DbType="NVarChar(200)")]
		[DataMember(Order=2)]
		public string AccountName
		{
			get
			{
				return this._AccountName;
			}
			set
			{
				// String inequality compares contents, so assigning an equal string held in a
				// different instance raises nothing.
				if ((this._AccountName != value))
				{
					this.SendPropertyChanging();
					this._AccountName = value;
					this.SendPropertyChanged("AccountName");
				}
			}
		}

		[Column(Storage="_Description", DbType="NVarChar(1000)")]
		[DataMember(Order=3)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// Nullable: going from null to a date, or back, counts as a change.
		/// </summary>
		[Column(Storage="_DateTimeCreated", DbType="DateTime")]
		[DataMember(Order=4)]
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

		/// <summary>
		/// Null, true and false are three distinct states here, and null is not treated as false.
		/// </summary>
		[Column(Storage="_IsEnabled", DbType="Bit")]
		[DataMember(Order=5)]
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
		/// Also a nullable bit; this class doesn't use it and gives it no meaning.
		/// </summary>
		[Column(Storage="_Flag", DbType="Bit")]
		[DataMember(Order=6)]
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
		/// Shared by all instances, so PropertyChanging carries an empty property name.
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
		/// Builds new event arguments on each call, carrying the name passed in by the setter.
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
		/// Has nothing to reset, because this class has no entity references.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Runs before DataContract deserialization fills the members, taking the place of the
		/// constructor that the serializer skips.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
