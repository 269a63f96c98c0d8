/*
 * Gives a LINQ to SQL data context over the security tables of the tracking database (users,
 * groups, permissions, accounts, sessions), with one Table<T> property per mapped entity class.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;

#pragma warning disable 1591

namespace Pelvotra.M1.Security
{
    /// <summary>
    /// Records the database name M1FleetV3 in the mapping, next to the attribute mapping of the
    /// entity classes.
    /// </summary>
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="M1FleetV3")]
    public class LINQ_SQL_SecurityDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Built once and shared by every context made through the first two constructors, so the
        /// attribute mapping isn't read again for each new context.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes a connection string or file path, which the base DataContext resolves.
        /// </summary>
        public LINQ_SQL_SecurityDataContext(string connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Uses a connection the caller already has, instead of opening a new one from a string.
        /// </summary>
        public LINQ_SQL_SecurityDataContext(System.Data.IDbConnection connection) :
                base(connection, mappingSource)
        {
        }

        /// <summary>
        /// The parameter hides the static field, so the caller's mapping source is used in place of
        /// the shared one.
        /// </summary>
        public LINQ_SQL_SecurityDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public LINQ_SQL_SecurityDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }

        public System.Data.Linq.Table<User> Users
        {
            get
            {
                // Asks the context for its table on each access. Queries and inserts made through
                // it reach the database only when SubmitChanges is called.
                return this.GetTable<User>();
            }
        }

        public System.Data.Linq.Table<User_Group> User_Groups
        {
            get
            {
                // Gives the User_Group rows; this table and RL_UserGroup_Permissions link groups
                // to users and to permissions.
                return this.GetTable<User_Group>();
            }
        }

        public System.Data.Linq.Table<RL_User_UserGroup> RL_User_UserGroups
        {
            get
            {
                // Gives the link rows between users and groups; their key columns carry no
                // association, so joins are written in queries.
                return this.GetTable<RL_User_UserGroup>();
            }
        }

        public System.Data.Linq.Table<RL_UserGroup_Permission> RL_UserGroup_Permissions
        {
            get
            {
                return this.GetTable<RL_UserGroup_Permission>();
            }
        }

        public System.Data.Linq.Table<Permission> Permissions
        {
            get
            {
                // Gives the Permission rows, which the group-permission links name by Access_ID.
                return this.GetTable<Permission>();
            }
        }

        public System.Data.Linq.Table<Account> Accounts
        {
            get
            {
                // Gives the Account rows; modems are tied to them through RL_Account_Modems.
                return this.GetTable<Account>();
            }
        }

        public System.Data.Linq.Table<RL_Account_Modem> RL_Account_Modems
        {
            get
            {
                return this.GetTable<RL_Account_Modem>();
            }
        }

        public System.Data.Linq.Table<PasswordHistory> PasswordHistories
        {
            get
            {
                // Gives the stored past passwords, found by User_ID.
                return this.GetTable<PasswordHistory>();
            }
        }

        public System.Data.Linq.Table<Session> Sessions
        {
            get
            {
                // Gives the Session rows, each tied to a user by User_ID.
                return this.GetTable<Session>();
            }
        }
    }
}
#pragma warning restore 1591
