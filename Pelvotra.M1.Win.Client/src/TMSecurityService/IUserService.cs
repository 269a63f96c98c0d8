namespace Pelvotra.M1.Win.Client.TMSecurityService {
    using System;
    
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TMSecurityService.IUserService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUserService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/Authenticate", ReplyAction="http://tempuri.org/IUserService/AuthenticateResponse")]
        Pelvotra.M1.Security.User Authenticate(string sUsername, string sEncryptedPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllUsers", ReplyAction="http://tempuri.org/IUserService/GetAllUsersResponse")]
        Pelvotra.M1.Security.User[] GetAllUsers(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/AddUser", ReplyAction="http://tempuri.org/IUserService/AddUserResponse")]
        Pelvotra.M1.Security.User AddUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateUser", ReplyAction="http://tempuri.org/IUserService/UpdateUserResponse")]
        bool UpdateUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteUser", ReplyAction="http://tempuri.org/IUserService/DeleteUserResponse")]
        bool DeleteUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllUserGroups", ReplyAction="http://tempuri.org/IUserService/GetAllUserGroupsResponse")]
        Pelvotra.M1.Security.User_Group[] GetAllUserGroups(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/AddUserGroup", ReplyAction="http://tempuri.org/IUserService/AddUserGroupResponse")]
        Pelvotra.M1.Security.User_Group AddUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateUserGroup", ReplyAction="http://tempuri.org/IUserService/UpdateUserGroupResponse")]
        bool UpdateUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteUserGroup", ReplyAction="http://tempuri.org/IUserService/DeleteUserGroupResponse")]
        bool DeleteUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/ChangePassword", ReplyAction="http://tempuri.org/IUserService/ChangePasswordResponse")]
        bool ChangePassword(Pelvotra.M1.Security.User _user, string sNewPwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAvailablePermissions", ReplyAction="http://tempuri.org/IUserService/GetAvailablePermissionsResponse")]
        Pelvotra.M1.Security.Permission[] GetAvailablePermissions(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertGroupPermission", ReplyAction="http://tempuri.org/IUserService/InsertGroupPermissionResponse")]
        bool InsertGroupPermission(int AccessID, int UserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetGroupPermissions", ReplyAction="http://tempuri.org/IUserService/GetGroupPermissionsResponse")]
        Pelvotra.M1.Security.RL_UserGroup_Permission[] GetGroupPermissions(int nUserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAllUserGroupPermission", ReplyAction="http://tempuri.org/IUserService/DeleteAllUserGroupPermissionResponse")]
        bool DeleteAllUserGroupPermission(int UserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertGroupOfUser", ReplyAction="http://tempuri.org/IUserService/InsertGroupOfUserResponse")]
        bool InsertGroupOfUser(int nUserGroup, int UserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAllGroupOfUser", ReplyAction="http://tempuri.org/IUserService/DeleteAllGroupOfUserResponse")]
        bool DeleteAllGroupOfUser(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetGroupOfUser", ReplyAction="http://tempuri.org/IUserService/GetGroupOfUserResponse")]
        Pelvotra.M1.Security.RL_User_UserGroup[] GetGroupOfUser(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertAccount", ReplyAction="http://tempuri.org/IUserService/InsertAccountResponse")]
        bool InsertAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateAccount", ReplyAction="http://tempuri.org/IUserService/UpdateAccountResponse")]
        bool UpdateAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAccounts", ReplyAction="http://tempuri.org/IUserService/GetAccountsResponse")]
        Pelvotra.M1.Security.Account[] GetAccounts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAccountAdmin", ReplyAction="http://tempuri.org/IUserService/GetAccountAdminResponse")]
        Pelvotra.M1.Security.User GetAccountAdmin(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAccount", ReplyAction="http://tempuri.org/IUserService/DeleteAccountResponse")]
        void DeleteAccount(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllowedModems", ReplyAction="http://tempuri.org/IUserService/GetAllowedModemsResponse")]
        Pelvotra.M1.Security.RL_Account_Modem[] GetAllowedModems(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/CascadePermissionsFromAccountAdmin", ReplyAction="http://tempuri.org/IUserService/CascadePermissionsFromAccountAdminResponse")]
        void CascadePermissionsFromAccountAdmin(int usergroup_id);
    }
}
