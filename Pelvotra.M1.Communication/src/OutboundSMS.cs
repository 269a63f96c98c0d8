/*
 * Maps the dbo.OutboundSMS table for LINQ to SQL, one row per SMS to send. Column setters raise
 * PropertyChanging and PropertyChanged only on a real change, and Msg_ID is generated by the
 * database and read back after insert. Sender is the foreign key to Modem.IMEI. The Modem
 * association setter keeps three things in step: Sender, the Modem reference and that modem's
 * OutboundSMS set.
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
	/// An SMS waiting to be sent, or sent, through the modem whose IMEI is Sender ("#GPRSServer#" for
	/// commands the GPRS server sends). Status holds an ESMSstatus value.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.OutboundSMS")]
	public class OutboundSMS : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single shared instance serves every setter, because Changing carries no property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Msg_ID;
		
		private System.Nullable<System.DateTime> _DateCreated;
		
		private System.Nullable<System.DateTime> _DateSent;
		
		private string _Destination;
		
		private string _MessageText;
		
		private string _QueueRef;
		
		private System.Nullable<int> _RetryNo;
		
		private string _Sender;
		
		private System.Nullable<int> _Status;
		
		private System.Nullable<int> _User_ID;
		
		private EntityRef<Modem> _Modem;
		
		public OutboundSMS()
		{
			this._Modem = default(EntityRef<Modem>);
		}
		
		/// <summary>
		/// Database identity: new rows leave it at 0, and SubmitChanges fills it from the generated
		/// value after the insert because of AutoSync.OnInsert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Msg_ID", AutoSync=AutoSync.OnInsert, IsPrimaryKey=true, IsDbGenerated=true, DbType="Int NOT NULL IDENTITY")]
		public int Msg_ID
		{
			get
			{
				return this._Msg_ID;
			}
			set
			{
				if ((this._Msg_ID != value))
				{
					this.SendPropertyChanging();
					this._Msg_ID = value;
					this.SendPropertyChanged("Msg_ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateSent", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateSent
		{
			get
			{
				return this._DateSent;
			}
			set
			{
				if ((this._DateSent != value))
				{
					this.SendPropertyChanging();
					this._DateSent = value;
					this.SendPropertyChanged("DateSent");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Destination", DbType="NVarChar(50)")]
		public string Destination
		{
			get
			{
				return this._Destination;
			}
			set
			{
				if ((this._Destination != value))
				{
					this.SendPropertyChanging();
					this._Destination = value;
					this.SendPropertyChanged("Destination");
				}
			}
		}
		
		/// <summary>
		/// The setter does not enforce the 1000-character length that the DbType declares.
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
		
		/// <summary>
		/// V2CommController puts a new GUID string here on its own queued copy of a message, and
		/// MessageSent carries that copy back.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_QueueRef", DbType="NVarChar(100)")]
		public string QueueRef
		{
			get
			{
				return this._QueueRef;
			}
			set
			{
				if ((this._QueueRef != value))
				{
					this.SendPropertyChanging();
					this._QueueRef = value;
					this.SendPropertyChanged("QueueRef");
				}
			}
		}
		
		/// <summary>
		/// ServiceNotifications starts new rows at 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RetryNo", DbType="Int")]
		public System.Nullable<int> RetryNo
		{
			get
			{
				return this._RetryNo;
			}
			set
			{
				if ((this._RetryNo != value))
				{
					this.SendPropertyChanging();
					this._RetryNo = value;
					this.SendPropertyChanged("RetryNo");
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
					// Once the Modem reference has been loaded or assigned, Sender can only change
					// through Modem; a direct set throws
					// ForeignKeyReferenceAlreadyHasValueException, so the key and the reference
					// never disagree.
					if (this._Modem.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Sender = value;
					this.SendPropertyChanged("Sender");
				}
			}
		}
		
		/// <summary>
		/// Holds an ESMSstatus as int; the setter accepts any int, including numbers the enum does
		/// not define.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="Int")]
		public System.Nullable<int> Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_User_ID", DbType="Int")]
		public System.Nullable<int> User_ID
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Modem_OutboundSMS", Storage="_Modem", ThisKey="Sender", OtherKey="IMEI", IsForeignKey=true)]
		public Modem Modem
		{
			get
			{
				return this._Modem.Entity;
			}
			set
			{
				Modem previousValue = this._Modem.Entity;
				// The second condition lets the first assignment run even when it equals the
				// current value; for example, assigning null to a never-loaded reference still
				// marks it assigned and sets Sender to null.
				if (((previousValue != value) 
							|| (this._Modem.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before leaving the old set because Remove calls
						// detach_OutboundSMS, which assigns Modem = null again; with Entity
						// already null and assigned, that nested call ends at the check above.
						this._Modem.Entity = null;
						previousValue.OutboundSMS.Remove(this);
					}
					this._Modem.Entity = value;
					if ((value != null))
					{
						// Add calls attach_OutboundSMS, which assigns Modem = value again; Entity
						// already equals value and counts as assigned, so the nested call does
						// nothing.
						value.OutboundSMS.Add(this);
						// The field is written directly because the Sender setter would throw now
						// that the reference has a value; no Sender change events are raised here.
						this._Sender = value.IMEI;
					}
					else
					{
						this._Sender = default(string);
					}
					this.SendPropertyChanged("Modem");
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
