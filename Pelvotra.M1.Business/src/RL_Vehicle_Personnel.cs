/*
 * Maps rows of the dbo.RL_Vehicle_Personnel table to objects for LINQ to SQL. Each row links a
 * vehicle to a person, with an assignment time and flags for whether the link is current and
 * whether that person drives. The vehicle and the person each have a pair of members: a raw
 * nullable key and an entity reference. Assigning the reference rewrites the key and moves this
 * row between the RL_Vehicle_Personnels collections on the old and new entity. Once a reference
 * has been loaded or assigned, its key can no longer be written directly. Every column setter
 * ignores unchanged values and brackets real writes with PropertyChanging and PropertyChanged
 * notifications for change tracking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;


namespace Pelvotra.M1.Business
{
	[DataContract, Table(Name = "dbo.RL_Vehicle_Personnel")]
	public  class RL_Vehicle_Personnel : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		

		#region Private Fields
		private int _ID;
		
		private System.Nullable<int> _Vehicle_ID;
		
		private System.Nullable<int> _Personnel_ID;
		
		private System.Nullable<System.DateTime> _AssignedDateTime;
		
		private System.Nullable<bool> _IsCurrent;
		
		private System.Nullable<bool> _IsDriver;
		
		private EntityRef<Personnel> _Personnel;
		
		private EntityRef<Vehicle> _Vehicle;
		#endregion


		
		public RL_Vehicle_Personnel()
		{
			Initialize();
		}
		
		
		/// <summary>
		/// Identity key produced by the database and read back into _ID after an insert because of
		/// AutoSync.OnInsert; a new object keeps 0 until then unless set.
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
		
		[Column(Storage="_Vehicle_ID", DbType="Int")]
		[DataMember(Order=2)]
		public System.Nullable<int> Vehicle_ID
		{
			get
			{
				return this._Vehicle_ID;
			}
			set
			{
				// Nullable comparison treats two nulls as equal, so writing null over null raises
				// no events.
				if ((this._Vehicle_ID != value))
				{
					// After the Vehicle reference is loaded or assigned, a direct key write would
					// contradict it, so this throws; reassign Vehicle instead.
					if (this._Vehicle.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Vehicle_ID = value;
					this.SendPropertyChanged("Vehicle_ID");
				}
			}
		}
		
		[Column(Storage="_Personnel_ID", DbType="Int")]
		[DataMember(Order=3)]
		public System.Nullable<int> Personnel_ID
		{
			get
			{
				return this._Personnel_ID;
			}
			set
			{
				if ((this._Personnel_ID != value))
				{
					// Same guard as Vehicle_ID, tied to the Personnel reference.
					if (this._Personnel.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Personnel_ID = value;
					this.SendPropertyChanged("Personnel_ID");
				}
			}
		}
		
		[DataMember(Order=4)]
		[Column(Storage="_AssignedDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> AssignedDateTime
		{
			get
			{
				return this._AssignedDateTime;
			}
			set
			{
				if ((this._AssignedDateTime != value))
				{
					this.SendPropertyChanging();
					this._AssignedDateTime = value;
					this.SendPropertyChanged("AssignedDateTime");
				}
			}
		}
		
		[Column(Storage="_IsCurrent", DbType="Bit")]
		[DataMember(Order=5)]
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
		
		[DataMember(Order=6)]
		[Column(Storage="_IsDriver", DbType="Bit")]
		public System.Nullable<bool> IsDriver
		{
			get
			{
				return this._IsDriver;
			}
			set
			{
				if ((this._IsDriver != value))
				{
					this.SendPropertyChanging();
					this._IsDriver = value;
					this.SendPropertyChanged("IsDriver");
				}
			}
		}
		
		[Association(Name="Personnel_RL_Vehicle_Personnel", Storage="_Personnel", ThisKey="Personnel_ID", OtherKey="ID", IsForeignKey=true)]
		public Personnel Personnel
		{
			get
			{
				return this._Personnel.Entity;
			}
			set
			{
				Personnel previousValue = this._Personnel.Entity;
				// Runs when the entity differs, or on the first assignment even if equal; that
				// lets setting null on a new object mark the reference as assigned and clear
				// Personnel_ID.
				if (((previousValue != value) 
							|| (this._Personnel.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Emptying the reference before removing this row from the old person's
						// collection means the link is already cleared while that collection
						// changes.
						this._Personnel.Entity = null;
						previousValue.RL_Vehicle_Personnels.Remove(this);
					}
					this._Personnel.Entity = value;
					if ((value != null))
					{
						value.RL_Vehicle_Personnels.Add(this);
						// The key field is set directly, skipping the Personnel_ID setter and its
						// exception; only "Personnel" is announced. A person with ID 12 gives
						// Personnel_ID 12; null gives null.
						this._Personnel_ID = value.ID;
					}
					else
					{
						this._Personnel_ID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Personnel");
				}
			}
		}
		
		[Association(Name="Vehicle_RL_Vehicle_Personnel", Storage="_Vehicle", ThisKey="Vehicle_ID", OtherKey="ID", IsForeignKey=true)]
		public Vehicle Vehicle
		{
			get
			{
				return this._Vehicle.Entity;
			}
			set
			{
				Vehicle previousValue = this._Vehicle.Entity;
				// Same pattern as Personnel: the row leaves the old vehicle's
				// RL_Vehicle_Personnels, joins the new one, and Vehicle_ID follows the new
				// vehicle's ID or becomes null.
				if (((previousValue != value) 
							|| (this._Vehicle.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Vehicle.Entity = null;
						previousValue.RL_Vehicle_Personnels.Remove(this);
					}
					this._Vehicle.Entity = value;
					if ((value != null))
					{
						value.RL_Vehicle_Personnels.Add(this);
						this._Vehicle_ID = value.ID;
					}
					else
					{
						this._Vehicle_ID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Vehicle");
				}
			}
		}
		#region INotifyPropertyChanging Members
		

		/// <summary>
		/// Shared by all instances; the empty property name tells handlers that something on the
		/// object is about to change without naming the member.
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
		/// Both references start empty, so neither key setter throws until a reference is loaded or
		/// assigned.
		/// </summary>
		private void Initialize()
		{
			this._Personnel = default(EntityRef<Personnel>);
			this._Vehicle = default(EntityRef<Vehicle>);
		}
		
		/// <summary>
		/// Data contract deserialization skips the constructor, so this hook restores both
		/// EntityRef fields before members are read in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
