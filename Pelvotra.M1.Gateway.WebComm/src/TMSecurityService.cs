/*
 * Manages users, user groups, group permissions and accounts for a per-call WCF service. It
 * authenticates logins against Active Directory or against salted MD5 hashes stored on the user
 * row. Most operations first call InitializeDataAccess, which builds one connection string and
 * creates the security and core LINQ to SQL contexts once per instance. InsertAccount chains the
 * other operations (AddUserGroup, AddUser, InsertGroupOfUser, InsertGroupPermission) and calls
 * DeleteAccount to undo partial work. GetAccountID links a user to an account through the first
 * group found, and GetAllUsers, GetAllUserGroups and GetAvailablePermissions use it to scope their
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.DirectoryServices.AccountManagement;
using System.Security.Cryptography;
using System.Configuration;
using System.Data.SqlClient;

using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;

using System.ServiceModel.Web;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerCall)]
    public class TMSecurityService : IUserService
    {
        /// <summary>
        /// Static and shared by all instances; InitializeDataAccess reassigns it from
        /// TMWebComm.MainLogger, and the ObjMainLogging setter can replace it.
        /// </summary>
        private static NLog.Logger _objMainLogging;
        /// <summary>
        /// Both contexts are created together from the same connection string; DeleteAccount is the
        /// only method shown that uses the core context.
        /// </summary>
        private LINQ_SQL_SecurityDataContext _objLinkSecurityAccess;
        private Pelvotra.M1.Core.LINQ_SQL_CoreDataContext _objLinkCoreAccess;

        public NLog.Logger ObjMainLogging     
        {
            set {
                _objMainLogging = value;
            }
        }

        /// <summary>
        /// Reads the ad_domain app setting as stored; ConfigurationManager returns null when the
        /// key is absent.
        /// </summary>
        public string GetADDomain()
        {
            string adDomainAddress = System.Configuration.ConfigurationManager.AppSettings["ad_domain"];
            return adDomainAddress;
        }

        /// <summary>
        /// Returns null when ad_server is not configured or the directory rejects the credentials.
        /// When the directory accepts them but no user with that Username and Flag true exists, it
        /// throws a plain Exception, which is not wrapped as a fault here.
        /// </summary>
        public User AuthenticateAD(string sUsername, string pwd, string netbiosDomain)
        {
            User user = null;

            InitializeDataAccess();

            string adServerAddress = System.Configuration.ConfigurationManager.AppSettings["ad_server"];

            // path to your LDAP directory server
            if (String.IsNullOrEmpty(adServerAddress))
                return null;

            bool authenticated = false;

            // validate the credentials
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain, adServerAddress))
            {
                authenticated = context.ValidateCredentials(sUsername, pwd);
            }

            if (authenticated)
            {
                user = _objLinkSecurityAccess.Users.Where(u => u.Username == sUsername && u.Flag == true).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("ATTENTION: Your account is not valid for this system.");
                }
            }

            return user;
        }

        /// <summary>
        /// Verifies a password against the stored hash:salt value, applying lockout rules from
        /// MaxLoginAttempts and MaxMinutesLocked. On success it clears the counters, creates a
        /// Session row and returns the user with Session and UserAccess filled. On failure it
        /// counts the attempt, logs the request headers and returns null; unexpected errors become
        /// a DataReadError fault.
        /// </summary>
        public User Authenticate(string sUsername, string sClearPassword)
        {
            User user = null;

            // An empty password returns at once, before any attempt is counted or logged.
            if (string.IsNullOrEmpty(sClearPassword))
                return null;

            int maxLoginAttempts;           

            try
            {
                // A missing key makes ToString throw on null and a non-numeric value makes
                // int.Parse throw; both fall back to 3.
                maxLoginAttempts = int.Parse(System.Configuration.ConfigurationManager.AppSettings["MaxLoginAttempts"].ToString());
            }            
            catch
            {
                // default value = 3
                maxLoginAttempts = 3;
            }

            int maxMinutesLocked;

            try
            {
                maxMinutesLocked = int.Parse(System.Configuration.ConfigurationManager.AppSettings["MaxMinutesLocked"].ToString());
            }
            catch
            {
                // default value = 30 minutes
                maxMinutesLocked = 30;
            }

            try
            {                
                InitializeDataAccess();

                // Only users with Flag true can log in, so soft-deleted users take the same
                // failure path as unknown names.
                user = _objLinkSecurityAccess.Users.Where(u => u.Username == sUsername && u.Flag == true).FirstOrDefault();

                if (user != null)
                {
                    if (user.Account_ID != null)
                    {
                        Account account = _objLinkSecurityAccess.Accounts.Where(a => a.ID == user.Account_ID).FirstOrDefault();
                        if (account != null)
                        {
                            if (account.IsEnabled != null)
                            {
                                // An explicitly disabled account returns null without counting an
                                // attempt or logging; a null IsEnabled or a missing account row
                                // lets the login continue.
                                if(!account.IsEnabled.Value)
                                    return null;
                            }
                        }
                    }

                    // A locked account is refused until MaxMinutesLocked have passed.
                    bool bLocked = user.Locked != null && user.Locked.Value.AddMinutes(maxMinutesLocked) > DateTime.Now;

                    // The stored value must split into exactly two non-empty pieces, "hash:salt";
                    // anything else skips verification and counts as a failed attempt.
                    string[] passPieces = user.Password.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    // A locked user skips verification entirely, so even the right password fails.
                    // For example, a user locked 20 minutes ago with MaxMinutesLocked 30 stays
                    // refused for 10 more minutes.
                    if (passPieces.Length == 2 && !bLocked)
                    {
                        #region Verify Password

                        // The salt is appended after the clear password and the UTF-8 bytes are
                        // hashed with MD5. BitConverter output such as "0A-1F-…" is reduced to
                        // lowercase "0a1f…" and ":salt" is added back, so the result compares
                        // directly with the stored string.
                        string sOrigSaltedPassword = sClearPassword + passPieces[1];
                        byte[] tmpSource = Encoding.UTF8.GetBytes(sOrigSaltedPassword);

                        System.Security.Cryptography.MD5CryptoServiceProvider objSHA = new System.Security.Cryptography.MD5CryptoServiceProvider();
                        byte[] tmpHash = objSHA.ComputeHash(tmpSource);

                        string sResultPwd = (BitConverter.ToString(tmpHash).Replace("-", string.Empty)).ToLower() + ":" + passPieces[1];

                        // Ordinal string equality, so a stored hash written in uppercase hex never
                        // matches.
                        if (sResultPwd == user.Password)
                        {                            
                            // The counters are cleared and saved before the session is created, so
                            // a later failure still leaves the user unlocked.
                            user.LoginAttempts = 0;
                            user.Locked = null;

                            _objLinkSecurityAccess.SubmitChanges();

                            // A new GUID per login becomes both the Session row's ID and part of
                            // the per-session logger name.
                            user.Session = System.Guid.NewGuid().ToString();

                            System.Collections.Generic.List<RL_User_UserGroup> groupsOfUserList = GetGroupOfUser(user.User_ID).ToList();

                            // Built as each group description followed by "|"; for example, groups
                            // "Ops" and "Admin" give "Ops|Admin|".
                            user.UserAccess = "";

                            foreach (RL_User_UserGroup rlug in groupsOfUserList)
                            {
                                User_Group group = _objLinkSecurityAccess.User_Groups.Where(x => x.User_Group_ID == rlug.UserGroup_ID).FirstOrDefault();
                                user.UserAccess = user.UserAccess + group.User_Group_Desc + "|";
                            }

                            Session db = new Session();                            
                            db.User_ID = user.User_ID;
                            
                            db.Session_ID = user.Session;
                            db.DateTimeCreated = DateTime.Now;
                            
                            _objLinkSecurityAccess.Sessions.InsertOnSubmit(db);
                            _objLinkSecurityAccess.SubmitChanges();

                            // Session Logging

                            NLog.Logger logger = MessageInspector.GetLogger(db.User_ID + "_" + user.Username + "_" + db.Session_ID);

                            logger.Info(user.Username + " started new session");
                            
                            return user;
                        }

                        #endregion
                    }

                    // Count the failed attempt; MaxLoginAttempts failures lock the account.
                    if (!bLocked)
                    {
                        // A null counter counts as 0. With MaxLoginAttempts 3, the third
                        // consecutive failure stamps Locked with the current time. While a user is
                        // locked, no attempt is counted, so failed tries do not extend the lock.
                        user.LoginAttempts = (user.LoginAttempts ?? 0) + 1;
                        if (user.LoginAttempts >= maxLoginAttempts)
                            user.Locked = DateTime.Now;
                        _objLinkSecurityAccess.SubmitChanges();
                    }
                }

                // Log all login failed

                IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

                // Reached for unknown usernames, wrong passwords and locked users alike; every
                // header except Authorization and Cookie is written to the log.
                var headers = request.Headers;

                Dictionary<string, string> dict = new Dictionary<string, string>();

                foreach (var key in headers.Keys)
                {
                    string headerName = (string)key;

                    if (String.Equals(headerName, "Authorization", StringComparison.OrdinalIgnoreCase) ||
                        String.Equals(headerName, "Cookie", StringComparison.OrdinalIgnoreCase))
                        continue;

                    dict.Add(headerName, headers.Get(headerName));
                }

                // Headers are joined as name=value pairs separated by "|", for example
                // "Host=a|User-Agent=b".
                var allheaders = dict.Select(x => x.Key + "=" + x.Value).Aggregate((s1, s2) => s1 + "|" + s2);

                _objMainLogging.Info("Login failed: " + allheaders);

                return null;
            }
            catch (Exception ex)
            {
                // Every exception, including database write failures, is reported to the client as
                // DataReadError with only its message.
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }
              

        /// <summary>
        /// Returns up to count history rows for the user, newest first by Created; count 0 yields
        /// an empty list.
        /// </summary>
        public IList<PasswordHistory> GetPasswordHistory(int userId, int count)
        {
            try
            {
                InitializeDataAccess();
                List<PasswordHistory> phList = _objLinkSecurityAccess.PasswordHistories.Where(u => u.User_ID == userId).OrderByDescending(x => x.Created).Take(count).ToList();
                return phList;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);

            }
        }


        /// <summary>
        /// Returns a newly constructed ServerSettings; its contents come entirely from that type's
        /// constructor.
        /// </summary>
        public ServerSettings GetServerSettings()
        {
            ServerSettings set = new ServerSettings();
            return set;
        }
                

        /// <summary>
        /// Returns active users (Flag true) who belong to a group that GetAllUserGroups returns for
        /// the caller, limited to the caller's account when GetAccountID finds one.
        /// </summary>
        public IList<User> GetAllUsers(int nUserID)
        {
            try {

                InitializeDataAccess();

                // For a caller with an account, admin groups are excluded here, so users who
                // belong only to the account-admin group are not listed.
                IList<User_Group> user_group = GetAllUserGroups(nUserID);                

                int? AccountID = GetAccountID(nUserID);

                List<User> userList;

                // When no groups come back, the method falls back to all active users, restricted
                // to the account if one exists.
                if (user_group != null && user_group.Count > 0)
                {
                    List<int> group_ids = user_group.Select(ug => ug.User_Group_ID).ToList();

                    List<int> user_ids = _objLinkSecurityAccess.RL_User_UserGroups
                        .Where(u => u.UserGroup_ID != null && group_ids.Contains(u.UserGroup_ID.Value)  && u.UserID != null)
                        .Select(u => u.UserID.Value).ToList();

                    if (AccountID == null)
                        userList = _objLinkSecurityAccess.Users.Where(dv => dv.Flag == true && user_ids.Contains(dv.User_ID)).ToList();
                    else
                        userList = _objLinkSecurityAccess.Users.Where(dv => dv.Flag == true && user_ids.Contains(dv.User_ID) && dv.Account_ID == AccountID).ToList();
                }
                else
                {
                    if (AccountID == null)
                        userList = _objLinkSecurityAccess.Users.Where(dv => dv.Flag == true).ToList();
                    else
                        userList = _objLinkSecurityAccess.Users.Where(dv => dv.Flag == true && dv.Account_ID == AccountID).ToList();
                }
                                                
                return userList;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Copies the supplied fields into a new row, marks it active and enabled, and records the
        /// password in PasswordHistory. The password is stored exactly as given; Authenticate only
        /// accepts a value in "hash:salt" form.
        /// </summary>
        public User AddUser(User _user)
        {
            try
            {
                InitializeDataAccess();
                User n_user = new User();
                n_user.Username = _user.Username;
                n_user.Password = _user.Password;
                n_user.Last_Name = _user.Last_Name;
                n_user.First_Name = _user.First_Name;
                n_user.Middle_Name = _user.Middle_Name;                
                n_user.Email = _user.Email;
                n_user.Flag = true;
                n_user.Enabled = true;
                n_user.IsMainAccountAdmin = _user.IsMainAccountAdmin;
                n_user.Account_ID = _user.Account_ID;
                n_user.PasswordModified = System.DateTime.Now;

                _objLinkSecurityAccess.Users.InsertOnSubmit(n_user);
                // The user is saved before the history row is built, and that row's User_ID is
                // read from n_user after this save.
                _objLinkSecurityAccess.SubmitChanges();

                PasswordHistory ph = new PasswordHistory();
                ph.User_ID = n_user.User_ID;
                ph.Password = n_user.Password;
                ph.Created = System.DateTime.Now;

                _objLinkSecurityAccess.PasswordHistories.InsertOnSubmit(ph);
                _objLinkSecurityAccess.SubmitChanges();

                return n_user;   
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Updates names, Username and ForcePasswordReset and forces Enabled and Flag to true, so
        /// updating a soft-deleted user restores it. Email, Account_ID and IsMainAccountAdmin are
        /// left unchanged. It returns false when no user has the given User_ID.
        /// </summary>
        public bool UpdateUser(User _user)
        {
            try
            {
                InitializeDataAccess();

                User usr_edit = _objLinkSecurityAccess.Users.Where(u => u.User_ID == _user.User_ID).FirstOrDefault();

                if (usr_edit != null)
                {
                    usr_edit.First_Name = _user.First_Name;
                    usr_edit.Last_Name = _user.Last_Name;
                    usr_edit.Middle_Name = _user.Middle_Name;                    
                    usr_edit.Username = _user.Username;
                    usr_edit.ForcePasswordReset = _user.ForcePasswordReset;

                    // A history row is added only when the incoming password string differs from
                    // the stored one, and PasswordModified is set only then.
                    if (usr_edit.Password != _user.Password)
                    {
                        PasswordHistory ph = new PasswordHistory();                        
                        ph.User_ID = _user.User_ID;
                        ph.Password = _user.Password;
                        ph.Created = System.DateTime.Now;

                        _objLinkSecurityAccess.PasswordHistories.InsertOnSubmit(ph);
                        // The history row is saved on its own before the user row is saved below,
                        // so the two writes are separate database operations.
                        _objLinkSecurityAccess.SubmitChanges();

                        usr_edit.Password = _user.Password;
                        usr_edit.PasswordModified = System.DateTime.Now;
                    }

                    usr_edit.Enabled = true;                    
                    usr_edit.Flag = true;
                    
                    _objLinkSecurityAccess.SubmitChanges();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Soft-deletes by setting Flag to false; group memberships remain, and Authenticate and
        /// GetAllUsers then skip the user.
        /// </summary>
        public bool DeleteUser(User _user)
        {
            try
            {
                InitializeDataAccess();

                User usr_edit = _objLinkSecurityAccess.Users.Where(u => u.User_ID == _user.User_ID).FirstOrDefault();
                if(usr_edit != null)
                {
                    usr_edit.Flag = false;
                    _objLinkSecurityAccess.SubmitChanges();
                    return true;
                }
                else
                    return false;                
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Returns the Account_ID of the first group the database returns among the user's
        /// memberships, admin or not. It returns null when the user has no memberships or that
        /// group has no account.
        /// </summary>
        public int? GetAccountID(int nUserID)
        {
            int? accountID = null;

            try
            {
                // Initializes only when needed, so calls from methods that already prepared the
                // context reuse it.
                if (_objLinkSecurityAccess == null)
                    InitializeDataAccess();

                List<int?> rlUserGroupIds = _objLinkSecurityAccess
                    .RL_User_UserGroups
                    .Where(rl => rl.UserID == nUserID)
                    .Select(rl => rl.UserGroup_ID)
                    .ToList();

                // if count is greater than 0, the user has group
                if (rlUserGroupIds.Count > 0)
                {
                    // Use the account of the first group of the user.
                    User_Group user_group = _objLinkSecurityAccess.User_Groups.Where(ug => rlUserGroupIds.Contains(ug.User_Group_ID)).FirstOrDefault();

                    if (user_group != null)
                    {
                        accountID = user_group.Account_ID;
                    }
                }

                return accountID;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// A user without an account gets every group, including admin groups; a user with an
        /// account gets only that account's non-admin groups.
        /// </summary>
        public IList<User_Group> GetAllUserGroups(int nUserID)
        {
            try {

                List<User_Group> usrGroup;

                InitializeDataAccess();

                int? AccountID = GetAccountID(nUserID);

                if(AccountID == null)
                    usrGroup = _objLinkSecurityAccess.User_Groups.Select(g => g).ToList();
                else
                    usrGroup = _objLinkSecurityAccess.User_Groups.Where(g => g.Account_ID == AccountID && (g.IsAccountAdminGroup != true || g.IsAccountAdminGroup == null)).ToList();

                return usrGroup;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Copies description, notes and Enabled; Account_ID and IsAccountAdminGroup are copied
        /// only when supplied. The saved group is returned so callers such as InsertAccount can
        /// read its User_Group_ID.
        /// </summary>
        public User_Group AddUserGroup(User_Group _usergroup)
        {
            try
            {
                InitializeDataAccess();

                User_Group ng_user = new User_Group();
                ng_user.User_Group_Desc = _usergroup.User_Group_Desc;
                ng_user.User_Group_Notes = _usergroup.User_Group_Notes;
                ng_user.Enabled = _usergroup.Enabled;
                
                if(_usergroup.Account_ID != null)
                    ng_user.Account_ID = _usergroup.Account_ID;
                
                if (_usergroup.IsAccountAdminGroup != null)
                    ng_user.IsAccountAdminGroup = _usergroup.IsAccountAdminGroup;                

                _objLinkSecurityAccess.User_Groups.InsertOnSubmit(ng_user);
                _objLinkSecurityAccess.SubmitChanges();
                return ng_user;            
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Changes only the description and notes; Enabled, Account_ID and the admin flag stay as
        /// they are. It returns false for an unknown group ID.
        /// </summary>
        public bool UpdateUserGroup(User_Group _usergroup)
        {
            try
            {
                InitializeDataAccess();

                User_Group usrgrp_edit = _objLinkSecurityAccess.User_Groups.Where(ugrp => ugrp.User_Group_ID == _usergroup.User_Group_ID).FirstOrDefault();

                if (usrgrp_edit != null)
                {
                    usrgrp_edit.User_Group_Desc = _usergroup.User_Group_Desc;
                    usrgrp_edit.User_Group_Notes = _usergroup.User_Group_Notes;
                                        
                    _objLinkSecurityAccess.SubmitChanges();
                    return true;
                }
                else
                    return false;
            }                      
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }
        


        /// <summary>
        /// Hard-deletes the group together with its memberships, every user who was a member (even
        /// users who also belong to other groups) and its permission links. It returns false when
        /// the group does not exist.
        /// </summary>
        public bool DeleteUserGroup(User_Group _usergroup)
        {
            try
            {
                InitializeDataAccess();

                User_Group usrgrp_edit = _objLinkSecurityAccess.User_Groups.Where(ugrp => ugrp.User_Group_ID == _usergroup.User_Group_ID).FirstOrDefault();                

                if (usrgrp_edit != null)
                {
                    #region Delete the Users Group-User Relationship
                    // Get all the user and group relationship that are using the group to be deleted

                    List<RL_User_UserGroup> rlUserUserGroupList = _objLinkSecurityAccess.RL_User_UserGroups.Where(rl => rl.UserGroup_ID == usrgrp_edit.User_Group_ID).ToList();

                    // Memberships are deleted first so that no membership row still refers to the
                    // users and group removed after it.
                    _objLinkSecurityAccess.RL_User_UserGroups.DeleteAllOnSubmit(rlUserUserGroupList);
                    _objLinkSecurityAccess.SubmitChanges();

                    #endregion

                    #region Delete all users attached to the group to be deleted

                    // User IDs come from the in-memory list loaded before the deletion, so they
                    // are still available after the membership rows are gone.
                    int?[] usersrel = rlUserUserGroupList.Select(rl => rl.UserID).ToArray();

                    List<User> uList = _objLinkSecurityAccess.Users.Where(u => usersrel.Contains(u.User_ID)).ToList();
                    _objLinkSecurityAccess.Users.DeleteAllOnSubmit(uList);
                    _objLinkSecurityAccess.SubmitChanges();

                    #endregion

                    #region Delete the Group-Permission Relationship

                    // DeleteAllUserGroupPermission saves its own changes; its InitializeDataAccess
                    // call does nothing because the context already exists.
                    DeleteAllUserGroupPermission(usrgrp_edit.User_Group_ID);                    

                    #endregion

                    _objLinkSecurityAccess.User_Groups.DeleteOnSubmit(usrgrp_edit); 
                    _objLinkSecurityAccess.SubmitChanges();                    
                    
                    return true;    
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        // Initialize the LinQ To SQL Data Access Object
        private void InitializeDataAccess()
        {
            // Runs once per instance; setting _objLinkSecurityAccess back to null, as
            // InsertAccount does, forces both contexts to be rebuilt.
            if (_objLinkSecurityAccess == null)
            {                
                TMDBConnectionSettings settings = TMDBConnectionSettings.FromConfig();

                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
                sqlConnectionStringBuilder.DataSource = settings.Server;
                sqlConnectionStringBuilder.InitialCatalog = settings.DatabaseName;

                if (settings.UseIntegratedSecurity)
                    sqlConnectionStringBuilder.IntegratedSecurity = settings.UseIntegratedSecurity;

                sqlConnectionStringBuilder.UserID = settings.Username;
                // The configured password is stored encrypted and is decrypted with the shared
                // constants before it goes into the connection string.
                sqlConnectionStringBuilder.Password = Utility.DecryptRij(settings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);

                _objLinkSecurityAccess = new LINQ_SQL_SecurityDataContext(sqlConnectionStringBuilder.ConnectionString);
                _objLinkCoreAccess = new Pelvotra.M1.Core.LINQ_SQL_CoreDataContext(sqlConnectionStringBuilder.ConnectionString);

                // Every initialization resets the shared static logger to the web host's main
                // logger.
                _objMainLogging = TMWebComm.MainLogger;                
            }
        }


        /// <summary>
        /// Overwrites the password with sNewPwd exactly as given. Unlike UpdateUser, it adds no
        /// PasswordHistory row and leaves PasswordModified unchanged.
        /// </summary>
        public bool ChangePassword(User _user, string sNewPwd)
        {
            try
            {                
                InitializeDataAccess();

                User usr_changepwd = _objLinkSecurityAccess.Users.Where(u => u.User_ID == _user.User_ID).FirstOrDefault();

                if (usr_changepwd != null)
                {
                    usr_changepwd.Password = sNewPwd;
                    _objLinkSecurityAccess.SubmitChanges();
                    return true;
                }
                else
                    return false;
            }          
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// User ID 0 returns every permission. A user whose account is above 0 gets only the
        /// permissions linked to that account's admin group, or null when the account has no admin
        /// group. A user without an account gets every permission.
        /// </summary>
        public IList<Permission> GetAvailablePermissions(int nUserID)
        {
            try{
                InitializeDataAccess();

                if (nUserID == 0)
                {
                    return _objLinkSecurityAccess.Permissions.ToList();

                }
                else
                {
                    int? AccountID = GetAccountID(nUserID);

                    if (AccountID != null && AccountID.Value > 0)
                    {

                        // Get the account admin group of the account.
                        User_Group account_admin_group = _objLinkSecurityAccess.User_Groups
                            .Where(grp => grp.IsAccountAdminGroup == true && grp.Account_ID == AccountID)
                            .FirstOrDefault();


                        if (account_admin_group != null)
                        {
                            // Distinct removes repeated Access_IDs, because a group can hold the
                            // same permission more than once.
                            List<int> access_ids = _objLinkSecurityAccess.RL_UserGroup_Permissions
                                .Where(rl => rl.UserGroup_ID == account_admin_group.User_Group_ID && rl.Access_ID != null)
                                .Select(rl => rl.Access_ID.Value)
                                .Distinct()
                                .ToList();

                            return _objLinkSecurityAccess.Permissions.Where(p => access_ids.Contains(p.Access_ID)).ToList();
                        }
                        else
                            return null;
                    }
                    else
                    {
                        return _objLinkSecurityAccess.Permissions.ToList();
                    }
                }
            }                               
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Adds a link even when the group already holds the permission; GetGroupPermissions
        /// removes such duplicates when reading.
        /// </summary>
        public bool InsertGroupPermission(int AccessID, int UserGroupID)
        {
            try
            {
                InitializeDataAccess();

                RL_UserGroup_Permission grp = new RL_UserGroup_Permission();
                grp.Access_ID = AccessID;
                grp.UserGroup_ID = UserGroupID;
                grp.Enabled = true;
                _objLinkSecurityAccess.RL_UserGroup_Permissions.InsertOnSubmit(grp);
                _objLinkSecurityAccess.SubmitChanges();

                return true;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            } 
        }
        
        /// <summary>
        /// Groups the links in memory and keeps the first row per Access_ID; for example, links for
        /// access 5, 5 and 9 return two rows.
        /// </summary>
        public IList<RL_UserGroup_Permission> GetGroupPermissions(int nUserGroupID)
        {
            try {

                InitializeDataAccess();

                List<RL_UserGroup_Permission> rlGroupUserPermission = _objLinkSecurityAccess.RL_UserGroup_Permissions.Where(rlusr => rlusr.UserGroup_ID == nUserGroupID).ToList();

                List<RL_UserGroup_Permission> permissionDistinctList = (from rl in rlGroupUserPermission
                          group rl by new { rl.Access_ID } into u
                          select u.First()).ToList<RL_UserGroup_Permission>();
                
                return permissionDistinctList;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }                                    
        }

        /// <summary>
        /// Runs the same query as GetUserGroupOfUser; Authenticate uses this one to build
        /// UserAccess.
        /// </summary>
        public IList<RL_User_UserGroup> GetGroupOfUser(int nUserID)
        {
            try
            {
                InitializeDataAccess();

                List<RL_User_UserGroup> rlGroupOfUser = _objLinkSecurityAccess.RL_User_UserGroups.Where(rl => rl.UserID == nUserID).ToList();

                return rlGroupOfUser;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }                        
        }

        /// <summary>
        /// Removes every permission link of the group and reports true on success, even when there
        /// was nothing to remove.
        /// </summary>
        public bool DeleteAllUserGroupPermission(int UserGroupID)
        {
            try
            {
                InitializeDataAccess();

                List<RL_UserGroup_Permission> rl_grpUser = _objLinkSecurityAccess.RL_UserGroup_Permissions.Where(rlusr => rlusr.UserGroup_ID == UserGroupID).ToList();
                if (rl_grpUser != null)
                {
                    _objLinkSecurityAccess.RL_UserGroup_Permissions.DeleteAllOnSubmit(rl_grpUser);                    
                    _objLinkSecurityAccess.SubmitChanges();          
                }

                return true;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        public IList<RL_User_UserGroup> GetUserGroupOfUser(int nUserID)
        {
            try
            {
                InitializeDataAccess();

                IList<RL_User_UserGroup> rlGroupOfUser = _objLinkSecurityAccess.RL_User_UserGroups.Where(rlusergrp => rlusergrp.UserID == nUserID).ToList();

                return rlGroupOfUser;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Adds a current membership without checking for an existing one, so calling it twice
        /// creates duplicate rows.
        /// </summary>
        public bool InsertGroupOfUser(int nUserGroup, int UserID)
        {
            try
            {
                InitializeDataAccess();

                RL_User_UserGroup rlgrpUser = new RL_User_UserGroup();
                rlgrpUser.IsCurrent = true;
                rlgrpUser.UserGroup_ID = nUserGroup;
                rlgrpUser.UserID = UserID;
                rlgrpUser.IsCurrent = true;
                _objLinkSecurityAccess.RL_User_UserGroups.InsertOnSubmit(rlgrpUser);
                _objLinkSecurityAccess.SubmitChanges();

                return true;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            }
        }

        /// <summary>
        /// Hard-deletes every membership of the user and returns true on success, including when
        /// the user had none.
        /// </summary>
        public bool DeleteAllGroupOfUser(int nUserID)
        {
            try
            {
                InitializeDataAccess();

                List<RL_User_UserGroup> usr = _objLinkSecurityAccess.RL_User_UserGroups.Where(rlg => rlg.UserID == nUserID).ToList();
                if (usr != null && usr.Count > 0)
                {
                    _objLinkSecurityAccess.RL_User_UserGroups.DeleteAllOnSubmit(usr);
                    _objLinkSecurityAccess.SubmitChanges();          
                }

                return true;
            }
            catch (Exception ex)
            {
                System.ServiceModel.FaultReason faultReason = new System.ServiceModel.FaultReason(ex.Message);
                System.ServiceModel.FaultCode faultCode = new System.ServiceModel.FaultCode("DataReadError");
                throw new FaultException(faultReason, faultCode);
            } 
        }
        #region Account Management

        /* The following methods are to manage the Account of the User in the system. Therefore, the Main Account Admin should be able to add an account having accountID */
        /* Should be able to manage users that are only allowed to access */

        public bool InsertAccount(Account account, User accountAdmin, string[] modems)
        {                        
            // Kept outside the try block so the catch can find the ID of a partly created account
            // and remove it.
            Account acc = null;

            try {
                InitializeDataAccess(); 
            
                // insert new account.
                acc = new Account();
                
                acc.AccountName = account.AccountName;
                acc.Description = account.Description;
                acc.IsEnabled = account.IsEnabled;
                acc.DateTimeCreated = DateTime.Now;

                _objLinkSecurityAccess.Accounts.InsertOnSubmit(acc);
                // Saved first so that acc.ID holds the new key, which the admin group, the admin
                // user and the modem rows all need.
                _objLinkSecurityAccess.SubmitChanges();
                
                // create an account admin group for the newly created account.
                User_Group account_admin_group = new User_Group();
                account_admin_group.Account_ID = acc.ID;
                account_admin_group.Enabled = true;
                // The admin group is named after the account; for example, account "Fleet" gets
                // the group "account_admin_Fleet".
                account_admin_group.User_Group_Desc = "account_admin_" + acc.AccountName;
                account_admin_group.User_Group_Notes = "account admins group for " + acc.AccountName;
                account_admin_group.IsAccountAdminGroup = true;

                // create new account admin_group.
                User_Group acc_admin_grp = AddUserGroup(account_admin_group);

                // create account admin.
                accountAdmin.Account_ID = acc.ID;                
                // The admin's password is stored as supplied, and its IsMainAccountAdmin is copied
                // from the incoming object.
                User acc_admin = AddUser(accountAdmin);
                // Set on the tracked entity after it has been saved; the next SubmitChanges on the
                // shared context, inside InsertGroupOfUser, writes the change.
                acc_admin.IsMainAccountAdmin = true;

                InsertGroupOfUser(acc_admin_grp.User_Group_ID, acc_admin.User_ID);

                // get all available permissions.
                var permissions = GetAvailablePermissions(0);

                // exclude the deprecated permissions listed in the where.

                var validperms = permissions.Where(perms => perms.Access_Type == 3 && perms.Access_Value != "2010" && perms.Access_Value != "2007" && perms.Access_Value != "2006");
               
                // Only permissions with Access_Type 3 are granted, minus the three listed
                // Access_Values; each grant is saved separately.
                foreach (Permission prm in validperms)
                {
                    InsertGroupPermission(prm.Access_ID, acc_admin_grp.User_Group_ID);
                }
                               
                // Null modems adds no modem rows at all. Any non-null array, even an empty one,
                // adds one row per IMEI plus the "#GPRSServer#" row.
                if (modems != null) {                
                    // insert account modems
                    foreach(string imei in modems)    
                    {
                        RL_Account_Modem n_rl = new RL_Account_Modem();
                        n_rl.IMEI = imei;
                        n_rl.Account_ID = acc.ID;
             
                        _objLinkSecurityAccess.RL_Account_Modems.InsertOnSubmit(n_rl);
                        _objLinkSecurityAccess.SubmitChanges();                    
                    }

                    RL_Account_Modem rn_rl = new RL_Account_Modem();
                    rn_rl.IMEI = "#GPRSServer#";
                    rn_rl.Account_ID = acc.ID;

                    _objLinkSecurityAccess.RL_Account_Modems.InsertOnSubmit(rn_rl);
                    _objLinkSecurityAccess.SubmitChanges(); 
                }

                return true;     
            }
            catch (Exception ex) 
            {
                // The logger may still be unset if the failure happened before
                // InitializeDataAccess assigned it, hence the null check.
                if (_objMainLogging != null)
                    _objMainLogging.Error("InsertAccount failed: " + ex.ToString());

                // remove the partially created account using a fresh data context
                if (acc != null && acc.ID > 0)
                {
                    // The old context may still hold the failed, unsaved insert, which
                    // DeleteAccount's SubmitChanges would otherwise retry. Rebuilding it also
                    // rebuilds the core context. An error inside DeleteAccount escapes as a
                    // FaultException.
                    _objLinkSecurityAccess = null;
                    InitializeDataAccess();
                    DeleteAccount(acc.ID);
                }

                // Failure is reported only as false; the client receives no error message.
                return false;   
            }                
        }        
        
        /// <summary>
        /// Updates the account, then its admin user, then optionally its modem list. It returns
        /// false if the account or the admin user is missing; account changes saved before a
        /// missing admin is detected stay saved. The admin password is copied as given, with no
        /// history row.
        /// </summary>
        public bool UpdateAccount(Account account, User accountAdmin, string[] modems)
        {            
            try
            {
                InitializeDataAccess(); 

                // Update the account
                Account accEdit =  _objLinkSecurityAccess.Accounts.Where(acc => acc.ID == account.ID).FirstOrDefault();
                if (accEdit != null)
                {
                    accEdit.IsEnabled = account.IsEnabled;
                    accEdit.AccountName = account.AccountName;
                    accEdit.Description = account.Description;
                    accEdit.IsEnabled = account.IsEnabled;

                    _objLinkSecurityAccess.SubmitChanges();
                }
                else
                    return false;

                // Update the account admin
                User accAdminEdit = _objLinkSecurityAccess.Users.Where(us => us.User_ID == accountAdmin.User_ID).FirstOrDefault();
                if (accAdminEdit != null)
                {
                    accAdminEdit.Username = accountAdmin.Username;
                    accAdminEdit.Password = accountAdmin.Password;
                    accAdminEdit.First_Name = accountAdmin.First_Name;
                    accAdminEdit.Last_Name = accountAdmin.Last_Name;
                    accAdminEdit.Middle_Name = accountAdmin.Middle_Name;

                    accAdminEdit.Account_ID = accEdit.ID;

                    _objLinkSecurityAccess.SubmitChanges();
                }
                else
                    return false;

                if (modems != null)
                {
                    // replace the account modems
                    var curL = _objLinkSecurityAccess.RL_Account_Modems.Where(rl => rl.Account_ID == accEdit.ID);                    
                    // Every current modem row of the account is deleted, including any earlier
                    // "#GPRSServer#" row, before the new set is written.
                    _objLinkSecurityAccess.RL_Account_Modems.DeleteAllOnSubmit(curL);
                    _objLinkSecurityAccess.SubmitChanges();

                    foreach (string imei in modems)
                    {
                        RL_Account_Modem n_rl = new RL_Account_Modem();
                        n_rl.IMEI = imei;
                        n_rl.Account_ID = accEdit.ID;

                        _objLinkSecurityAccess.RL_Account_Modems.InsertOnSubmit(n_rl);
                        _objLinkSecurityAccess.SubmitChanges();
                    }

                    RL_Account_Modem rn_rl = new RL_Account_Modem();
                    rn_rl.IMEI = "#GPRSServer#";
                    rn_rl.Account_ID = accEdit.ID;

                    _objLinkSecurityAccess.RL_Account_Modems.InsertOnSubmit(rn_rl);
                    _objLinkSecurityAccess.SubmitChanges();               
                }

                return true;
            }
            catch (Exception ex) {
                // Wraps only the message, with no fault code.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Here a null or false Flag means the account is listed, the reverse of the User table,
        /// where Flag true marks an active user.
        /// </summary>
        public IList<Account> GetAccounts()
        {
            try {
                InitializeDataAccess();

                return _objLinkSecurityAccess.Accounts.Where(a => a.Flag == null || a.Flag == false).ToList();
            }
            catch (Exception ex) {
                throw new FaultException(ex.Message);
 
            }
        }

        /// <summary>
        /// Finds the account's admin group, collects its members and returns the first member with
        /// IsMainAccountAdmin true. It returns null when any of these steps finds nothing.
        /// </summary>
        public User GetAccountAdmin(int accountID)
        {
            try
            {
                InitializeDataAccess();

                User_Group user_group = _objLinkSecurityAccess.User_Groups.Where(grp => grp.Account_ID == accountID && grp.IsAccountAdminGroup == true).FirstOrDefault();

                if (user_group != null)
                {
                    int?[] user_ids = _objLinkSecurityAccess.RL_User_UserGroups
                        .Where(rl => rl.UserGroup_ID == user_group.User_Group_ID)
                        .Select(rl => rl.UserID)
                        .ToArray();

                    if (user_ids != null && user_ids.Length > 0)
                    {

                        User usr = _objLinkSecurityAccess.Users
                            .Where(us => user_ids.Contains(us.User_ID) && us.IsMainAccountAdmin == true)
                            .FirstOrDefault();

                        if (usr != null)
                        {

                            return usr;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)  
            {
                throw new FaultException(ex.Message);
            }            
        }

        /// <summary>
        /// Hard-deletes an account and everything tied to it. Security rows go first (users and
        /// memberships, permission links), then core rows: zone transactions, zones, landmark links
        /// and landmarks, report detail rows, location reports, devices and device groups. Groups
        /// and the account itself are removed last. Dependent rows are saved before the rows they
        /// refer to.
        /// </summary>
        public void DeleteAccount(int accountID) {
            
            try
            {
                InitializeDataAccess();

                List<int> user_groups_ids = _objLinkSecurityAccess.User_Groups.Where(ug => ug.Account_ID != null && ug.Account_ID == accountID)
                    .Select(ug => ug.User_Group_ID).ToList();

                // A deferred query; it is evaluated when passed to DeleteAllOnSubmit below, before
                // any deletion is saved.
                var rlUserGroups = _objLinkSecurityAccess.RL_User_UserGroups
                    .Where(rl_ug_user => user_groups_ids.Contains(rl_ug_user.UserGroup_ID.Value));

                // Rows with a null UserGroup_ID or UserID simply do not match, because the test is
                // translated to SQL.
                List<int> rl_user_ids = _objLinkSecurityAccess.RL_User_UserGroups
                    .Where(rl_ug_user => user_groups_ids.Contains(rl_ug_user.UserGroup_ID.Value) && rl_ug_user.UserID != null).Select(rl_ug_user => rl_ug_user.UserID.Value).ToList();

                
                var users = _objLinkSecurityAccess.Users.Where(us => rl_user_ids.Contains(us.User_ID));
                    
                _objLinkSecurityAccess.Users.DeleteAllOnSubmit(users);
                _objLinkSecurityAccess.RL_User_UserGroups.DeleteAllOnSubmit(rlUserGroups);
                
                _objLinkSecurityAccess.SubmitChanges();

                var permissions = _objLinkSecurityAccess.RL_UserGroup_Permissions.Where(p => p.UserGroup_ID != null && user_groups_ids.Contains(p.UserGroup_ID.Value));

                _objLinkSecurityAccess.RL_UserGroup_Permissions.DeleteAllOnSubmit(permissions);
                _objLinkSecurityAccess.SubmitChanges();

                var groups = _objLinkSecurityAccess.User_Groups.Where(ug => ug.Account_ID != null && ug.Account_ID == accountID);

                // Queued here but written only by the final SubmitChanges, together with the
                // account.
                _objLinkSecurityAccess.User_Groups.DeleteAllOnSubmit(groups);

                // Delete zones and report transactions
                var zones_ids = _objLinkCoreAccess.Zones.Where(zn => zn.Account_ID == accountID).Select(zn => zn.ID).ToList();

                // Transactions without a ZoneID are skipped; they are saved before the zones
                // themselves are deleted.
                var locationReportTransactions = _objLinkCoreAccess.RL_Zone_LocationReport_Transactions.Where(rl_zone_loca => rl_zone_loca.ZoneID != null && zones_ids.Contains(rl_zone_loca.ZoneID.Value));               
                var zones = _objLinkCoreAccess.Zones.Where(zn => zn.Account_ID != null && zn.Account_ID == accountID);

                _objLinkCoreAccess.RL_Zone_LocationReport_Transactions.DeleteAllOnSubmit(locationReportTransactions);
                _objLinkCoreAccess.SubmitChanges();

                _objLinkCoreAccess.Zones.DeleteAllOnSubmit(zones);
                _objLinkCoreAccess.SubmitChanges();

                // Get devices and devices groups
                var device_ids = _objLinkCoreAccess.Devices.Where(devs => devs.Account_ID != null && devs.Account_ID == accountID).Select(devs => devs.ID).ToList();
                var rlcustompois = _objLinkCoreAccess.RL_CustomLandmark_Devices.Where(rlcustom => device_ids.Contains(rlcustom.Device_ID));
                // Landmark IDs are captured before the link rows are deleted, so the landmarks can
                // still be found afterwards.
                var ld_ids = rlcustompois.Select(rl => rl.LD_ID).ToList();

                _objLinkCoreAccess.RL_CustomLandmark_Devices.DeleteAllOnSubmit(rlcustompois);

                var customLandMarks = _objLinkCoreAccess.CustomLandmarks.Where(ld => ld_ids.Contains(ld.ID));
                _objLinkCoreAccess.CustomLandmarks.DeleteAllOnSubmit(customLandMarks);
                _objLinkCoreAccess.SubmitChanges();
                
                // Get report ids
                var report_ids = _objLinkCoreAccess.LocationReports.Where(reps => device_ids.Contains(reps.Device_ID)).Select(reps => reps.ID).ToList();

                // Report detail rows are queued against report IDs collected before any location
                // report is removed.
                var mainReports = _objLinkCoreAccess.MainReports.Where(mrp => report_ids.Contains(mrp.Report_ID));
                _objLinkCoreAccess.MainReports.DeleteAllOnSubmit(mainReports);

                var compRep = _objLinkCoreAccess.M2M_ReportCompacts.Where(mrp => report_ids.Contains(mrp.Report_ID.Value));
                _objLinkCoreAccess.M2M_ReportCompacts.DeleteAllOnSubmit(compRep);

                var triprep = _objLinkCoreAccess.TripReports.Where(mrp => report_ids.Contains(mrp.Report_ID.Value));
                _objLinkCoreAccess.TripReports.DeleteAllOnSubmit(triprep);

                var inforeps = _objLinkCoreAccess.InfoReports.Where(mrp => report_ids.Contains(mrp.Report_ID.Value));
                _objLinkCoreAccess.InfoReports.DeleteAllOnSubmit(inforeps);

                _objLinkCoreAccess.SubmitChanges();

                _objLinkCoreAccess.MainReports.DeleteAllOnSubmit(mainReports);

                // Location reports go only after all report detail rows have been saved as
                // deleted.
                var locrep = _objLinkCoreAccess.LocationReports.Where(reps => device_ids.Contains(reps.Device_ID));
                _objLinkCoreAccess.LocationReports.DeleteAllOnSubmit(locrep);
                _objLinkCoreAccess.SubmitChanges();

                var devices = _objLinkCoreAccess.Devices.Where(devs => devs.Account_ID != null && devs.Account_ID == accountID);
                _objLinkCoreAccess.Devices.DeleteAllOnSubmit(devices);
                _objLinkCoreAccess.SubmitChanges();

                // Device groups are removed after the devices that may belong to them.
                var devicegroups = _objLinkCoreAccess.Device_Groups.Where(devs => devs.Account_ID != null && devs.Account_ID == accountID);
                _objLinkCoreAccess.Device_Groups.DeleteAllOnSubmit(devicegroups);
                _objLinkCoreAccess.SubmitChanges();

                // The account row is deleted last, in the same save as the groups queued earlier.
                var accounts = _objLinkSecurityAccess.Accounts.Where(acc => acc.ID == accountID);
                _objLinkSecurityAccess.Accounts.DeleteAllOnSubmit(accounts);

                _objLinkSecurityAccess.SubmitChanges();
            }
            catch (Exception ex) {
                throw new FaultException(ex.Message);
            }            
        }

        /// <summary>
        /// Returns the raw modem rows for the account, including the "#GPRSServer#" row when one
        /// was written.
        /// </summary>
        public IList<RL_Account_Modem> GetAllowedModems(int accountID)
        {
            try {

                InitializeDataAccess();
                var modems = _objLinkSecurityAccess.RL_Account_Modems.Where(rl => rl.Account_ID == accountID);
                return modems.ToList();
            }
            catch (Exception ex) {
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the group with the given ID, or null when there is none.
        /// </summary>
        public User_Group GetGroup(int group_id)
        {
            try {

                InitializeDataAccess();

                User_Group group = _objLinkSecurityAccess.User_Groups.Where(grp => grp.User_Group_ID == group_id).FirstOrDefault();
                
                if(group != null)
                    return group;
                else
                    return null;
            }
            catch (Exception ex) {
                throw ex;
            }            
        }

        /// <summary>
        /// Returns the first admin group of the account, or null when none exists.
        /// </summary>
        public User_Group GetMainAccountAdminGroup(int accountId)
        {
            try
            {
                InitializeDataAccess();

                User_Group account_admin_group = _objLinkSecurityAccess.User_Groups
                    .Where(grp => grp.Account_ID == accountId && grp.IsAccountAdminGroup == true)
                    .FirstOrDefault();

                return account_admin_group; 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Permissions of Account Admin should be cascaded to other groups
        /// </summary>
        public void CascadePermissionsFromAccountAdmin(int userGroup_ID)
        {
            // Acts only when the given ID is an account-admin group with an account. For each
            // non-admin group of that account, it deletes permission links the admin group does
            // not hold; it never adds any. For example, admin {1, 2} and group {2, 5} leave the
            // group with {2}.
            try {

                InitializeDataAccess();

                User_Group account_admin_group = _objLinkSecurityAccess.User_Groups
                                .Where(grp => grp.User_Group_ID == userGroup_ID &&
                                    grp.IsAccountAdminGroup == true &&
                                    grp.Account_ID != null)
                                .FirstOrDefault();

                if (account_admin_group != null)
                {
                    List<int> accessible_ids = _objLinkSecurityAccess.RL_UserGroup_Permissions
                        .Where(access => access.UserGroup_ID == account_admin_group.User_Group_ID && access.Access_ID != null)
                        .Select(access => access.Access_ID.Value)
                        .ToList();

                    List<User_Group> user_groups = _objLinkSecurityAccess.User_Groups
                        .Where(grp => grp.Account_ID == account_admin_group.Account_ID &&
                            (grp.IsAccountAdminGroup == false || grp.IsAccountAdminGroup == null))
                        .ToList();

                    foreach (User_Group grp in user_groups)
                    {
                        var permissions = _objLinkSecurityAccess.RL_UserGroup_Permissions
                            .Where(perm =>
                                perm.Access_ID != null &&
                                accessible_ids.Contains(perm.Access_ID.Value) != true &&
                                perm.UserGroup_ID == grp.User_Group_ID);

                        // Each group's removals are saved before the next group is processed.
                        _objLinkSecurityAccess.RL_UserGroup_Permissions.DeleteAllOnSubmit(permissions);
                        _objLinkSecurityAccess.SubmitChanges();
                    }
                }
            }
            catch (Exception ex) {
                throw new FaultException(ex.Message);
            }
        }
        #endregion
    }
 
}
