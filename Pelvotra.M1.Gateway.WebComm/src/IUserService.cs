/*
 * Declares the WCF contract for users and access. It covers authentication by password or by
 * domain credentials, user and user group maintenance, group permissions and memberships, accounts
 * with their admin user and allowed modems, and password history. Permission and membership edits
 * come as delete-all and insert-one pairs, so replacing a set takes one delete call followed by
 * one insert per entry.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IUserService
    {
        [OperationContract]
        User Authenticate(string sUsername, string sEncryptedPassword);

        [OperationContract]
        User AuthenticateAD(string sUsername, string pwd, string domain);

        [OperationContract]
        string GetADDomain();

        [OperationContract]
        ServerSettings GetServerSettings();

        [OperationContract]
        IList<User> GetAllUsers(int nUserID);

        [OperationContract]
        User AddUser(User _user);

        [OperationContract]
        bool UpdateUser(User _user);

        [OperationContract]
        bool DeleteUser(User _user);

        //---- User Group ----
        [OperationContract]
        IList<User_Group> GetAllUserGroups(int nUserID);

        [OperationContract]
        User_Group AddUserGroup(User_Group _usergroup);

        [OperationContract]
        bool UpdateUserGroup(User_Group _usergroup);

        [OperationContract]
        bool DeleteUserGroup(User_Group _usergroup);

        /// <summary>
        /// Takes the whole User plus the new password string and reports the outcome as a bool.
        /// </summary>
        [OperationContract]
        bool ChangePassword(User _user, string sNewPwd);

        [OperationContract]
        IList<Permission> GetAvailablePermissions(int nUserID);

        [OperationContract]
        bool InsertGroupPermission(int AccessID, int UserGroupID);

        [OperationContract]
        IList<RL_UserGroup_Permission> GetGroupPermissions(int nUserGroupID);

        [OperationContract]
        bool DeleteAllUserGroupPermission(int UserGroupID);

        [OperationContract]
        bool InsertGroupOfUser(int nUserGroup, int UserID);

        [OperationContract]
        bool DeleteAllGroupOfUser(int nUserID);

        [OperationContract]
        IList<RL_User_UserGroup> GetGroupOfUser(int nUserID);

        /// <summary>
        /// Insert and update carry the account, its admin user and a string array of modems in one
        /// call. GetAccountAdmin and GetAllowedModems read those parts back separately.
        /// </summary>
        [OperationContract]
        bool InsertAccount(Account account, User accountAdmin, string[] modems);

        [OperationContract]
        bool UpdateAccount(Account account, User accountAdmin, string[] modems);

        [OperationContract]
        IList<Account> GetAccounts();

        [OperationContract]
        User GetAccountAdmin(int accountID);

        [OperationContract]
        void DeleteAccount(int accountID);

        [OperationContract]
        IList<RL_Account_Modem> GetAllowedModems(int accountID);

        [OperationContract]
        void CascadePermissionsFromAccountAdmin(int usergroup_id);

        [OperationContract]
        IList<PasswordHistory> GetPasswordHistory(int userId, int count);

    }
}
