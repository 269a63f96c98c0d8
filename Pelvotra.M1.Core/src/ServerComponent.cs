/*
 * Defines two LINQ to SQL entities that are also data contracts, so the same objects can be loaded
 * from the database and sent to clients. Each mapped setter does nothing when the value is
 * unchanged. Otherwise it raises PropertyChanging before writing the field and PropertyChanged
 * after, which lets a DataContext record the original value and track edits. Members without a
 * Column attribute travel only through serialization and are never stored. TempSensor owns an
 * EntitySet of link records whose callbacks maintain each record's back-reference. Its
 * serialization hooks keep an unloaded set from being written.
 */
namespace Pelvotra.M1.Core
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Xml.Serialization;
    using System.Runtime.Serialization;


	[Table(Name="dbo.ServerComponent")]
	[DataContract]
    public class ServerComponent : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging
		/// notification, since that event is raised without naming the property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// These three fields have no Column mapping, so LINQ to SQL neither loads nor saves them;
        /// callers must fill them by hand.
        /// </summary>
        private string dbVersion;

        private string dbSize;

        private string indexSize;
		
		private int _SystemServerID;

		private System.Nullable<int> _CurrentStatus;

		private string _CurrentVersion;

        [DataMember]
        public string DatabaseVersion
        {
            get { return this.dbVersion; }
            set { this.dbVersion = value; }
        }

        [DataMember]
        public string DataSize
        {
            get { return this.dbSize; }
            set { this.dbSize = value; }
        }

        /// <summary>
        /// IndexSize has no DataMember either, so it is lost when the object is serialized.
        /// </summary>
        public string IndexSize
        {
            get { return this.indexSize; }
            set { this.indexSize = value; }
        }
    
		public ServerComponent()
		{
			this.Initialize();
		}
		
		[Column(Storage="_SystemServerID", DbType="Int NOT NULL", IsPrimaryKey=true)]
        [DataMember(Order = 1)]
		public int SystemServerID
		{
			get
			{
				return this._SystemServerID;
			}
			set
			{
				// Equal values raise no events and mark nothing as changed.
				if ((this._SystemServerID != value))
				{
					// Raised before the assignment so a change tracker still sees the old value.
					this.SendPropertyChanging();
					this._SystemServerID = value;
					this.SendPropertyChanged("SystemServerID");
				}
			}
		}
		
		[Column(Storage="_CurrentStatus", DbType="Int")]
        [DataMember(Order = 2)]
        public System.Nullable<int> CurrentStatus
		{
			get
			{
				return this._CurrentStatus;
			}
			set
			{
				// The lifted nullable comparison treats null versus 5 as different and null versus
				// null as equal, so clearing the status still notifies.
				if ((this._CurrentStatus != value))
				{
					this.SendPropertyChanging();
					this._CurrentStatus = value;
					this.SendPropertyChanged("CurrentStatus");
				}
			}
		}
		
		[Column(Storage="_CurrentVersion", DbType="VarChar(4000)")]
        [DataMember(Order = 3)]
        public string CurrentVersion
		{
			get
			{
				return this._CurrentVersion;
			}
			set
			{
				if ((this._CurrentVersion != value))
				{
					this.SendPropertyChanging();
					this._CurrentVersion = value;
					this.SendPropertyChanged("CurrentVersion");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			// With no subscribers the event is null and nothing is raised.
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
		}

        /// <summary>
        /// The data contract serializer skips constructors, so this hook stands in for the
        /// constructor before members are read.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }
	}

	[Table(Name="dbo.TempSensor")]
    [DataContract]
    public class TempSensor : BaseEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
        /// <summary>
        /// Serialized but unmapped, so the reading is not persisted; without an Order it is written
        /// before the ordered members.
        /// </summary>
        [DataMember]
        public double SensorValue
        {
            get { return val; }
            set { val = value; }
        }

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private double val;
		
		private int _ID;

		private string _SensorName;

		private string _SensorID;
		
		private EntitySet<RL_LocationReport_TempSensor> _RL_LocationReport_TempSensors;

        private bool serializing;
    	
		public TempSensor()
		{
			this.Initialize();
		}
		
        [DataMember(Order = 1)]
		[Column(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
		
        [DataMember(Order = 2)]
		[Column(Storage="_SensorName", DbType="VarChar(50)")]
		public string SensorName
		{
			get
			{
				return this._SensorName;
			}
			set
			{
				if ((this._SensorName != value))
				{
					this.SendPropertyChanging();
					this._SensorName = value;
					this.SendPropertyChanged("SensorName");
				}
			}
		}
		
        [DataMember(Order = 3)]
		[Column(Storage="_SensorID", DbType="VarChar(50)")]
        public string SensorID
		{
			get
			{
				return this._SensorID;
			}
			set
			{
				if ((this._SensorID != value))
				{
					this.SendPropertyChanging();
					this._SensorID = value;
					this.SendPropertyChanged("SensorID");
				}
			}
		}
		
        /// <summary>
        /// With EmitDefaultValue false, a null returned by the getter is left out of the serialized
        /// output.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
		[Association(Name="TempSensor_RL_LocationReport_TempSensor", Storage="_RL_LocationReport_TempSensors", ThisKey="ID", OtherKey="SensorID")]
        public EntitySet<RL_LocationReport_TempSensor> RL_LocationReport_TempSensors
		{
			get
			{
                // While serializing, an unloaded set yields null rather than being enumerated,
                // which would run a deferred database query; outside serialization the set is
                // returned and may load lazily.
                if (this.serializing && !this._RL_LocationReport_TempSensors.HasLoadedOrAssignedValues)
                    return null;
                return this._RL_LocationReport_TempSensors;
			}
			set
			{
				// Assign replaces the set's contents, firing the detach callback for removed
				// records and the attach callback for added ones.
				this._RL_LocationReport_TempSensors.Assign(value);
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
		/// The sensor is announced as changing first, and then the record's back-reference points
		/// to it.
		/// </summary>
		private void attach_RL_LocationReport_TempSensors(RL_LocationReport_TempSensor entity)
		{
			this.SendPropertyChanging();
			entity.TempSensor = this;
		}

		private void detach_RL_LocationReport_TempSensors(RL_LocationReport_TempSensor entity)
		{
			this.SendPropertyChanging();
			entity.TempSensor = null;
		}
		
		private void Initialize()
		{
			// Both the constructor and OnDeserializing call this, so the set and its callbacks
			// exist before the association getter or setter dereference it.
			this._RL_LocationReport_TempSensors = new EntitySet<RL_LocationReport_TempSensor>(new Action<RL_LocationReport_TempSensor>(this.attach_RL_LocationReport_TempSensors), new Action<RL_LocationReport_TempSensor>(this.detach_RL_LocationReport_TempSensors));
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        [OnSerializing]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnSerializing(StreamingContext context)
        {
            // Set only for the duration of serialization so the association getter can tell a
            // serializer read from a normal one.
            serializing = true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnSerialized]
        public void OnSerialized(StreamingContext context)
        {
            // Cleared afterwards so later reads may load the set again.
            serializing = false;
        }
	}
}
