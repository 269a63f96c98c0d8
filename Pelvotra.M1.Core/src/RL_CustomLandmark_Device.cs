/*
 * Maps dbo.RL_CustomLandmark_Device: links a CustomLandmark (LD_ID) to a device.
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

namespace Pelvotra.M1.Core
{
	/// <summary>
	/// Holds one row of dbo.RL_CustomLandmark_Device as a LINQ to SQL entity and data contract,
	/// pairing the value in LD_ID with a Device_ID. It holds no entity references, so both keys are
	/// plain columns with no lock and can be changed at any time. Nothing here checks that they
	/// match existing rows.
	/// </summary>
	[DataContract, Table(Name = "dbo.RL_CustomLandmark_Device")]
	public class RL_CustomLandmark_Device : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Private Fields
		private int _ID;

		private int _LD_ID;

		private int _Device_ID;

		#endregion

		public RL_CustomLandmark_Device()
		{
			Initialize();
		}

		/// <summary>
		/// ID comes from the identity column: it stays 0 on a new object until AutoSync.OnInsert
		/// reads the generated value back after the insert.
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

		[Column(Storage="_LD_ID", DbType="Int NOT NULL")]
		[DataMember(Order=2)]
		public int LD_ID
		{
			get
			{
				return this._LD_ID;
			}
			set
			{
				// Any different value, including 0 or a negative number, is accepted and
				// announced; only the database column constrains it.
				if ((this._LD_ID != value))
				{
					this.SendPropertyChanging();
					this._LD_ID = value;
					this.SendPropertyChanged("LD_ID");
				}
			}
		}

		[Column(Storage="_Device_ID", DbType="Int NOT NULL")]
		[DataMember(Order=3)]
		public int Device_ID
		{
			get
			{
				return this._Device_ID;
			}
			set
			{
				if ((this._Device_ID != value))
				{
					this.SendPropertyChanging();
					this._Device_ID = value;
					this.SendPropertyChanged("Device_ID");
				}
			}
		}

		#region INotifyPropertyChanging Members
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
		/// The method is empty, but both the constructor and OnDeserializing call it, so any setup
		/// added here will run on both paths.
		/// </summary>
		private void Initialize()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never), System.Runtime.Serialization.OnDeserializing()]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
