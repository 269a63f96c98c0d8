/*
 * Handles modem discovery and outbound-send results, builds and tests the database connection,
 * runs embedded SQL setup scripts, and shuts the service down. A found modem is matched against
 * the Modem table by IMEI, or by an 'UNKNOWN' placeholder row on the same port. Each send result
 * updates its OutboundSMS row and a per-controller error count, which ProcessSendError uses to
 * recycle a failing controller. The shared data contexts and connection-string fields that the
 * handlers use are created only once TryConnectToDb succeeds. OnStop drains the outbox for about
 * 30 seconds at most, then resets modem status, records the stopped state and closes the modems.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Resources;
using System.Data.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Configuration.Install;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using NLog;

using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Business;
using Pelvotra.M1.Security;
using Pelvotra.M1.IntraComm;

namespace Pelvotra.M1.Gateway.Service
{
	public partial class TMGateway : ServiceBase
	{
		/// <summary>
		/// Does all of its work only when main logging exists, and touches the database only when
		/// the shared DBcomm context also exists. The log text combines port, manufacturer, model
		/// and IMEI, while the syslog entry uses port:IMEI:alias.
		/// </summary>
		private void h_TMGateway_ModemFound(object sender, ModemFoundEventArgs e)
		{
			string sMessage;
			string sLogMessage;

			if (objMainLogging != null)
			{
				sMessage = e.ModemFound.Port + " : " +  m_rmMainResxManager.GetString("ModemFound") + " - " + e.ModemFound.Manufacturer + " " + e.ModemFound.Model + " (" + e.ModemFound.IMEI + ")";
				objMainLogging.Info(FormatCustomMessage(2002, sMessage));                
				sLogMessage = e.ModemFound.Port + ":" + e.ModemFound.IMEI + ":" + e.ModemFound.GetModemAlias();
				CreateSysLog(2002, sLogMessage); 

				if (DBcomm != null)
				{
					// Check for Modem entry in the DB
					Modem objDBModem = DBcomm.GetTable<Modem>().Where(d => d.IMEI == e.ModemFound.IMEI).FirstOrDefault();

					// Check for modem with missing serial information
					if (objDBModem == null)
					{
						// No row has this IMEI, so look for a placeholder whose IMEI contains
						// 'UNKNOWN' on the same port, compared case-insensitively (port 'com3'
						// matches a stored 'COM3'). That row is deleted and the found modem
						// inserted in one submit, so the placeholder is replaced rather than
						// duplicated.
						objDBModem = DBcomm.GetTable<Modem>().Where(d => d.IMEI.ToUpper().Contains("UNKNOWN")
																   && d.Port.ToUpper() == e.ModemFound.Port.ToUpper()).FirstOrDefault();

						if (objDBModem != null)
						{
							DBcomm.Modems.DeleteOnSubmit(objDBModem);
							DBcomm.Modems.InsertOnSubmit(e.ModemFound);
							DBcomm.SubmitChanges();
							objDBModem = e.ModemFound;
						}
					}

					// Neither lookup matched, so the modem is new. After its insert is submitted
					// the sending controller is told to use ME message memory; a failure there is
					// only logged, while a failed insert stops the whole service.
					if(objDBModem == null)
					{
						// Insert new modem found
						DBcomm.Modems.InsertOnSubmit(e.ModemFound);
						try
						{
							DBcomm.SubmitChanges();
							try
							{
                                objMainLogging.Info(FormatMessage(1014, "SetMessageMem"));
								CreateSysLog(1014, string.Empty);
                                // sender must be a CommController; any other type makes this cast
                                // throw into the catch below, which reports it as a message-memory
                                // failure.
                                CommController oCtrl = (CommController) sender;
                                oCtrl.SetMessageMemory(mCore.MessageMemory.ME);
								objMainLogging.Info(FormatCustomMessage(1000, m_rmMainResxManager.GetString("SetMessageMem") + m_rmMainResxManager.GetString("OK")));
								CreateSysLog(1014, "OK"); 
							}
							catch(System.Exception ex)
							{
								LogAndNotify(ENotificationEvent.Error, FormatCustomMessage(3004, m_rmMainResxManager.GetString("SetMessageMem") + m_rmMainResxManager.GetString("Failed")), m_rmMainResxManager.GetString("Error"));
								CreateSysLog(3004, string.Empty);
								//Logging in English only
								SwitchCultureInfo(true);
								NLog.Common.InternalLogger.Warn(string.Format("Unable to set message memory to: {0}.{1}", e.ModemFound.Port + " " + e.ModemFound.Manufacturer + " " + e.ModemFound.Model, ex.Message));
								SwitchCultureInfo(false);
							}
						}

						catch (System.Exception ex)
						{
							objMainLogging.Error(FormatMessage(3010, "DBInsertError"));
							//Logging in English only
							SwitchCultureInfo(true);
							NLog.Common.InternalLogger.Fatal(ex.Message);
							SwitchCultureInfo(false);

							// Fatal - shutting down
							Stop();
						}
					}
					else
					{
						// Known modem, found by IMEI or just swapped in for a placeholder: reload
						// it keeping local changes, then fetch it again by IMEI to record its
						// current port and mark it active. ContinueOnConflict makes the submit
						// attempt every pending update before reporting conflicts.
						DBcomm.Refresh(RefreshMode.KeepChanges, objDBModem);

						Modem objDBModemTarget = DBcomm.GetTable<Modem>().Where(d => d.IMEI == e.ModemFound.IMEI).FirstOrDefault();
						objDBModemTarget.Port = e.ModemFound.Port;
                        objDBModemTarget.Active = true;

						DBcomm.SubmitChanges(ConflictMode.ContinueOnConflict);
					}

					// Set on every modem found, so it holds the latest one: the database row when
					// one matched, otherwise the event's own modem object.
					m_objFirstModemFound = objDBModem ?? e.ModemFound;
				}
			}
		}

		/// <summary>
		/// Logs destination and text just before a queued SMS goes out; the syslog entry carries
		/// only the destination.
		/// </summary>
		private void h_TMGateway_MessageSending(object sender, mCore.QueueSMSSendingEventArgs e)
		{
			objMainLogging.Info(FormatMessage(4002, "SendingMessage") + ":" + " " + e.DestinationNumber + " " + e.Message);
			CreateSysLog(4002, e.DestinationNumber);
		}

		private void h_TMGateway_MessageSent(object sender, mCore.QueueSMSSentEventArgs e)
		{
            // Uses its own data context built from m_sGlobalConnectionString, not the shared
            // DBcomm field; a result whose QueueRef matches no row is ignored.
            LINQ_SQL_CommunicationDataContext DBcomm;
            OutboundSMS objOutBound;

            try
            {
                DBcomm = new LINQ_SQL_CommunicationDataContext(m_sGlobalConnectionString);
                objOutBound = DBcomm.GetTable<OutboundSMS>().Where(outb => outb.QueueRef == e.QueueMessageKey).FirstOrDefault();
                if (objOutBound == null) { return; }

                // Error codes of 4001 and above count as failures. For example, 4005 marks the row
                // Error and increments the controller's SendErrorCount, while 0 marks it Sent with
                // the current time and resets the count. The count therefore measures consecutive
                // failures, and RetryNo rises in both cases.
                if (e.ErrorCode >= 4001L)
                {
                    objOutBound.Status = (int)ESMSstatus.Error;
                    ((CommController)sender).SendErrorCount++;
                }
                else
                {
                    objOutBound.Status = (int)ESMSstatus.Sent;
                    objOutBound.DateSent = DateTime.Now;
                    ((CommController)sender).SendErrorCount = 0;
                }
                objOutBound.RetryNo = objOutBound.RetryNo + 1;
                DBcomm.SubmitChanges(ConflictMode.ContinueOnConflict);

                if (e.ErrorCode >= 4001L)
                {
                    LogAndNotifyEmail(ENotificationEvent.Error, FormatMessage(3020, "UnableToSendSMS") + "(" + objOutBound.MessageText + ")" + e.ErrorDescription.Replace("\r\n", string.Empty), "UnableToSendSMS");
                    CreateSysLog(3020, e.ErrorDescription.Replace("\r\n", string.Empty));
                    NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", e.ErrorCode));
                }
                else
                {
                    objMainLogging.Info(FormatMessage(4003, "SentMessage") + ":" + " " + e.DestinationNumber + " - " + objOutBound.MessageText);
                    CreateSysLog(4003, e.DestinationNumber);
                }
                
                // Runs after every result, so a controller whose consecutive failures reach
                // nSendErrorMax is recycled. Any exception in this handler is only written to the
                // internal log.
                ProcessSendError((CommController)sender);
            }
            catch (Exception ex)
            {
                NLog.Common.InternalLogger.Error(FormatMessage(3020, "UnableToSendSMS") + ex.Message.Replace("\r\n", string.Empty));
            }
        }

        /// <summary>
        /// Builds the connection string from the service configuration and opens and closes one
        /// test connection. Only after that does it publish the string and create every shared data
        /// context. A failure is logged and rethrown, leaving sDBConnectionString and the contexts
        /// unchanged.
        /// </summary>
        private void TryConnectToDb()
        {
            SqlConnection cnnS = null;

            try
            {
                SqlConnectionStringBuilder objConnStrBuilder = new SqlConnectionStringBuilder();
                objConnStrBuilder.DataSource = tmServConfig.DBConnectionSettings.Server;
                objConnStrBuilder.InitialCatalog = tmServConfig.DBConnectionSettings.DatabaseName;
                if (tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
                {
                    objConnStrBuilder.IntegratedSecurity = tmServConfig.DBConnectionSettings.UseIntegratedSecurity;
                }
                else
                {
                    objConnStrBuilder.UserID = tmServConfig.DBConnectionSettings.Username;
                    // With SQL authentication the stored password is decrypted with fixed
                    // configuration constants before use.
                    objConnStrBuilder.Password = Pelvotra.M1.Security.Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                }
                // A ConnectTimeout of 0 makes opening wait without a time limit; MARS allows
                // several open readers on one connection.
                objConnStrBuilder.ConnectTimeout = 0;
                objConnStrBuilder.MultipleActiveResultSets = true;
                // sTempConnString is assigned before the test open, so it holds the new string
                // even when connecting fails.
                sTempConnString = objConnStrBuilder.ConnectionString;

                cnnS = new SqlConnection(objConnStrBuilder.ConnectionString);               
                cnnS.Open();

                if (cnnS != null && cnnS.State == ConnectionState.Open) cnnS.Close();

                sDBConnectionString = objConnStrBuilder.ConnectionString;
                m_sGlobalConnectionString = sDBConnectionString;
                DBcomm = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                DBcore = new LINQ_SQL_CoreDataContext(sDBConnectionString);

                // Modem detection, update processing and status updates each get their own core
                // context, and so their own change tracking and identity cache.
                DBcore_ModemDetect = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                DBcore_UpdateProcessor = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                DBcore_UpdateStatus = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                DBbus = new LINQ_SQL_BusinessDataContext(sDBConnectionString);
                _objLnkSecDataAccess = new LINQ_SQL_SecurityDataContext(sDBConnectionString);

                objMainLogging.Info(FormatMessage(2001, "ConnectToDBSuccessful"));
                CreateSysLog(2001);
            }
            catch (Exception ex)
            {
                // Closes the test connection if the failure came after it opened, then rethrows so
                // the caller decides what a failed connection means.
                if (cnnS != null && cnnS.State == ConnectionState.Open) cnnS.Close();

                objMainLogging.Error("Failed to connect to DB: " + ex.Message);
                throw ex;
            }
        }

        // Read an embedded script resource
        private static string GetScript(string name)
        {
            string sResourceName = string.Empty;

            try
            {
                Assembly objAssembly = Assembly.GetExecutingAssembly();
                // The resource name is the assembly name plus the given name: 'DBScripts.x.sql'
                // becomes '<AssemblyName>.DBScripts.x.sql'. A missing resource gives a null
                // stream, so the StreamReader throws. That and any other failure are rethrown as a
                // plain Exception whose message ends with the resource name.
                sResourceName = objAssembly.GetName().Name + "." + name;
                Stream objStream = objAssembly.GetManifestResourceStream(objAssembly.GetName().Name + "." + name);
                StreamReader objReader = new StreamReader(objStream);
                return objReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ". " + sResourceName);
            }
        }

        //get script from script_order.txt
        //then run each script
        private static void ExecuteSql(SqlConnection sqlCon)
        {
            string[] sqlStatements;
            // GO is a batch separator for client tools, not a T-SQL statement, so scripts are
            // split at lines starting with it (any case) and each batch is sent on its own.
            Regex goReg = new Regex(@"^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string sqlOrder = GetScript("script_order.txt");
            // script_order.txt lists script names separated by ';'. For example, 'a.sql;b.sql;'
            // yields two scripts, run in that order, each read from the DBScripts resource folder.
            string[] files = sqlOrder.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            SqlCommand cmd = null;
            string sqlStatement;
            foreach (var f in files)
            {
                try
                {
                    sqlStatement = GetScript(@"DBScripts." + f);

                    sqlStatements = goReg.Split(sqlStatement);

                    cmd = sqlCon.CreateCommand();
                    cmd.Connection = sqlCon;
                    // execute every command after go
                    foreach (string stmt in sqlStatements)
                    {
                        // Empty pieces, such as the one before a GO on the first line, are not
                        // sent.
                        if (stmt.Length > 0)
                        {
                            // Execute sql
                            cmd.CommandText = stmt;
                            cmd.CommandType = CommandType.Text;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException exSQL)
                            {
                                // Ignoring error 2714 lets the scripts be rerun against an
                                // existing database. Any other SQL error propagates and stops all
                                // remaining scripts.
                                if (exSQL.Number == 2714) continue; // Table already exists
                                throw;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

        }

        // Process the remaining outbox before the service stops
        private void ProccessOutboxBeforeStop()
        {
            // Returns at once if an outbox pass is already running, so the stop path never starts
            // a second one. A 'mcenabled' setting of '1' selects ProcessOutbox; any other value or
            // a missing key selects ProcessOutbox2.
            if (bIsProcessingOutbox) return;

            if (ConfigurationManager.AppSettings["mcenabled"] != null && ConfigurationManager.AppSettings["mcenabled"] == "1")
            {
                ProcessOutbox();
                return;
            }

            ProcessOutbox2();
        }

        // Handler for when the windows service needs to stop
        protected override void OnStop()
        {
            objMainLogging.Info("Stopping message server");

            // Runs only when controllers exist. The drain runs on its own thread; after a 500 ms
            // start delay, the loop polls bIsProcessingOutbox once a second for at most nMaxWait
            // ticks. Stopping therefore waits about 30.5 s at most and continues even if the drain
            // is still busy.
            int nTimer = 0;
            int nMaxWait = 30;

            if (arrCommsController.Count > 0)
            {               
                objMainLogging.Info("Finalizing outbox processing.");                
                Thread OutBoxThread = new Thread(ProccessOutboxBeforeStop) { Name = "ProccessOutboxBeforeStop" };
                OutBoxThread.Start();                
                Thread.Sleep(500);
                while (bIsProcessingOutbox && nTimer < nMaxWait)
                {
                    nTimer++;
                    Thread.Sleep(1000);
                }
            }
            // Modem status and the stopped state are written to the database before the modems are
            // closed and the stop script runs.
            objMainLogging.Info("Resetting modem status.");
            ResetModemStatus();

            LogAndNotify(ENotificationEvent.ServiceStop, FormatMessage(1002, "ServiceStopped"), m_rmMainResxManager.GetString("ServiceStopped"));
            ApplyStatusInDB((int)EServiceStatus.STOPPED);

            CloseAllModems();
			executeScriptOnServiceStop();
			objMainLogging.Info("Done.");
        }

		#region Utility Methods

		// Method to switch culture info
		private void SwitchCultureInfo(bool bSwithToEnglish)
		{
			// ciCurrentUICulture holds the culture to restore. Callers pair true then false around
			// log lines that must be in English.
			if (bSwithToEnglish)
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			else
				Thread.CurrentThread.CurrentUICulture = ciCurrentUICulture;
		}

		// Method to format message for logging and event notification
		private string FormatMessage(int nID, string sMessage)
		{
			// sMessage is a resource key: (2001, "ConnectToDBSuccessful") gives "2001 : " followed
			// by the localized text.
			string sFormattedMessage = "{0} : {1}";

			return string.Format(sFormattedMessage, nID.ToString(), m_rmMainResxManager.GetString(sMessage));
		}		
		
		// Method to format message for logging and event notification
		private string FormatCustomMessage(int nID, string sMessage)
		{
			// Same "id : text" layout as FormatMessage, but sMessage is used verbatim instead of
			// as a resource key.
			string sFormattedMessage = "{0} : {1}";

			return string.Format(sFormattedMessage, nID.ToString(), sMessage);
		}

		//Load language files
		private void LoadLanguageFiles()
		{
			objMainLogging.Info(FormatMessage(1015, "LoadingLanguage"));

			CreateSysLog(1015, string.Empty);

            // Loads every *.lf file from the LF folder beside the service executable into
            // StaticLanguageFiles. A file that fails to load is skipped without a log entry, and
            // the rest still load.
            string sPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LF");
			DirectoryInfo dir = new DirectoryInfo(sPath);
			FileInfo[] arrFiles = dir.GetFiles("*.lf");
			
			for (int i = 0; i < arrFiles.Length; i++)
			{
				try
				{
					StaticLanguageFiles.Add(new LanguageFile(arrFiles[i].FullName));
					objMainLogging.Info(FormatCustomMessage(1015, string.Format(m_rmMainResxManager.GetString("LanguageLoaded") + " {0}. (" + m_rmMainResxManager.GetString("OK") + ")", arrFiles[i].Name)));
					CreateSysLog(1015, "OK", arrFiles[i].Name);
				}
				catch (Exception)
				{
					
				}
			}
		}
		#endregion

		#region Event Methods

		/// <summary>
		/// Recycles a controller once its consecutive send errors reach nSendErrorMax. It
		/// disconnects (errors ignored), leaves arrCommsController, has detection restarted on the
		/// same IMEI and port, and is disposed. The threshold is then raised by
		/// c_SENDERROR_INCREMENT, so each later recycle needs more errors.
		/// </summary>
		void ProcessSendError(CommController comm)
		{
			if (comm.SendErrorCount >= nSendErrorMax)
			{
				try
				{
                    comm.Disconnect();
				}
				catch { }
				arrCommsController.Remove(comm);

                DetectModemOnPort(comm.AttachedModem.IMEI, comm.AttachedModem.Port);
                comm.Dispose();
				nSendErrorMax += c_SENDERROR_INCREMENT;
			}
		}

        void ProcessSendError2(V2CommController comm)
        {
        }

		#endregion
	}
}
