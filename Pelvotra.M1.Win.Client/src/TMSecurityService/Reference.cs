namespace Pelvotra.M1.Win.Client.TMSecurityService {
    using System;
    
#if XML_SERIALIZER_CONTRACT // left out: the server's contract uses the DataContractSerializer, as the copy in IUserService.cs does (README)
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TMSecurityService.IUserService")]
    public interface IUserService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/Authenticate", ReplyAction="http://tempuri.org/IUserService/AuthenticateResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User Authenticate(string sUsername, string sEncryptedPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllUsers", ReplyAction="http://tempuri.org/IUserService/GetAllUsersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User[] GetAllUsers(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/AddUser", ReplyAction="http://tempuri.org/IUserService/AddUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User AddUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateUser", ReplyAction="http://tempuri.org/IUserService/UpdateUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool UpdateUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteUser", ReplyAction="http://tempuri.org/IUserService/DeleteUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool DeleteUser(Pelvotra.M1.Security.User _user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllUserGroups", ReplyAction="http://tempuri.org/IUserService/GetAllUserGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User_Group[] GetAllUserGroups(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/AddUserGroup", ReplyAction="http://tempuri.org/IUserService/AddUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User_Group AddUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateUserGroup", ReplyAction="http://tempuri.org/IUserService/UpdateUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool UpdateUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteUserGroup", ReplyAction="http://tempuri.org/IUserService/DeleteUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool DeleteUserGroup(Pelvotra.M1.Security.User_Group _usergroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/ChangePassword", ReplyAction="http://tempuri.org/IUserService/ChangePasswordResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool ChangePassword(Pelvotra.M1.Security.User _user, string sNewPwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAvailablePermissions", ReplyAction="http://tempuri.org/IUserService/GetAvailablePermissionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.Permission[] GetAvailablePermissions(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertGroupPermission", ReplyAction="http://tempuri.org/IUserService/InsertGroupPermissionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool InsertGroupPermission(int AccessID, int UserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetGroupPermissions", ReplyAction="http://tempuri.org/IUserService/GetGroupPermissionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.RL_UserGroup_Permission[] GetGroupPermissions(int nUserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAllUserGroupPermission", ReplyAction="http://tempuri.org/IUserService/DeleteAllUserGroupPermissionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool DeleteAllUserGroupPermission(int UserGroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertGroupOfUser", ReplyAction="http://tempuri.org/IUserService/InsertGroupOfUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool InsertGroupOfUser(int nUserGroup, int UserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAllGroupOfUser", ReplyAction="http://tempuri.org/IUserService/DeleteAllGroupOfUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool DeleteAllGroupOfUser(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetGroupOfUser", ReplyAction="http://tempuri.org/IUserService/GetGroupOfUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.RL_User_UserGroup[] GetGroupOfUser(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/InsertAccount", ReplyAction="http://tempuri.org/IUserService/InsertAccountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool InsertAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/UpdateAccount", ReplyAction="http://tempuri.org/IUserService/UpdateAccountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool UpdateAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAccounts", ReplyAction="http://tempuri.org/IUserService/GetAccountsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.Account[] GetAccounts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAccountAdmin", ReplyAction="http://tempuri.org/IUserService/GetAccountAdminResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.User GetAccountAdmin(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/DeleteAccount", ReplyAction="http://tempuri.org/IUserService/DeleteAccountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteAccount(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/GetAllowedModems", ReplyAction="http://tempuri.org/IUserService/GetAllowedModemsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Security.RL_Account_Modem[] GetAllowedModems(int accountID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserService/CascadePermissionsFromAccountAdmin", ReplyAction="http://tempuri.org/IUserService/CascadePermissionsFromAccountAdminResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void CascadePermissionsFromAccountAdmin(int usergroup_id);
    }
#endif
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUserServiceChannel : Pelvotra.M1.Win.Client.TMSecurityService.IUserService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UserServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.TMSecurityService.IUserService>, Pelvotra.M1.Win.Client.TMSecurityService.IUserService {
        
        public UserServiceClient() {
        }
        
        public UserServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UserServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Security.User Authenticate(string sUsername, string sEncryptedPassword) {
            return base.Channel.Authenticate(sUsername, sEncryptedPassword);
        }
        
        public Pelvotra.M1.Security.User[] GetAllUsers(int nUserID) {
            return base.Channel.GetAllUsers(nUserID);
        }
        
        public Pelvotra.M1.Security.User AddUser(Pelvotra.M1.Security.User _user) {
            return base.Channel.AddUser(_user);
        }
        
        public bool UpdateUser(Pelvotra.M1.Security.User _user) {
            return base.Channel.UpdateUser(_user);
        }
        
        public bool DeleteUser(Pelvotra.M1.Security.User _user) {
            return base.Channel.DeleteUser(_user);
        }
        
        public Pelvotra.M1.Security.User_Group[] GetAllUserGroups(int nUserID) {
            return base.Channel.GetAllUserGroups(nUserID);
        }
        
        public Pelvotra.M1.Security.User_Group AddUserGroup(Pelvotra.M1.Security.User_Group _usergroup) {
            return base.Channel.AddUserGroup(_usergroup);
        }
        
        public bool UpdateUserGroup(Pelvotra.M1.Security.User_Group _usergroup) {
            return base.Channel.UpdateUserGroup(_usergroup);
        }
        
        public bool DeleteUserGroup(Pelvotra.M1.Security.User_Group _usergroup) {
            return base.Channel.DeleteUserGroup(_usergroup);
        }
        
        public bool ChangePassword(Pelvotra.M1.Security.User _user, string sNewPwd) {
            return base.Channel.ChangePassword(_user, sNewPwd);
        }
        
        public Pelvotra.M1.Security.Permission[] GetAvailablePermissions(int nUserID) {
            return base.Channel.GetAvailablePermissions(nUserID);
        }
        
        public bool InsertGroupPermission(int AccessID, int UserGroupID) {
            return base.Channel.InsertGroupPermission(AccessID, UserGroupID);
        }
        
        public Pelvotra.M1.Security.RL_UserGroup_Permission[] GetGroupPermissions(int nUserGroupID) {
            return base.Channel.GetGroupPermissions(nUserGroupID);
        }
        
        public bool DeleteAllUserGroupPermission(int UserGroupID) {
            return base.Channel.DeleteAllUserGroupPermission(UserGroupID);
        }
        
        public bool InsertGroupOfUser(int nUserGroup, int UserID) {
            return base.Channel.InsertGroupOfUser(nUserGroup, UserID);
        }
        
        public bool DeleteAllGroupOfUser(int nUserID) {
            return base.Channel.DeleteAllGroupOfUser(nUserID);
        }
        
        public Pelvotra.M1.Security.RL_User_UserGroup[] GetGroupOfUser(int nUserID) {
            return base.Channel.GetGroupOfUser(nUserID);
        }
        
        public bool InsertAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems) {
            return base.Channel.InsertAccount(account, accountAdmin, modems);
        }
        
        public bool UpdateAccount(Pelvotra.M1.Security.Account account, Pelvotra.M1.Security.User accountAdmin, string[] modems) {
            return base.Channel.UpdateAccount(account, accountAdmin, modems);
        }
        
        public Pelvotra.M1.Security.Account[] GetAccounts() {
            return base.Channel.GetAccounts();
        }
        
        public Pelvotra.M1.Security.User GetAccountAdmin(int accountID) {
            return base.Channel.GetAccountAdmin(accountID);
        }
        
        public void DeleteAccount(int accountID) {
            base.Channel.DeleteAccount(accountID);
        }
        
        public Pelvotra.M1.Security.RL_Account_Modem[] GetAllowedModems(int accountID) {
            return base.Channel.GetAllowedModems(accountID);
        }
        
        public void CascadePermissionsFromAccountAdmin(int usergroup_id) {
            base.Channel.CascadePermissionsFromAccountAdmin(usergroup_id);
        }
    }
}
