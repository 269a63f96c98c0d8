/*
 * Maps one row of dbo.GlobalSettings: a setting type and value, an ON and an OFF command string, a
 * current value and description. It also holds the collection of RL_Device_GlobalSetting rows
 * whose SettingsID points at this row's ID. Initialize wires that collection to attach and detach
 * callbacks, which keep each child's GlobalSetting reference, and through it the child's
 * SettingsID, in step with membership. A serializing flag, set by OnSerializing and cleared by
 * OnSerialized, makes the collection getter return null when the children were never loaded, so
 * serialization does not pull them from the database.
 */
namespace Pelvotra.M1.Core
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Runtime.Serialization;

	[global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GlobalSettings")]
	public class GlobalSetting : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private int _AppSettingsType;
		
		private int _AppSettingsValue;
		
		private string _AssociateONCommand;
		
		private string _AssocaiteOFFCommand;
		
		private string _CurrentValue;
		
		private string _CurrentDescription;
		
		private EntitySet<RL_Device_GlobalSetting> _RL_Device_GlobalSettings;
		
		/// <summary>
		/// True only between OnSerializing and OnSerialized; only the collection getter reads it.
		/// </summary>
		private bool serializing;
		
		public GlobalSetting()
		{
			this.Initialize();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=1)] 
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppSettingsType", DbType="Int NOT NULL")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=2)] 
		public int AppSettingsType
		{
			get
			{
				return this._AppSettingsType;
			}
			set
			{
				if ((this._AppSettingsType != value))
				{
					this.SendPropertyChanging();
					this._AppSettingsType = value;
					this.SendPropertyChanged("AppSettingsType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppSettingsValue", DbType="Int NOT NULL")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=3)] 
		public int AppSettingsValue
		{
			get
			{
				return this._AppSettingsValue;
			}
			set
			{
				if ((this._AppSettingsValue != value))
				{
					this.SendPropertyChanging();
					this._AppSettingsValue = value;
					this.SendPropertyChanged("AppSettingsValue");
				}
			}
		}
		
		/// <summary>
		/// The VarChar(100) column limits this to 100 characters; the setter itself does not check
		/// the length.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AssociateONCommand", DbType="VarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=4)] 
		public string AssociateONCommand
		{
			get
			{
				return this._AssociateONCommand;
			}
			set
			{
				if ((this._AssociateONCommand != value))
				{
					this.SendPropertyChanging();
					this._AssociateONCommand = value;
					this.SendPropertyChanged("AssociateONCommand");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AssocaiteOFFCommand", DbType="VarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=5)] 
		public string AssocaiteOFFCommand
		{
			get
			{
				return this._AssocaiteOFFCommand;
			}
			set
			{
				if ((this._AssocaiteOFFCommand != value))
				{
					this.SendPropertyChanging();
					this._AssocaiteOFFCommand = value;
					this.SendPropertyChanged("AssocaiteOFFCommand");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CurrentValue", DbType="VarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=6)] 
		public string CurrentValue
		{
			get
			{
				return this._CurrentValue;
			}
			set
			{
				if ((this._CurrentValue != value))
				{
					this.SendPropertyChanging();
					this._CurrentValue = value;
					this.SendPropertyChanged("CurrentValue");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CurrentDescription", DbType="VarChar(100)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=7)] 
		public string CurrentDescription
		{
			get
			{
				return this._CurrentDescription;
			}
			set
			{
				if ((this._CurrentDescription != value))
				{
					this.SendPropertyChanging();
					this._CurrentDescription = value;
					this.SendPropertyChanged("CurrentDescription");
				}
			}
		}
		
		/// <summary>
		/// A child belongs here when its SettingsID equals this ID. EmitDefaultValue=false omits
		/// the member entirely when the getter returns null.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="GlobalSetting_RL_Device_GlobalSetting", Storage="_RL_Device_GlobalSettings", ThisKey="ID", OtherKey="SettingsID")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=8, EmitDefaultValue=false)] 
		public EntitySet<RL_Device_GlobalSetting> RL_Device_GlobalSettings
		{
			get
			{
				// HasLoadedOrAssignedValues is false when the set was neither loaded nor assigned.
				// Returning null then drops the member rather than enumerating it, which would
				// start a deferred load in the middle of serialization.
				if ((this.serializing && (this._RL_Device_GlobalSettings.HasLoadedOrAssignedValues == false)))
				{
					return null;
				}
				return this._RL_Device_GlobalSettings;
			}
			set
			{
				// Assign replaces the set's contents, so the attach and detach callbacks run for
				// the children that come and go.
				this._RL_Device_GlobalSettings.Assign(value);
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
		
		/// <summary>
		/// Runs when a child is added to the set. SendPropertyChanging first marks this parent as
		/// changing for the tracking context. Setting entity.GlobalSetting then routes through the
		/// child's setter, which also sets the child's SettingsID to this ID.
		/// </summary>
		private void attach_RL_Device_GlobalSettings(RL_Device_GlobalSetting entity)
		{
			this.SendPropertyChanging();
			entity.GlobalSetting = this;
		}
		
		/// <summary>
		/// Runs when a child leaves the set; clearing its GlobalSetting also sets its SettingsID to
		/// null.
		/// </summary>
		private void detach_RL_Device_GlobalSettings(RL_Device_GlobalSetting entity)
		{
			this.SendPropertyChanging();
			entity.GlobalSetting = null;
		}

		private void Initialize()
		{
			// The collection getter and setter both dereference this field, so it must exist
			// before either is used. The constructor and OnDeserializing both call Initialize, so
			// the set exists however the object was created.
			this._RL_Device_GlobalSettings = new EntitySet<RL_Device_GlobalSetting>(new Action<RL_Device_GlobalSetting>(this.attach_RL_Device_GlobalSettings), new Action<RL_Device_GlobalSetting>(this.detach_RL_Device_GlobalSettings));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			this.Initialize();
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerializing()]
		public void OnSerializing(StreamingContext context)
		{
			// Raised before the object is written, so the collection getter sees the flag for the
			// whole write.
			this.serializing = true;
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerialized()]
		public void OnSerialized(StreamingContext context)
		{
			// Cleared afterwards so ordinary reads of RL_Device_GlobalSettings return the set
			// again and can load it on demand.
			this.serializing = false;
		}
	}
}
