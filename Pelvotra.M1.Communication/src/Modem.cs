/*
 * Maps the dbo.Modem table for LINQ to SQL, one row per GSM modem keyed by its IMEI. Each column
 * setter raises PropertyChanging before and PropertyChanged after a real change, so a tracking
 * DataContext can record edits and original values. The two EntitySet associations call back into
 * this class whenever a message is added to or removed from them, and those callbacks point the
 * message's Modem reference back at this row. IMEI is the primary key that InboundSMS.Receipient
 * and OutboundSMS.Sender match against. SerialPortName and GetModemAlias are read-only helpers
 * over the same fields and map to no column.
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
	/// A GSM modem the message server uses, keyed by its IMEI. Received (InboundSMS.Receipient) and
	/// outgoing (OutboundSMS.Sender) messages point at it by IMEI.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Modem")]
	public class Modem : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One instance is shared by every Modem: PropertyChanging carries no property name here,
		/// so every setter can reuse the same empty-name args without allocating.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _IMEI;
		
		private string _Port;
		
		private System.Nullable<int> _BaudRate;
		
		private System.Nullable<int> _Databits;
		
		private System.Nullable<int> _StopBits;
		
		private System.Nullable<int> _Parity;
		
		private System.Nullable<int> _FlowControl;
		
		private System.Nullable<int> _MessageMemory;
		
		private string _Manufacturer;
		
		private string _Model;
		
		private string _IMSI;
		
		private string _CurrentMobileNo;
		
		private string _CurrentNetwork;
		
		private System.Nullable<bool> _Active;
		
		private EntitySet<InboundSMS> _InboundSMS;
		
		private EntitySet<OutboundSMS> _OutboundSMS;
		
		public Modem()
		{
			// The attach and detach callbacks run when an entity joins or leaves the set, so each
			// message's Modem reference follows its set membership.
			this._InboundSMS = new EntitySet<InboundSMS>(new Action<InboundSMS>(this.attach_InboundSMS), new Action<InboundSMS>(this.detach_InboundSMS));
			this._OutboundSMS = new EntitySet<OutboundSMS>(new Action<OutboundSMS>(this.attach_OutboundSMS), new Action<OutboundSMS>(this.detach_OutboundSMS));
		}
		
		/// <summary>
		/// IMEI is both the primary key and the value that InboundSMS.Receipient and
		/// OutboundSMS.Sender hold, so changing it leaves rows that point at the old IMEI
		/// unmatched.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IMEI", CanBeNull=false, IsPrimaryKey=true, DbType="NVarChar(50) NOT NULL")]
		public string IMEI
		{
			get
			{
				return this._IMEI;
			}
			set
			{
				// The inequality test makes assigning the current value a no-op: no events fire
				// and the DataContext sees no change; the same pattern holds for every column
				// setter below.
				if ((this._IMEI != value))
				{
					// Changing has to fire before the field is written so that a tracking
					// DataContext can copy the original value first.
					this.SendPropertyChanging();
					this._IMEI = value;
					this.SendPropertyChanged("IMEI");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Port", DbType="NVarChar(50)")]
		public string Port
		{
			get
			{
				return this._Port;
			}
			set
			{
				if ((this._Port != value))
				{
					this.SendPropertyChanging();
					this._Port = value;
					this.SendPropertyChanged("Port");
				}
			}
		}
		
		/// <summary>
		/// The serial settings are nullable and stay null when not stored; V2CommController fills
		/// BaudRate and Databits on the modem it detects, but not StopBits, Parity or FlowControl.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BaudRate", DbType="Int")]
		public System.Nullable<int> BaudRate
		{
			get
			{
				return this._BaudRate;
			}
			set
			{
				if ((this._BaudRate != value))
				{
					this.SendPropertyChanging();
					this._BaudRate = value;
					this.SendPropertyChanged("BaudRate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Databits", DbType="Int")]
		public System.Nullable<int> Databits
		{
			get
			{
				return this._Databits;
			}
			set
			{
				if ((this._Databits != value))
				{
					this.SendPropertyChanging();
					this._Databits = value;
					this.SendPropertyChanged("Databits");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StopBits", DbType="Int")]
		public System.Nullable<int> StopBits
		{
			get
			{
				return this._StopBits;
			}
			set
			{
				if ((this._StopBits != value))
				{
					this.SendPropertyChanging();
					this._StopBits = value;
					this.SendPropertyChanged("StopBits");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Parity", DbType="Int")]
		public System.Nullable<int> Parity
		{
			get
			{
				return this._Parity;
			}
			set
			{
				if ((this._Parity != value))
				{
					this.SendPropertyChanging();
					this._Parity = value;
					this.SendPropertyChanged("Parity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowControl", DbType="Int")]
		public System.Nullable<int> FlowControl
		{
			get
			{
				return this._FlowControl;
			}
			set
			{
				if ((this._FlowControl != value))
				{
					this.SendPropertyChanging();
					this._FlowControl = value;
					this.SendPropertyChanged("FlowControl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageMemory", DbType="Int")]
		public System.Nullable<int> MessageMemory
		{
			get
			{
				return this._MessageMemory;
			}
			set
			{
				if ((this._MessageMemory != value))
				{
					this.SendPropertyChanging();
					this._MessageMemory = value;
					this.SendPropertyChanged("MessageMemory");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Manufacturer", DbType="NVarChar(100)")]
		public string Manufacturer
		{
			get
			{
				return this._Manufacturer;
			}
			set
			{
				if ((this._Manufacturer != value))
				{
					this.SendPropertyChanging();
					this._Manufacturer = value;
					this.SendPropertyChanged("Manufacturer");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Model", DbType="NVarChar(100)")]
		public string Model
		{
			get
			{
				return this._Model;
			}
			set
			{
				if ((this._Model != value))
				{
					this.SendPropertyChanging();
					this._Model = value;
					this.SendPropertyChanged("Model");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IMSI", DbType="NVarChar(50)")]
		public string IMSI
		{
			get
			{
				return this._IMSI;
			}
			set
			{
				if ((this._IMSI != value))
				{
					this.SendPropertyChanging();
					this._IMSI = value;
					this.SendPropertyChanged("IMSI");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CurrentMobileNo", DbType="NVarChar(50)")]
		public string CurrentMobileNo
		{
			get
			{
				return this._CurrentMobileNo;
			}
			set
			{
				if ((this._CurrentMobileNo != value))
				{
					this.SendPropertyChanging();
					this._CurrentMobileNo = value;
					this.SendPropertyChanged("CurrentMobileNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CurrentNetwork", DbType="NVarChar(100)")]
		public string CurrentNetwork
		{
			get
			{
				return this._CurrentNetwork;
			}
			set
			{
				if ((this._CurrentNetwork != value))
				{
					this.SendPropertyChanging();
					this._CurrentNetwork = value;
					this.SendPropertyChanged("CurrentNetwork");
				}
			}
		}
		
		/// <summary>
		/// Nullable, so a row can be neither active nor inactive; V2CommController sets it to true
		/// on each modem it finds.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Active", DbType="Bit")]
		public System.Nullable<bool> Active
		{
			get
			{
				return this._Active;
			}
			set
			{
				if ((this._Active != value))
				{
					this.SendPropertyChanging();
					this._Active = value;
					this.SendPropertyChanged("Active");
				}
			}
		}
		
		/// <summary>
		/// ThisKey and OtherKey pair this modem's IMEI with the InboundSMS member named Receipient,
		/// which must stay spelled exactly as that member is named.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Modem_InboundSMS", Storage="_InboundSMS", ThisKey="IMEI", OtherKey="Receipient")]
		public EntitySet<InboundSMS> InboundSMS
		{
			get
			{
				return this._InboundSMS;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object, so
				// the attach and detach callbacks still run for the entities that move in or out.
				this._InboundSMS.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Modem_OutboundSMS", Storage="_OutboundSMS", ThisKey="IMEI", OtherKey="Sender")]
		public EntitySet<OutboundSMS> OutboundSMS
		{
			get
			{
				return this._OutboundSMS;
			}
			set
			{
				this._OutboundSMS.Assign(value);
			}
		}
		
		/// <summary>
		/// The serial port the modem is attached to (the Port column).
		/// </summary>
		public string SerialPortName
		{
			// Reads the same field as Port, so the two always agree; it has no setter and no
			// column of its own.
			get
			{
				return this._Port;
			}
		}
		
		/// <summary>
		/// The name the modem is shown and logged by: manufacturer and model, with its own number
		/// when known; the IMEI when the modem reported neither.
		/// </summary>
		public string GetModemAlias()
		{
			// Null parts count as empty and the join is trimmed, so with Manufacturer null and
			// Model "M20" the alias is "M20" rather than " M20".
			string sAlias = ((this._Manufacturer ?? string.Empty) + " " + (this._Model ?? string.Empty)).Trim();
			if (sAlias.Length == 0)
			{
				// With neither manufacturer nor model the IMEI stands in; if IMEI is null too and
				// no number is known, the method returns null.
				sAlias = this._IMEI;
			}
			if (!String.IsNullOrEmpty(this._CurrentMobileNo))
			{
				// Continuing the example above, a CurrentMobileNo of "12345" turns "M20" into "M20
				// (12345)".
				sAlias = sAlias + " (" + this._CurrentMobileNo + ")";
			}
			return sAlias;
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so that a subclass can change how notification is raised; every mapped setter
		/// and every association callback below goes through it.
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
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// The EntitySet calls this when an InboundSMS is added; no column of the modem changes,
		/// but Changing is still raised because the modem's set contents changed.
		/// </summary>
		private void attach_InboundSMS(InboundSMS entity)
		{
			this.SendPropertyChanging();
			entity.Modem = this;
		}
		
		private void detach_InboundSMS(InboundSMS entity)
		{
			this.SendPropertyChanging();
			// On removal the message's back-reference is cleared, so the message no longer names
			// this modem.
			entity.Modem = null;
		}
		
		private void attach_OutboundSMS(OutboundSMS entity)
		{
			this.SendPropertyChanging();
			// Assigning through the OutboundSMS.Modem setter also copies this IMEI into the
			// message's Sender field.
			entity.Modem = this;
		}
		
		private void detach_OutboundSMS(OutboundSMS entity)
		{
			this.SendPropertyChanging();
			entity.Modem = null;
		}
	}
}
