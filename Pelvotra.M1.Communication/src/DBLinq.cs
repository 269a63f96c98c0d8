/*
 * Maps two database tables, InboundSMS and SysLogs, to classes whose properties follow one
 * pattern. Each setter ignores an unchanged value; otherwise it raises PropertyChanging, writes
 * the field, then raises PropertyChanged with the property name, so a LINQ to SQL change tracker
 * can record the old value before it is overwritten. InboundSMS also holds an association to a
 * Modem row: Receipient is the foreign key and matches the Modem's IMEI. The Modem setter keeps
 * the key and both sides of the association in step. Once a Modem is loaded or assigned, the key
 * can only change through the Modem setter.
 */
namespace Pelvotra.M1.Communication
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The Storage names on the column attributes let LINQ to SQL fill the backing fields directly
	/// when it loads a row, so loading raises no change events.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.InboundSMS")]
	public class InboundSMS : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One instance is reused for every PropertyChanging raise, which saves an allocation on
		/// each set; because the name is empty, handlers learn only that some property of this
		/// entity is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Msg_ID;
		
		private System.Nullable<System.DateTime> _TimeStamp;
		
		private System.Nullable<System.DateTime> _DateTimeReceived;
		
		private string _Sender;
		
		private System.Nullable<int> _ReferenceNumber;
		
		private string _TimeStampRFC;
		
		private System.Nullable<int> _MessageNumber;
		
		private System.Nullable<int> _SequenceNumber;
		
		private System.Nullable<int> _TimeZone;
		
		private System.Nullable<int> _TotalParts;
		
		private string _MessageText;
		
		private string _Receipient;
		
		/// <summary>
		/// The EntityRef holds the linked Modem, and its HasLoadedOrAssignedValue flag tells the
		/// Receipient and Modem setters whether the association has already been loaded or set.
		/// </summary>
		private EntityRef<Modem> _Modem;

		public InboundSMS()
		{
			// Starts with nothing loaded or assigned, so Receipient may be set freely until the
			// Modem property is first touched.
			this._Modem = default(EntityRef<Modem>);
		}
		
		/// <summary>
		/// The database generates this value, and AutoSync.OnInsert copies it back after the insert
		/// is submitted; a new object holds 0 until then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Msg_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Msg_ID
		{
			get
			{
				return this._Msg_ID;
			}
			set
			{
				// An equal value returns with no events, so assigning the current value never
				// marks the entity as changed.
				if ((this._Msg_ID != value))
				{
					// Raised before the write so a listener can still read the old value.
					this.SendPropertyChanging();
					this._Msg_ID = value;
					this.SendPropertyChanged("Msg_ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> TimeStamp
		{
			get
			{
				return this._TimeStamp;
			}
			set
			{
				// The lifted nullable comparison treats null and null as equal, so writing null
				// over null raises nothing, while null against a date counts as a change.
				if ((this._TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._TimeStamp = value;
					this.SendPropertyChanged("TimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTimeReceived", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateTimeReceived
		{
			get
			{
				return this._DateTimeReceived;
			}
			set
			{
				if ((this._DateTimeReceived != value))
				{
					this.SendPropertyChanging();
					this._DateTimeReceived = value;
					this.SendPropertyChanged("DateTimeReceived");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sender", DbType="NVarChar(50)")]
		public string Sender
		{
			get
			{
				return this._Sender;
			}
			set
			{
				if ((this._Sender != value))
				{
					this.SendPropertyChanging();
					this._Sender = value;
					this.SendPropertyChanged("Sender");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReferenceNumber", DbType="Int")]
		public System.Nullable<int> ReferenceNumber
		{
			get
			{
				return this._ReferenceNumber;
			}
			set
			{
				if ((this._ReferenceNumber != value))
				{
					this.SendPropertyChanging();
					this._ReferenceNumber = value;
					this.SendPropertyChanged("ReferenceNumber");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeStampRFC", DbType="NVarChar(50)")]
		public string TimeStampRFC
		{
			get
			{
				return this._TimeStampRFC;
			}
			set
			{
				if ((this._TimeStampRFC != value))
				{
					this.SendPropertyChanging();
					this._TimeStampRFC = value;
					this.SendPropertyChanged("TimeStampRFC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageNumber", DbType="Int")]
		public System.Nullable<int> MessageNumber
		{
			get
			{
				return this._MessageNumber;
			}
			set
			{
				if ((this._MessageNumber != value))
				{
					this.SendPropertyChanging();
					this._MessageNumber = value;
					this.SendPropertyChanged("MessageNumber");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SequenceNumber", DbType="Int")]
		public System.Nullable<int> SequenceNumber
		{
			get
			{
				return this._SequenceNumber;
			}
			set
			{
				if ((this._SequenceNumber != value))
				{
					this.SendPropertyChanging();
					this._SequenceNumber = value;
					this.SendPropertyChanged("SequenceNumber");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeZone", DbType="Int")]
		public System.Nullable<int> TimeZone
		{
			get
			{
				return this._TimeZone;
			}
			set
			{
				if ((this._TimeZone != value))
				{
					this.SendPropertyChanging();
					this._TimeZone = value;
					this.SendPropertyChanged("TimeZone");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TotalParts", DbType="Int")]
		public System.Nullable<int> TotalParts
		{
			get
			{
				return this._TotalParts;
			}
			set
			{
				if ((this._TotalParts != value))
				{
					this.SendPropertyChanging();
					this._TotalParts = value;
					this.SendPropertyChanged("TotalParts");
				}
			}
		}
		
		/// <summary>
		/// The setter does not check length; the column allows at most 1000 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageText", DbType="NVarChar(1000)")]
		public string MessageText
		{
			get
			{
				return this._MessageText;
			}
			set
			{
				if ((this._MessageText != value))
				{
					this.SendPropertyChanging();
					this._MessageText = value;
					this.SendPropertyChanged("MessageText");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Receipient", DbType="NVarChar(50)")]
		public string Receipient
		{
			get
			{
				return this._Receipient;
			}
			set
			{
				if ((this._Receipient != value))
				{
					// After the Modem has been loaded or assigned, changing the key directly would
					// make Receipient disagree with the Modem entity, so the setter throws
					// instead.
					if (this._Modem.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Receipient = value;
					this.SendPropertyChanged("Receipient");
				}
			}
		}
		
		/// <summary>
		/// Joins Receipient to Modem.IMEI; IsForeignKey marks this side as the holder of the key.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Modem_InboundSMS", Storage="_Modem", ThisKey="Receipient", OtherKey="IMEI", IsForeignKey=true)]
		public Modem Modem
		{
			get
			{
				return this._Modem.Entity;
			}
			set
			{
				Modem previousValue = this._Modem.Entity;
				// The second test lets the first assignment through even when the value equals the
				// current null entity, so the reference becomes marked as assigned.
				if (((previousValue != value) 
							|| (this._Modem.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. If removal sets this message's
						// Modem back to null, the setter then sees null with a value already
						// assigned and returns without recursing.
						this._Modem.Entity = null;
						previousValue.InboundSMS.Remove(this);
					}
					this._Modem.Entity = value;
					if ((value != null))
					{
						// Adding this message to the new modem's collection keeps both sides of
						// the association in agreement. Receipient is then written straight to the
						// field, so assigning a modem with IMEI "A" sets Receipient to "A" with
						// only Modem events raised.
						value.InboundSMS.Add(this);
						this._Receipient = value.IMEI;
					}
					else
					{
						// Clearing the association also clears the foreign key, so the row no
						// longer points at any modem.
						this._Receipient = default(string);
					}
					this.SendPropertyChanged("Modem");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// The method is virtual, so a subclass can intercept both events without changing each
		/// setter.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// A new event-args object is made on each raise because it carries the changed
				// property's name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// Uses the same setter and event pattern as InboundSMS but has no associations, so every
	/// column can be set in any order.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SysLogs")]
	public class SysLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _EventID;
		
		private string _Parameters;
		
		private string _OtherInfo;
		
		private System.Nullable<System.DateTime> _EventDateTime;
		
		public SysLog()
		{
		}
		
		/// <summary>
		/// The ID is an identity column filled in from the database after insert, as with Msg_ID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventID", DbType="Int")]
		public System.Nullable<int> EventID
		{
			get
			{
				return this._EventID;
			}
			set
			{
				// The nullable comparison means a change from null to any event number, or the
				// reverse, raises both events.
				if ((this._EventID != value))
				{
					this.SendPropertyChanging();
					this._EventID = value;
					this.SendPropertyChanged("EventID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Parameters", DbType="NVarChar(1000)")]
		public string Parameters
		{
			get
			{
				return this._Parameters;
			}
			set
			{
				if ((this._Parameters != value))
				{
					this.SendPropertyChanging();
					this._Parameters = value;
					this.SendPropertyChanged("Parameters");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OtherInfo", DbType="NVarChar(1000)")]
		public string OtherInfo
		{
			get
			{
				return this._OtherInfo;
			}
			set
			{
				if ((this._OtherInfo != value))
				{
					this.SendPropertyChanging();
					this._OtherInfo = value;
					this.SendPropertyChanged("OtherInfo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> EventDateTime
		{
			get
			{
				return this._EventDateTime;
			}
			set
			{
				if ((this._EventDateTime != value))
				{
					this.SendPropertyChanging();
					this._EventDateTime = value;
					this.SendPropertyChanged("EventDateTime");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
