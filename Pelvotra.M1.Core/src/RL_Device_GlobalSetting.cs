/*
 * Maps one row of dbo.RL_Device_GlobalSettings, linking a DevID to a GlobalSetting through
 * SettingsID and carrying a State string. The GlobalSetting property is the many side of the
 * association whose other side is GlobalSetting.RL_Device_GlobalSettings. Its setter moves this
 * row between parent collections and keeps SettingsID equal to the parent's ID. Once a parent is
 * loaded or assigned, SettingsID can no longer be set directly, and the link must change through
 * GlobalSetting.
 */
namespace Pelvotra.M1.Core
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Runtime.Serialization;

	[global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RL_Device_GlobalSettings")]
	public class RL_Device_GlobalSetting : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.Nullable<int> _DevID;
		
		private System.Nullable<int> _SettingsID;
		
		private string _State;
		
		private EntityRef<GlobalSetting> _GlobalSetting;
		
		public RL_Device_GlobalSetting()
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DevID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=2)] 
		public System.Nullable<int> DevID
		{
			get
			{
				return this._DevID;
			}
			set
			{
				if ((this._DevID != value))
				{
					this.SendPropertyChanging();
					this._DevID = value;
					this.SendPropertyChanged("DevID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SettingsID", DbType="Int")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=3)] 
		public System.Nullable<int> SettingsID
		{
			get
			{
				return this._SettingsID;
			}
			set
			{
				if ((this._SettingsID != value))
				{
					// Changing the key behind a loaded or assigned parent would let the two
					// disagree, so the write is refused with an exception instead.
					if (this._GlobalSetting.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SettingsID = value;
					this.SendPropertyChanged("SettingsID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_State", DbType="VarChar(50)")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=4)] 
		public string State
		{
			get
			{
				return this._State;
			}
			set
			{
				if ((this._State != value))
				{
					this.SendPropertyChanging();
					this._State = value;
					this.SendPropertyChanged("State");
				}
			}
		}
		
		/// <summary>
		/// This property has no DataMember, so the parent is not serialized with this row; only
		/// SettingsID carries the link.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="GlobalSetting_RL_Device_GlobalSetting", Storage="_GlobalSetting", ThisKey="SettingsID", OtherKey="ID", IsForeignKey=true)]
		public GlobalSetting GlobalSetting
		{
			get
			{
				return this._GlobalSetting.Entity;
			}
			set
			{
				GlobalSetting previousValue = this._GlobalSetting.Entity;
				// Also runs when the reference was never loaded or assigned, so even assigning
				// null to a fresh row marks it assigned and blocks later direct SettingsID writes.
				if (((previousValue != value) 
							|| (this._GlobalSetting.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Entity is cleared before Remove because Remove runs the old parent's
						// detach callback, which sets this property to null again. With Entity
						// already null and assigned, that nested call finds nothing to change.
						this._GlobalSetting.Entity = null;
						previousValue.RL_Device_GlobalSettings.Remove(this);
					}
					// Entity is set before Add for the same reason: Add runs the new parent's
					// attach callback, which assigns this property again, and the nested call sees
					// the same parent and stops.
					this._GlobalSetting.Entity = value;
					if ((value != null))
					{
						value.RL_Device_GlobalSettings.Add(this);
						// This writes the field rather than the property, so the check in the
						// SettingsID setter is skipped and no SettingsID event is raised. A parent
						// with ID 7 gives 7; an unsaved parent still reading 0 gives 0.
						this._SettingsID = value.ID;
					}
					else
					{
						this._SettingsID = default(Nullable<int>);
					}
					this.SendPropertyChanged("GlobalSetting");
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
		
		private void Initialize()
		{
			// A default EntityRef has no loaded or assigned value, so SettingsID stays directly
			// settable until a parent is loaded or assigned.
			this._GlobalSetting = default(EntityRef<GlobalSetting>);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			this.Initialize();
		}
	}
}
