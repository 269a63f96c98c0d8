/*
 * Gives a LINQ to SQL data context over the asset tables of the tracking database, with one
 * Table<T> property per mapped entity class. Every constructor shares one static attribute-based
 * mapping unless the caller passes its own mapping source.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;

#pragma warning disable 1591

namespace Pelvotra.M1.Business
{
    /// <summary>
    /// The DataContext uses this name for the database when the connection string names none, for
    /// example in CreateDatabase.
    /// </summary>
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="M1FleetV3")]
    public class LINQ_SQL_BusinessDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Built once from the Table, Column and Association attributes and shared by the first two
        /// constructors, so the mapping is not rebuilt for each new context.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Accepts a connection string or a database file path; the context opens and closes the
        /// connection itself as queries and SubmitChanges need it.
        /// </summary>
        public LINQ_SQL_BusinessDataContext(string connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Runs over a connection the caller supplies; a connection that is already open is left
        /// open by the context.
        /// </summary>
        public LINQ_SQL_BusinessDataContext(System.Data.IDbConnection connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Lets a caller supply another mapping, such as an XmlMappingSource, instead of the shared
        /// attribute mapping.
        /// </summary>
        public LINQ_SQL_BusinessDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public LINQ_SQL_BusinessDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public System.Data.Linq.Table<Asset> Assets
        {
            get
            {
                // Returns this context's table for Asset. Queries on it run against the database,
                // and rows queued with InsertOnSubmit or DeleteOnSubmit are written by
                // SubmitChanges.
                return this.GetTable<Asset>();
            }
        }

        public System.Data.Linq.Table<AssetCategory> AssetCategories
        {
            get
            {
                return this.GetTable<AssetCategory>();
            }
        }

        public System.Data.Linq.Table<AssetGroup> AssetGroups
        {
            get
            {
                return this.GetTable<AssetGroup>();
            }
        }

        public System.Data.Linq.Table<Vehicle> Vehicles
        {
            get
            {
                return this.GetTable<Vehicle>();
            }
        }

        public System.Data.Linq.Table<Personnel> Personnels
        {
            get
            {
                return this.GetTable<Personnel>();
            }
        }

        public System.Data.Linq.Table<OtherAsset> OtherAssets
        {
            get
            {
                return this.GetTable<OtherAsset>();
            }
        }

        public System.Data.Linq.Table<FuelRecord> FuelRecords
        {
            get
            {
                return this.GetTable<FuelRecord>();
            }
        }

        public System.Data.Linq.Table<RL_Asset_Device> RL_Asset_Devices
        {
            get
            {
                return this.GetTable<RL_Asset_Device>();
            }
        }

        public System.Data.Linq.Table<RL_Vehicle_Personnel> RL_Vehicle_Personnels
        {
            get
            {
                return this.GetTable<RL_Vehicle_Personnel>();
            }
        }
    }
}
#pragma warning restore 1591
