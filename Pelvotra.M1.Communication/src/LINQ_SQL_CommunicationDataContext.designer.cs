namespace Pelvotra.M1.Communication {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="M1FleetV3")]
	public class LINQ_SQL_CommunicationDataContext : System.Data.Linq.DataContext {
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    public LINQ_SQL_CommunicationDataContext() : 
				base(global::Pelvotra.M1.Communication.Properties.Settings.Default.M1FleetV3ConnectionString3, mappingSource) {
		}
		
		public LINQ_SQL_CommunicationDataContext(string connection) : 
				base(connection, mappingSource) {
		}
		
		public LINQ_SQL_CommunicationDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource) {
		}
		
		public LINQ_SQL_CommunicationDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource) {
		}
		
		public LINQ_SQL_CommunicationDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource) {
		}
		
		public System.Data.Linq.Table<Modem> Modems {
			get {
				return this.GetTable<Modem>();
			}
		}
		
		public System.Data.Linq.Table<InboundSMS> InboundSMS {
			get {
				return this.GetTable<InboundSMS>();
			}
		}
		
		public System.Data.Linq.Table<OutboundSMS> OutboundSMS {
			get {
				return this.GetTable<OutboundSMS>();
			}
		}
		
		public System.Data.Linq.Table<SysLog> SysLogs {
			get {
				return this.GetTable<SysLog>();
			}
		}
	}
}
