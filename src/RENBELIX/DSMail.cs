/*
 * Sends plain-text and HTML mail over SMTP for entity registration, refresh results, security
 * alerts and single messages, and all methods share one set of static settings. LoadCredentialMail
 * fills the host, account, port, credential mode and recipient lists from the EMail table, or from
 * configuration sections when the query fails, and it clears TypeG so the other methods keep those
 * values. Otherwise Register, Refresh and InvasionAlert parse TypeG into Type, CredentialType and
 * Port. Register reads an entity and its master users, mails each user their token and then mails
 * a summary. Refresh builds a status message from LogDetail and the refresh times, and
 * InvasionAlert mails environment details to the tech list. Refresh extends the static Subject in
 * place, so its text carries over from one call to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

using ds.tools.lib;

using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX
{
    #region PelvoTor SQL Inject Log Error Outputs File
    ///<summary>
    /// PelvoTor Registration  Class Source only
    /// This class is used to manage to Register via E-mail
    ///</summary>
    public static class  DSMail
    {

        #region declaration
        /// <summary>
        /// Refresh searches this log text, ignoring case, for "warning" and "error" to choose the
        /// subject tag. It also looks for "Total Refresh Time:" to decide whether the end time and
        /// the total time go into the body.
        /// </summary>
        public static string LogDetail = string.Empty;
        /// <summary>
        /// Register and InvasionAlert copy this into Subject when Subject is empty. Refresh places
        /// it after the tagged subject on the first line of its body.
        /// </summary>
        public static string NotificationSubject = string.Empty;
        /// <summary>
        /// Refresh recipients, separated by semicolons or commas, with empty pieces skipped. A bad
        /// address throws inside a catch that ignores the error, so that address and every address
        /// after it in this list are dropped while the mail still goes out.
        /// </summary>
        public static string Email_List_Notification = string.Empty;
        /// <summary>
        /// Register splits this on commas or semicolons into user names and makes one SQL parameter
        /// for each. An empty value still yields one parameter that holds an empty string, which
        /// normally matches no user.
        /// </summary>
        public static string Email_list_UserMasters { get; set; } = string.Empty;
        public static int Timeout = 0;
        
        /// <summary>
        /// Packed setting: the first character is Type, the second is CredentialType and the rest
        /// is Port. For example, "11587" parses to 1, 1 and 587. A value of one character or fewer
        /// is not parsed. Non-digits make Convert.ToInt32 throw FormatException, which each caller
        /// catches.
        /// </summary>
        public static string TypeG = RENBELIXCrypto.ReadSection("MailType");
        public static string Host_MTP = RENBELIXCrypto.ReadSection("MailHost");
        public static string Subject = string.Empty;
        /// <summary>
        /// Serves as both the From address and the SMTP login. If it is not a valid mail address,
        /// the MailAddress constructor throws before any send is tried.
        /// </summary>
        public static string UserName = RENBELIXCrypto.ReadSection("MailUsrName");
        public static string Send_by_Dispay = "Report PelvoTor";
        public static string UserPassw = RENBELIXCrypto.ReadSection("MailUsrPass");
        /// <summary>
        /// Each method that sends forces this to 1 when it is nonzero, so after a send it holds
        /// only 0 or 1.
        /// </summary>
        public static Int32 Type = 1;
        /// <summary>
        /// A value of 1 turns on SSL and passes the credentials with an empty domain. Any other
        /// value passes the credentials without SSL. Send ignores this field and always uses SSL.
        /// </summary>
        public static Int32 CredentialType = 1;
        /// <summary>
        /// Zero means the port has not been set yet. Refresh and InvasionAlert parse TypeG only
        /// while this is 0, whereas Register parses TypeG on every call.
        /// </summary>
        public static Int32 Port = 0;
        /// <summary>
        /// When this is 4, Refresh sends nothing. When it is 1, Refresh sends only if the status or
        /// the log text mentions an error.
        /// </summary>
        public static Int32 NotificationType = 0;

        /// <summary>
        /// Default list that Refresh adds after the notification list on every send.
        /// LoadCredentialMail replaces it when the EMail table returns a row.
        /// </summary>
        public static string AlwaysSendToEmail = "refresh@pelvotor.example";
        /// <summary>
        /// Register adds these recipients to every per-user mail and to the summary mail.
        /// LoadCredentialMail replaces the list from the EMail table.
        /// </summary>
        public static string SendEmailToSales = "support@pelvotor.example;sales@pelvotor.example";
        /// <summary>
        /// InvasionAlert sends only to these recipients. LoadCredentialMail replaces the list and
        /// appends one fixed monitoring address.
        /// </summary>
        public static string SendEmailToTech = "support@pelvotor.example;infosec@pelvotor.example;it@pelvotor.example;engineer@pelvotor.example";
        #endregion

        #region functions

        #region IsValidEmail
        ///<summary>
        /// This function 'IsValidEmail'
        ///</summary>
        public static bool IsValidEmail(string email)
        {
            string emailRegexPattern2 = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            return Regex.IsMatch(email, emailRegexPattern2);
        }
        #endregion

        #region Register
        ///<summary>
        /// This function 'Register'
        ///</summary>
        public static void Register(this string sEntity_Key)
        {
            // Cleared on entry, and this method does not set it again.
            Default.gAppFlagSndReg = false;
            string Name_Entity = string.Empty, Name_Master = string.Empty, Email_NotificationUser = string.Empty;
            string Email_Notification = string.Empty, Email_ = string.Empty, gAppLogMessageInfo = string.Empty;
            string AccountEmail = string.Empty, Tag1 = string.Empty, Tag2 = string.Empty, Tag3 = string.Empty, Tag4 = string.Empty, StatementDate = string.Empty, SourceSystem = string.Empty;
            string anExec_File = string.Empty;
            string AccountEntityID = string.Empty;

            // Three parallel lists read by the same index. Entry i of each holds the address,
            // token and credential flag from one user row, so they are always filled together and
            // cleared together.
            ArrayList arrDestination = new ArrayList();
            ArrayList arrAddress = new ArrayList();
            ArrayList arrSndCredentialEmailFlag = new ArrayList();

            arrAddress.Clear();
            arrDestination.Clear();
            arrSndCredentialEmailFlag.Clear();

            try
            {
                // One connection serves both queries. If Open fails, the error is logged only
                // while ConnectionFailure is still false. The first ExecuteReader below then
                // throws on the closed connection, and the outer catch logs that and returns.
                using (SqlConnection myConnection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        myConnection.Open();
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;

                    }
                    catch (Exception e)
                    {
                        // Logging only the first failure keeps repeated failures from flooding the
                        // log. A later successful open resets the flag.
                        if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure == false)
                        {
                            Default.DSUtilLog("[DS ERROR: N400G]" + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + e.Message, 
                                Default.GetExceptionInformation(e),
                                DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);

                            DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                    }
                    // With an empty key no query runs and Name_Entity stays empty, so the method
                    // returns right after this block without sending.
                    if (!string.IsNullOrEmpty(sEntity_Key))
                    {
                        //Read e-mail for main entity
                        SqlCommand sqlCommand = new SqlCommand("", myConnection)
                        {
                            CommandTimeout = DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                            CommandText = "SELECT Entity.Name_Entity, Entity.EntityID, Entity.EmailNotification,Entity.User_Owner_Key, UserName, Entity.[StatementDate],Entity.[SourceSystem] FROM Entity INNER JOIN [User] ON Entity.User_Owner_Key = [User].User_Key WHERE Entity.Entity_Key = @Entity_Key"
                        };
                        // The master-user query below reuses this command and this parameter, so
                        // it filters on the same entity key.
                        sqlCommand.Parameters.AddWithValue("@Entity_Key", sEntity_Key);
                        SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                        // Only the first row is used. Name_Entity becomes "name - (id)", for
                        // example "North - (E01)". Column 1 is the entity ID, and column 4 is the
                        // owner's UserName from the joined User table.
                        while (sqlDataReader.Read())
                        {
                            Name_Entity = sqlDataReader.GetValue(0).ToString().Trim() + " - (" + sqlDataReader.GetValue(1).ToString().Trim() + ")";
                            AccountEntityID = sqlDataReader.GetValue(1).ToString().Trim();
                            Tag2 = sqlDataReader.GetValue(2).ToString().Trim();
                            Tag3 = sqlDataReader.GetValue(3).ToString().Trim();
                            // This owner name is the address that receives the summary mail when
                            // an entity is new or deleted.
                            Email_NotificationUser = sqlDataReader.GetValue(4).ToString().Trim();
                            Tag4 = sqlDataReader.GetValue(5).ToString().Trim();
                            Tag1 = sqlDataReader.GetValue(6).ToString().Trim();

                            break;
                        }
                        sqlDataReader.Close();

                        //Read e-mail for User Master
                        string[] userMasters = Email_list_UserMasters.Replace(";", ",").Split(',');
                        List<string> userMasterParameters = new List<string>();
                        // Builds the IN list. For example, "ann;bob" becomes "ann,bob", then
                        // @UserMaster0 and @UserMaster1, and the query gets "IN
                        // (@UserMaster0,@UserMaster1)". Names are passed untrimmed, while the SQL
                        // side trims only the right end of UserName.
                        for (int iUser = 0; iUser < userMasters.Length; iUser++)
                        {
                            userMasterParameters.Add("@UserMaster" + iUser);
                            sqlCommand.Parameters.AddWithValue("@UserMaster" + iUser, userMasters[iUser]);
                        }
                        // The Entity join only requires that the key exists. If the key matches no
                        // entity, no users come back and the three lists stay empty.
                        sqlCommand.CommandText = "SELECT UserName,UserToken,UserPassword,UserPasswordE FROM Entity INNER JOIN [User]  ON RTRIM(UserName) IN (" + string.Join(",", userMasterParameters) + ") WHERE Entity.Entity_Key = @Entity_Key";
                        sqlDataReader = sqlCommand.ExecuteReader();
                        while (sqlDataReader.Read())
                        {
                            string AccountUserName = sqlDataReader.GetValue(0).ToString().Trim();
                            // Skips rows whose UserName is not a mail address, so the lists hold
                            // only users who can be mailed. The user's UserToken goes into
                            // arrDestination at the same index.
                            if (IsValidEmail(AccountUserName))
                            {
                                arrAddress.Add(AccountUserName.ToString().Trim());
                                arrDestination.Add(sqlDataReader.GetValue(1).ToString().Trim());
                                // An empty stored UserPassword gives the user flag "1". That flag
                                // later sends the per-user mail even when the entity is not new.
                                if (String.IsNullOrEmpty(sqlDataReader.GetValue(2).ToString()))
                                {
                                    arrSndCredentialEmailFlag.Add("1");
                                }
                                else
                                {
                                    arrSndCredentialEmailFlag.Add("0");
                                }
                                Email_ = Email_ + sqlDataReader.GetValue(0).ToString().Trim() + ";";
                            }
                        }
                        sqlDataReader.Close();
                        // Subject for registration. The delete branch below replaces it.
                        Email_Notification = "PelvoTor Product Registration: " + AccountEntityID;
                    }
                }
            }
            catch (Exception e)
            {
                // Any database error ends the method here, and nothing is sent.
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(131).ToString() + "] - " + e.Message, 
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                return;
            }

            // Without an entity row there is nothing to report, so no mail is sent.
            if (Name_Entity.ToString().Trim() == "")
            {
                return;
            }

            //Load Configure EMail parameters
            string Message_SUC = string.Empty, Message_WAR = string.Empty;
            string Message_ERR = string.Empty;

            int iLog_Char_Control = Default.String_Occurrence.Count;
            // Subject is static, so once filled it persists into later calls. The mails below use
            // Email_Notification as their subject instead.
            if (string.IsNullOrEmpty(Subject))
            {
                Subject = NotificationSubject;
            }
            try
            {
                string Send_To = Host_MTP;
                string SendMsg = Subject;
                Int32 iTimeOut_Snd = Timeout / 60;
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 8," + DSToolkitBase.LineNumber(152).ToString() + "] - " + e.Message,
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                return;
            }

            try
            {
                // Runs on every call. If parsing fails, the error is logged and sending goes on
                // with whatever CredentialType, Port and Type held when the exception was thrown.
                if (TypeG.Length > 1)
                {
                    CredentialType = Convert.ToInt32(TypeG.Substring(1, 1));
                    Port = Convert.ToInt32(TypeG.Substring(2));
                    Type = Convert.ToInt32(TypeG.Substring(0, 1));
                }
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 9," + DSToolkitBase.LineNumber(172).ToString() + "] - " + e.Message,
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }

            try
            {
                // An invalid sender address throws here. The outer catch at the end logs it, and
                // no mail is sent.
                MailMessage mailMessage = new MailMessage
                {
                    From = new MailAddress(UserName, Send_by_Dispay, new UTF7Encoding(true)),
                    Priority = MailPriority.Normal,
                    IsBodyHtml = false
                };

                if (Type != 0)
                {
                    Type = 1;
                }
                mailMessage.Subject = Email_Notification;
                SmtpClient smtpClient = new SmtpClient(Host_MTP, Port);
                if (CredentialType == (Int32)1)
                {
                    NetworkCredential networkCredential = new NetworkCredential(UserName, UserPassw, "");
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = networkCredential;
                    try
                    {
                        // ServerCertificateValidationCallback is process-wide. Removing this
                        // handler affects every later SSL connection in the process, and removing
                        // a handler that was never added changes nothing.
                        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(Default.SelfSignedForServerHostEasy);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // Outside the SSL branch, EnableSsl keeps its default of false.
                    smtpClient.Credentials = new NetworkCredential(UserName, UserPassw);
                }

                string eMailConectors = string.Empty;

                // Flag values below 1 mean no per-user mails. All three lists are emptied, so the
                // loop below does nothing and the summary gets no credential lines.
                if (Default.gAppFlagNewEntity < 1)
                {
                    arrAddress.Clear();
                    arrDestination.Clear();
                    arrSndCredentialEmailFlag.Clear();
                }

                // A deletion, signalled by flag 3 or by the Delete select control, sets the
                // deleted subject and body and empties the lists so no tokens go out. The summary
                // step replaces this body again later.
                if (Default.gAppFlagNewEntity == 3 || DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.Delete)
                {
                    mailMessage.Body = "The " + Name_Entity + " was successfully deleted." + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip;
                    Email_Notification = "PelvoTor Product Deleted: " + AccountEntityID;
                    mailMessage.Subject = Email_Notification;
                    
                    //Don't send credential files when delete entity 
                    arrAddress.Clear();
                    arrDestination.Clear();
                    arrSndCredentialEmailFlag.Clear();
                }

                // Adds a trailing "0" flag. The loop reads only the first arrAddress.Count
                // entries, so this entry never lines up with an address.
                arrSndCredentialEmailFlag.Add("0");
                string eMailCredentials = string.Empty;

                // Sends one mail per master user. For example, with flag 2 and two users, only the
                // user whose flag is "1" gets a mail, but both users' tokens are still listed in
                // the summary.
                for (int iCol = 0; iCol < arrAddress.Count; iCol++)
                {
                    if (arrAddress[iCol].ToString().Contains("@"))
                    {
                        try
                        {
                            // Clearing To on each pass sends every mail to one user plus the sales
                            // list, and not also to the users handled before.
                            mailMessage.To.Clear();
                            mailMessage.To.Add(arrAddress[iCol].ToString().Trim());
                                
                            #region //Append additional emails to send
                            iLog_Char_Control = Default.String_Occurrence.Count;
                            // Commas become semicolons before splitting, and empty pieces from
                            // trailing separators are skipped. An invalid sales address throws
                            // inside this try, so this user's mail is skipped and logged.
                            List<string> lstOthersEmails = SendEmailToSales.ToString().Trim().Replace(",", ";").Split(';').ToList();
                            foreach (string eMail in lstOthersEmails)
                            {
                                if (eMail.ToString() != "")
                                {
                                    mailMessage.To.Add(eMail.ToString().Trim());
                                }
                            }
                            #endregion

                            // {0} is the user's address, {1} the entity ID, and {2} the user's
                            // token from arrDestination at the same index.
                            mailMessage.Body = string.Format("Congratulations!\r\n\r\n\r\n" +
                                "You've been assigned a new PelvoTor ETL+ entity.\r\n\r\n\r\n" +
                                "1. To maintain your PelvoTor ETL+ data extraction process, you'll need the following product and registration information:\r\n" +
                                "- PelvoTor ETL+ download link: https://kb.pelvotor.example/ds/pelvotor-etl-download-links\r\n" +
                                "- Email: {0}\r\n" +
                                "- Entity ID: {1}\r\n" +
                                "- Token: {2}\r\n\r\n" +
                                "Knowledge base and User Guide: https://kb.pelvotor.example/ds/pelvotor-etl-user-guide\r\n" +
                                "PelvoTor training: https://kb.pelvotor.example/ds/pelvotor-training\r\n" +
                                "For tech support, please email us at support@pelvotor.example\r\n\r\n" +
                                "2. After PelvoTor ETL+ has been deployed, if applicable, you'll receive another email with instructions to log to your PelvoTor Analytics portal. Stay tuned!\r\n\r\n" +
                                "Thank you for your business!\r\n\r\n" +
                                "The PelvoTor Data Geek Team"
                                , arrAddress[iCol].ToString().Trim(), AccountEntityID, arrDestination[iCol]);

                            mailMessage.Body += eMailConectors;

                            // A new entity (flag 1) mails every user. Otherwise only users with
                            // flag "1" are mailed. A send error is logged, and the loop moves on
                            // to the next user.
                            if (Default.gAppFlagNewEntity == 1 || arrSndCredentialEmailFlag[iCol].ToString().Trim() == "1")
                            {
                                try
                                {
                                    smtpClient.Send(mailMessage);
                                }
                                catch (Exception e)
                                {
                                    Default.DSUtilLog("[DS ERROR: Snd2390] - Failed to send Notification email" + arrAddress[iCol].ToString().Trim() + ", the server response was:" + e.Message,
                                        Default.GetExceptionInformation(e),
                                        DSConstantArea.ETLExecutableName,
                                        1, true, false, true, false, 0, 0);
                                }
                            }
                            // Each user with a nonempty token is added to the summary's credential
                            // lines, whether or not that user's own mail was sent.
                            if (arrDestination[iCol].ToString().Trim() != "")
                            {
                                eMailCredentials = eMailCredentials + "- Email: " + arrAddress[iCol].ToString().Trim() + DSConstantArea.gAppCstLineSkip + "- PelvoTor Token: " + arrDestination[iCol].ToString().Trim() + DSConstantArea.gAppCstLineSkip;
                            }

                        }
                        catch (Exception e)
                        {
                            Default.DSUtilLog("[DS ERROR: Snd4616] - Failed to send Notification email" + arrAddress[iCol].ToString().Trim() + ", the server response was:" + e.Message,
                                Default.GetExceptionInformation(e),
                                    DSConstantArea.ETLExecutableName,
                                    1, true, false, true, false, 0, 0);
                        }
                    }
                }
 
                // Clears the recipients so the summary mail starts without any per-user address.
                mailMessage.To.Clear();


                // The entity owner is added only for a new entity or a deletion. For other flags
                // the summary goes only to the sales list.
                if (Default.gAppFlagNewEntity == 1 || DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.Delete)
                {
                    mailMessage.To.Add(Email_NotificationUser.ToString().Trim());
                }

                #region //Append additional emails to send
                iLog_Char_Control = Default.String_Occurrence.Count;
                List<string> lstOthersEmails2 = SendEmailToSales.ToString().Trim().Replace(",", ";").Split(';').ToList();
                foreach (string eMail in lstOthersEmails2)
                {
                    if (eMail.ToString() != "")
                    {
                        mailMessage.To.Add(eMail.ToString().Trim());
                    }
                }
                #endregion

                // Every path below replaces this text.
                mailMessage.Body = "PelvoTor : Message for Resale " + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip +
                    "Your " + Name_Entity + " has been successfully registered!...";

                // With flag 0 the method returns here. No summary mail is sent, and the flag stays
                // at 0.
                if (Default.gAppFlagNewEntity == 0)
                {
                    mailMessage.Body = "The " + Name_Entity + " was successfully upserted." + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip;
                    return;
                }

                // Uses the same deletion test as above. After a deletion the credential lines are
                // empty, because the lists were cleared.
                if (Default.gAppFlagNewEntity == 3 ||
                    DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.Delete)
                {
                    mailMessage.Body = "The " + Name_Entity + " was successfully deleted." + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip;
                }
                else
                {
                    mailMessage.Body = "The " + Name_Entity + " was successfully created." + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip;
                }

                // The summary lists the entity ID, then an address line and a token line for each
                // user collected in the loop, followed by two line skips.
                mailMessage.Body += "- PelvoTor ID: " + AccountEntityID + DSConstantArea.gAppCstLineSkip + eMailCredentials + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip;
                // The flag is reset before sending, so a failed send does not leave the entity
                // marked as new for the next call.
                Default.gAppFlagNewEntity = 0;
                try
                {

                    smtpClient.Send(mailMessage);

                }
                catch (Exception e)
                {
                    Default.DSUtilLog("[DS ERROR: Snd2420] - Failed to send Notification email, the server response was:" + e.Message, 
                        Default.GetExceptionInformation(e),
                        DSConstantArea.ETLExecutableName,
                        1, true, false, true, false, 0, 0);
                }

                mailMessage.To.Clear();
            }
            catch (Exception e)
            {
                // Errors not caught inside land here and are logged. Examples are an invalid
                // sender address, an invalid owner address or an invalid sales address in the
                // summary.
                Default.DSUtilLog("[DS ERROR: ERL 10," + DSToolkitBase.LineNumber(303).ToString() + "] - " + e.Message, 
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName,
                    1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }

        }
        #endregion

        #region Refresh
        ///<summary>
        /// This function 'Refresh'
        ///</summary>
        public static void Refresh()
        {
            // NotificationType 4 or a DSTskbrLGMode above 0 suppresses all refresh mail. The
            // attachment files are then also kept, because the deletion at the end is skipped.
            if (NotificationType == 4 || Default.DSTskbrLGMode > 0)
            {
                return;
            }

            string Email_ = string.Empty, anExec_File = string.Empty;
            string TotalRefreshTime = string.Empty;
            string StatusResult = "Succeeded";

            int iLog_Char_Control = Default.String_Occurrence.Count;

            // LogDetail is examined right after this call.
            RefreshControl.GetLogDetail();

            // Subject is static, so these case-insensitive checks stop repeated refreshes from
            // appending the entity ID and job key again. For example, "Refresh" with ID E01 and
            // job 7 becomes "Refresh - E01 - Job: 7", and the next call leaves it unchanged.
            if (!Subject.ToLower().Contains(Default.vEntity_EntityID.ToLower()))
            {
                Subject = Subject + " - " + Default.vEntity_EntityID;
            }

            if (!Subject.ToLower().Contains((" - Job: " + EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active).ToLower()))
            {
                Subject = Subject + " - Job: " + EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active;
            }

            var _subjectTag = ": Success";

            // Error is checked last, so a log that contains both words gets ": Error". Any
            // substring counts, so "errors" or "no warnings" also triggers a tag.
            if (LogDetail.ToLower().Contains("warning"))
            {
                _subjectTag = ": Warning";
            }

            if (LogDetail.ToLower().Contains("error"))
            {
                _subjectTag = ": Error";
            }
            string mailSubject = Subject + _subjectTag;

            //----------------------------------------------------------------
            //Parameters to BODy
            //----------------------------------------------------------------

            string SendMsg, Starttime, TimeRes, EndTime, LogDetailText = string.Empty;


            try
            {
                // The <Totaltime>, <Starttime>, <Endtime> and <BODY> placeholders are filled
                // further down.
                SendMsg = mailSubject + " - " + NotificationSubject + "\r\n\r\nTotal refresh time: <Totaltime>\r\nStart time:  <Starttime> \r\nFinish time: <Endtime> \r\n\r\nLog Details:\r\n<BODY>\r\n\r\nPelvoTor BI\r\nwww.pelvotor.example";
                Int32 iTimeOut_Snd = Timeout / 60;
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 11," + DSToolkitBase.LineNumber(357).ToString() + "] - " + e.Message,
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName,
                    1, false, DSLog.bDebug_on, true, false, 0, 0);

                return;
            }

            // This wall-clock value is replaced by RefreshControl.StartTime once the try block
            // below reaches that step.
            Starttime = DateTime.Now.ToString();


            // Parses only while Port is 0, which keeps values already set. A parse error ends
            // Refresh without sending and without deleting the attachment files.
            if (Port == 0)
            {
                try
                {
                    if (TypeG.Length > 1)
                    {
                        CredentialType = Convert.ToInt32(TypeG.Substring(1, 1));
                        Port = Convert.ToInt32(TypeG.Substring(2));
                        Type = Convert.ToInt32(TypeG.Substring(0, 1));
                    }
                }
                catch (Exception e)
                {
                    Default.DSUtilLog("[DS ERROR: ERL 12," + DSToolkitBase.LineNumber(383).ToString() + "] - " + e.Message, 
                        Default.GetExceptionInformation(e),
                        DSConstantArea.ETLExecutableName,
                        1, false, DSLog.bDebug_on, true, false, 0, 0);
                    return;
                }
            }

            TimeRes = string.Empty;
            EndTime = string.Empty;
            try
            {
                MailMessage mailMessage = new MailMessage
                {
                    From = new MailAddress(UserName, Send_by_Dispay, new UTF7Encoding(true)),
                    Priority = MailPriority.Normal,
                    IsBodyHtml = false
                };

                if (Type != 0)
                {
                    Type = 1;
                }
                mailMessage.Subject = mailSubject;
                SmtpClient smtpClient = new SmtpClient(Host_MTP, Port);
                // The template set above always contains <BODY>, so the log text becomes the body
                // detail.
                if (SendMsg.Contains("<BODY>"))
                {
                    LogDetailText = LogDetail;
                }

                // The template also holds the subject, so an ": Error" tag or a
                // NotificationSubject that contains "error" marks the status as an error too.
                if (SendMsg.ToUpper().Contains("ERROR") || LogDetailText.ToUpper().Contains("ERROR"))
                {
                    StatusResult = "Error executing process";
                }

                // With NotificationType 1 only failed refreshes are mailed. Returning here also
                // skips the attachment file deletion at the end.
                if (NotificationType == 1 && !StatusResult.ToUpper().Contains("ERROR"))
                {
                    return;
                }

                // Only the Hours, Minutes and Seconds parts are used, so whole days in the span
                // are dropped. For example, 1 h 5 min 9 s formats as "[0001:05:09]", and the "[00"
                // replacement gives "[01:05:09]" before DSUnBracket runs.
                var span = RefreshControl.EndTime.Subtract(RefreshControl.StartTime);
                TimeRes = DSToolkitBase.DSUnBracket(string.Format("[{0:0000}:{1:00}:{2:00}]", span.Hours, span.Minutes, span.Seconds)
                    .Replace("[00", "[")
                    .Replace("000]", "]"), false);

                EndTime = RefreshControl.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                Starttime = RefreshControl.StartTime.ToString("yyyy-MM-dd HH:mm:ss");

                // End and total times are filled in only when the log has a "Total Refresh Time:"
                // line. Otherwise those placeholders are blanked below, and their labels are left
                // with no value.
                if (SendMsg.Contains("<Totaltime>") && LogDetail.Contains("Total Refresh Time:"))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(EndTime))
                        {
                            SendMsg = SendMsg.Replace("<Endtime>", EndTime);
                        }

                        if (!string.IsNullOrEmpty(TimeRes))
                        {
                            SendMsg = SendMsg.Replace("<Totaltime>", TimeRes);
                        }
                    }
                    catch 
                    {

                    }

                }
                // The start time is always filled in. The replacements after it blank any
                // placeholder that is still left.
                SendMsg = SendMsg.Replace("<Starttime>", Starttime);
                SendMsg = SendMsg.Replace("<Starttime>", "");
                SendMsg = SendMsg.Replace("<Endtime>", "");
                SendMsg = SendMsg.Replace("<Totaltime>", "");
                if (SendMsg.Contains("<BODY>"))
                {
                    SendMsg = SendMsg.Replace("<BODY>", LogDetailText);
                }
                else
                {
                    SendMsg = SendMsg + System.Environment.NewLine + LogDetailText;
                }
                SendMsg = SendMsg.Replace("<STATUS>", "");

                Attachment mailAttFileSUC = null;
                Attachment mailAttFileWAR = null;

                mailMessage.Body = SendMsg;
                // Same credential rule as Register, but the certificate callback is not touched
                // here.
                if (CredentialType == (Int32)1)
                {
                    NetworkCredential networkCredential = new NetworkCredential(UserName, UserPassw, "");
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = networkCredential;
                }
                else
                {
                    smtpClient.Credentials = new NetworkCredential(UserName, UserPassw);
                }

                // An invalid notification address throws into the empty catch. That address and
                // the ones after it are dropped silently, and the send still happens.
                try
                {
                    iLog_Char_Control = Default.String_Occurrence.Count;
                    List<string> lstSendEmails = Email_List_Notification.ToString().Trim().Replace(",", ";").Split(';').ToList();
                    foreach (string eMail in lstSendEmails)
                    {
                        if (eMail.ToString() != "")
                        {
                            mailMessage.To.Add(eMail.ToString().Trim());
                        }
                    }
                }
                catch (Exception)
                {
                }

                iLog_Char_Control = Default.String_Occurrence.Count;
                // This list has no catch of its own. An invalid address here goes to the outer
                // catch, and nothing is sent.
                List<string> lstAlwaysSendEmails = AlwaysSendToEmail.ToString().Trim().Replace(",", ";").Split(';').ToList();
                foreach (string eMail in lstAlwaysSendEmails)
                {
                    if (eMail.ToString() != "")
                    {
                        mailMessage.To.Add(eMail.ToString().Trim());
                    }
                }


                try
                {
                    // Any send failure is logged with the same fixed text, whatever the exception
                    // was.
                    smtpClient.Send(mailMessage);
                }
                catch (Exception)
                {
                    Default.DSlogNow("[DS ERROR: Snd2800] - Failed to send Notification email, the server response was: Concurrent connections limit exceeded.", DSLog.bDebug_on);
                }


                if (mailMessage.Attachments.Count > 0)
                {
                    try
                    {
                        mailAttFileSUC.Dispose();
                    }
                    catch
                    {

                    }

                    try
                    {
                        mailAttFileWAR.Dispose();
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception e)
            {
                Default.DSlogNow("[DS ERROR: ERL 14," + DSToolkitBase.LineNumber(494).ToString() + "] - " + e.Message, DSLog.bDebug_on);
            }

            try
            {
                // Reached after a successful send, a failed send, or an error caught above. Only
                // the early returns skip this deletion.
                if (System.IO.File.Exists(Default.FileNmAttSHT))
                {
                    System.IO.File.Delete(Default.FileNmAttSHT);
                }

                if (System.IO.File.Exists(Default.FileNmAttSCS))
                {
                    System.IO.File.Delete(Default.FileNmAttSCS);
                }
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 15," + DSToolkitBase.LineNumber(503).ToString() + "] - " + e.Message,
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName,
                    1, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
            }
        }
        #endregion

       
        #region InvasionAlert
        ///<summary>
        /// This function 'InvasionAlert'
        ///</summary>
        public static void InvasionAlert(this string sEntity_Key, AlertType dssendtype, string sComments)
        {
            Default.gAppFlagSndReg = false;
            string Name_Entity = string.Empty, Name_Master = string.Empty, Email_NotificationUser = string.Empty;
            string Email_Notification = string.Empty, Email_ = string.Empty, gAppLogMessageInfo = string.Empty;            
            string AccountEmail = string.Empty, Tag1 = string.Empty, Tag2 = string.Empty, Tag3 = string.Empty, Tag4 = string.Empty, StatementDate = string.Empty, SourceSystem = string.Empty;
            // AccountEntityID is always empty at this point, so the check further down takes the
            // selected entity ID whenever one is set.
            string AccountEntityID = string.Empty;

            string anExec_File = string.Empty;

            //Load Configure EMail parameters
            string Message_SUC = string.Empty, Message_WAR = string.Empty;
            string Message_ERR = string.Empty;
            int iLog_Char_Control = Default.String_Occurrence.Count;

            //Load Email Address
            if (string.IsNullOrEmpty(Subject))
            {
                Subject = NotificationSubject;
            }

            Int32 iTimeOut_Snd;
            try
            {
                iTimeOut_Snd = Timeout / 60;
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 8," + DSToolkitBase.LineNumber(531).ToString() + "] - " + e.Message,
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName,
                    1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                return;
            }

            // Turns on debug logging for the whole process before the alert is built. This method
            // does not turn it off again.
            DSLog.bDebug_on = true;
            // Parses only while Port is 0. A parse error is logged, and the alert is still
            // attempted with the current values.
            if (Port == 0)
            {
                try
                {
                    if (TypeG.Length > 1)
                    {
                        CredentialType = Convert.ToInt32(TypeG.Substring(1, 1));
                        Port = Convert.ToInt32(TypeG.Substring(2));
                        Type = Convert.ToInt32(TypeG.Substring(0, 1));
                    }
                }
                catch (Exception e)
                {
                    Default.DSUtilLog("[DS ERROR: ERL 9," + DSToolkitBase.LineNumber(554).ToString() + "] - " + e.Message, 
                        Default.GetExceptionInformation(e),
                        DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                }
            }

            string AccountEntityID2 = DSConstantArea.EnvrmDomnNam + "/" + Default.gAppEnv_DeviceUserName;

            string AccountEmail3 = String.Empty;
            string UserNameLogged = DSSecurity.User_UserName;
            try
            {
                if (string.IsNullOrEmpty(AccountEntityID) && !string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Id))
                {
                    AccountEntityID = DSSecurity.User_Select_Entity_Id;
                }

                if (string.IsNullOrEmpty(UserNameLogged))
                {
                    UserNameLogged = "Undefined";
                }

                // These fallbacks write "Undefined" into shared static fields. Later code anywhere
                // in the process then sees that text instead of an empty value.
                if (string.IsNullOrEmpty(Default.vMetaData_ServerName))
                {
                    Default.vMetaData_ServerName = "Undefined";
                }

                if (string.IsNullOrEmpty(DSDataWarehouse.DBName))
                {
                    DSDataWarehouse.DBName = "Undefined";
                }

                if (string.IsNullOrEmpty(AccountEntityID))
                {
                    AccountEntityID = "Undefined";
                    AccountEntityID2 = DSConstantArea.EnvrmDomnNam + "\\" + Default.gAppEnv_DeviceUserName;

                }
                else
                {
                    AccountEntityID2 = AccountEntityID;
                }

                // Each branch puts a type label and a line skip in front of sComments and wraps
                // the original text in single quotes. For example, "abc" with SQL_Injection
                // becomes "SQL Injection code:", a line skip, then "'abc'".
                if (dssendtype == AlertType.SQL_Injection)
                {
                    AccountEmail3 = "SQL Injection";
                    sComments = AccountEmail3 + " code:" + DSConstantArea.gAppCstLineSkip + "'" + sComments +"'";
                }
                else if (dssendtype == AlertType.Invalid_Argument)
                {
                    AccountEmail3 = "Invalid Argument";
                    sComments = AccountEmail3 + " code:" + DSConstantArea.gAppCstLineSkip + "'" + sComments + "'";

                }
                else
                {
                    AccountEmail3 = "Undefined Argument";
                    sComments = AccountEmail3 + " code:" + DSConstantArea.gAppCstLineSkip + "'" + sComments + "'";
                }
            }
            catch
            {
            }

            String CurrentIPEntity = String.Empty;
            try
            {
                // A lookup failure is logged and shown in a modal message box, which blocks until
                // it is closed. The alert then goes out with an empty IP.
                CurrentIPEntity = EvveRo.CustomControls.DSCIpHelper.GetValidPublicIP();
            }
            catch(Exception e)
            {
                Default.DSlogNow("[DS ERROR: 1003] - " + e.Message.ToString(), DSLog.bDebug_on);
                MessageBox.Show("[DS ERROR: 1003] - " + e.Message.ToString());
            }

            try
            {
                MailMessage mailMessage = new MailMessage
                {
                    From = new MailAddress(UserName, Send_by_Dispay, new UTF7Encoding(true)),
                    Priority = MailPriority.Normal,
                    IsBodyHtml = false
                };

                if (Type != 0)
                {
                    Type = 1;
                }
                mailMessage.Subject = "ETL+ SECURITY BREACH ATTEMPT:" + AccountEntityID2;
                SmtpClient smtpClient = new SmtpClient(Host_MTP, Port);
                if (CredentialType == (Int32)1)
                {
                    NetworkCredential networkCredential = new NetworkCredential(UserName, UserPassw, "");
                    smtpClient.EnableSsl = true;
                    smtpClient.Credentials = networkCredential;
                    try
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(Default.SelfSignedForServerHostEasy);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    smtpClient.Credentials = new NetworkCredential(UserName, UserPassw);
                }


                // Gathers the environment details. Each later step has its own try, so a failing
                // lookup drops only its own part of the text.
                string eMailConectors = "Domain Name:" + DSConstantArea.EnvrmDomnNam + ", Machine Name:" + DSToolkitBase.DSQuotMarks(Environment.MachineName) + ", User Name:" + DSToolkitBase.DSQuotMarks(Environment.UserName) +
                    "\r\n\r\nDevice :" + DSConstantArea.gAppCstLineSkip;

                try
                {
                    eMailConectors += string.Format(
                        "   Kernel .Net Framework {0}, Version ETL {1}, Platform {2}-bit.{3}",
                        Default.GetRunningFrameworkVersion(),
                        Default.gAppCnstETLVersion, DSConstantArea.EnvrmPltfmBits, DSConstantArea.gAppCstLineSkip);
                }
                catch
                {

                }

                try
                {
                    System.Version os_version = Environment.OSVersion.Version;
                    eMailConectors += string.Format("   OS Version:{0}({1}.{2}.{3})\r\n              {4}, Installed Culture:{5}{6}", Environment.OSVersion, os_version.Major, os_version.Minor, os_version.Build, Environment.SystemDirectory, System.Globalization.CultureInfo.InstalledUICulture.NativeName, DSConstantArea.gAppCstLineSkip);

                }
                catch
                {

                }

                try
                {

                    eMailConectors = eMailConectors + "   Processor ID:" + DSConstantArea.EnvrmIdPrcss + ", PID:" + DSConstantArea.EnvrmProcessID + DSConstantArea.gAppCstLineSkip;
                }
                catch
                {

                }


                try
                {
                    // Recipients come only from SendEmailToTech. An invalid address or a send
                    // error is logged as a failed notification.
                    mailMessage.To.Clear();
                    iLog_Char_Control = Default.String_Occurrence.Count;
                    List<string> lstSendEmails = SendEmailToTech.ToString().Trim().Replace(",", ";").Split(';').ToList();
                    foreach (string eMail in lstSendEmails)
                    {
                        if (eMail.ToString() != "")
                        {
                            mailMessage.To.Add(eMail.ToString().Trim());
                        }
                    }

                    // The Data Warehouse line is fixed text. The Metadata line joins the server
                    // name and the database name, either of which may be "Undefined" from the
                    // fallbacks above.
                    mailMessage.Body = "SECURITY BREACH ATTEMPT!\r\n\r\n" +
                        "Type:" + AccountEmail3 + " \r\n" +
                        "Public IP:" + CurrentIPEntity + "\r\n" +
                        "Entity:" + AccountEntityID + "\r\n" +
                        "ETL User:" + UserNameLogged + "\r\n\r\n" +
                        "Data Warehouse:Undefined\r\n" +
                        "Metadata:" + Default.vMetaData_ServerName + "." + DSDataWarehouse.DBName + "\r\n" +

                        eMailConectors + "\r\n" +

                        sComments;

                    smtpClient.Send(mailMessage);

                }
                catch (Exception e)
                {
                    Default.DSUtilLog("[DS ERROR: Snd2420] - Failed to send Notification email, the server response was:" + e.Message, 
                        Default.GetExceptionInformation(e), 
                        DSConstantArea.ETLExecutableName,
                        1, true, false, true, false, 0, 0);
                }

                mailMessage.To.Clear();
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL 10," + DSToolkitBase.LineNumber(669).ToString() + "] - " + e.Message, 
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName,
                    1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }
        }
        #endregion

        #region Dispatch - This function is original from Forgot my password
        ///<summary>
        /// This function 'Send'
        ///</summary>
        public static void Send(string UserName, string EmailNotificationSubject, string UserPassword, string mailBody)
        {
            // Sends an HTML mail to one address. The UserName parameter is the recipient, and the
            // sender is the static DSMail.UserName. SSL is always on, and the port is parsed from
            // TypeG, or taken from Port once TypeG has been cleared. Any failure shows a message box and nothing is
            // logged.
            try
            {
                // IsBodyHtml is true, so the caller's mailBody is sent as HTML exactly as given.
                MailMessage mailMessage = new MailMessage
                {
                    From = new MailAddress(DSMail.UserName, Send_by_Dispay, new UTF7Encoding(true)),
                    Priority = MailPriority.Normal,
                    IsBodyHtml = true
                };
                mailMessage.Subject = EmailNotificationSubject;
                mailMessage.Body = mailBody;
                // An invalid recipient throws here and ends in the same message box as a failed
                // send.
                mailMessage.To.Add(UserName);
                SmtpClient smtpClient = new SmtpClient(Host_MTP, TypeG.Length > 1 ? Convert.ToInt32(TypeG.Substring(2)) : Port);
                NetworkCredential networkCredential = new NetworkCredential(DSMail.UserName, UserPassw, "");
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = networkCredential;

                smtpClient.Send(mailMessage);
               
            }
            catch
            {
                //no sender, no email engine
                MessageBox.Show("Sorry, an error occurred when trying to send an email. Contact the PelvoTor Support Team.", "Forgot password?", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        #endregion

        #region LoadCredentialMail
        ///<summary>
        /// This function 'LoadCredentialMail'
        ///</summary>
        public static void LoadCredentialMail()
        {
            try
            {
                // On a first open failure, this sets ConnectionFailure, records the message, logs
                // it and calls Default.ETLExit(0, 53). When the flag was already set, execution
                // continues, the query fails, and its catch falls back to configuration.
                using (SqlConnection myConnection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    SqlCommand sqlCommand;
                    try
                    {
                        myConnection.Open();
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception e)
                    {
                        if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure == false)
                        {
                            DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                            RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + ";\r\n\t\t\t\t\t\t\t" + e.Message, false, Default.GetExceptionInformation(e));

                            Default.DSUtilLog(RefreshControl.ComandResult + " [Load#1]", 
                                Default.GetExceptionInformation(e),
                                DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            Default.ETLExit(0, 53);
                        }
                    }

                    //read email credentials
                    sqlCommand = new SqlCommand("", myConnection)
                    {
                        CommandTimeout = DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                    };

                    try
                    {
                        // TOP 1 with Mail_Key descending picks the newest row for this entity or
                        // for the shared key 0. For example, entity row 5 beats shared row 3, but
                        // shared row 3 beats entity row 2.
                        sqlCommand.CommandText = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            SELECT TOP 1 [Mail_Key]
                                  ,[Entity_Key]
                                  ,[Host_Name]
                                  ,[Type]
                                  ,[CredentialType]
                                  ,[Port]
	                              ,[User_Name]
                                  ,[UserPassword]
                                  ,[UserPasswordE]
                                  ,[AlwaysSendToEmail]
                                  ,[UpdatedAt]
                                  ,[CreatedAt]
                                  ,[AlwaysSendToEmail]
                                  ,[SendEmailToSales]
                                  ,[SendEmailToTech]
                              FROM [EMail]
                              Where (Entity_Key = 0 or Entity_Key = @Entity_Key) order by Mail_Key Desc";
                        sqlCommand.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);

                        SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                        while (sqlDataReader.Read())
                        {
                            // Clearing TypeG stops the later TypeG parsing here and in Register,
                            // Refresh, InvasionAlert and Send. The table's Type, CredentialType
                            // and Port therefore stay in force.
                            TypeG = "";
                            Host_MTP = sqlDataReader["Host_Name"].ToString().Trim();
                            UserName = sqlDataReader["User_Name"].ToString().Trim();
                            UserPassw = sqlDataReader["UserPassword"].ToString().Trim();

                            // An empty or non-numeric column throws FormatException. The catch
                            // then reloads host, user and password from configuration, overwriting
                            // the values already read from this row. The recipient lists keep
                            // whatever they held before.
                            Type = Convert.ToInt32(sqlDataReader["Type"].ToString().Trim());
                            CredentialType = Convert.ToInt32(sqlDataReader["CredentialType"].ToString().Trim());
                            Port = Convert.ToInt32(sqlDataReader["Port"].ToString().Trim());

                            AlwaysSendToEmail = sqlDataReader["AlwaysSendToEmail"].ToString().Trim();
                            SendEmailToSales = sqlDataReader["SendEmailToSales"].ToString().Trim();

                            // The field is reassigned from the row first, so the monitoring
                            // address appears only once per load.
                            SendEmailToTech = sqlDataReader["SendEmailToTech"].ToString().Trim();
                                
                            //add general email
                            SendEmailToTech += ";monitor@pelvotor.example";
                            // Only the first row is used. When there is no row, the static values
                            // stay as they were, and TypeG is parsed below.
                            break;
                        }

                    }
                    catch (Exception)
                    {
                        TypeG = RENBELIXCrypto.ReadSection("MailType");
                        Host_MTP = RENBELIXCrypto.ReadSection("MailHost");
                        UserName = RENBELIXCrypto.ReadSection("MailUsrName");
                        UserPassw = RENBELIXCrypto.ReadSection("MailUsrPass");

                        if (TypeG.Length > 1)
                        {
                            Type = Convert.ToInt32(TypeG.Substring(0, 1));
                            CredentialType = Convert.ToInt32(TypeG.Substring(1, 1));
                            Port = Convert.ToInt32(TypeG.Substring(2));
                        }
                    }
                }

                // After a row has been read, TypeG is empty and this step is skipped. With no row,
                // TypeG from configuration or from an earlier load is parsed here.
                if (TypeG.Length > 1)
                {
                    Type = Convert.ToInt32(TypeG.Substring(0, 1));
                    CredentialType = Convert.ToInt32(TypeG.Substring(1, 1));
                    Port = Convert.ToInt32(TypeG.Substring(2));
                }
            }
            catch (Exception e)
            {
                // Catches parse errors from the fallback and from the final parse. The settings
                // keep whatever values were assigned before the exception.
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(800).ToString() + "] - " + e.Message, 
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }

        }
        #endregion

        #endregion

    }
    #endregion
}
