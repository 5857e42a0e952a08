using System;
using System.Data;
using System.Web;
using System.Web.Mail;
using System.Web.Security;
using System.Diagnostics;

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Linq;
using DnsClient;
using DnsClient.Protocol;
namespace LizardFunctions
{
    /// <summary>
    /// This class is used to send an email message.
    /// </summary>
    /// <example>LizardMail.SendMessage(...)</example>
    public class LizardMail
    {
        /// <summary>
        /// Reply codes the SMTP dialogue in ValidEmail expects. Check_Response compares them with
        /// the first three characters of the server's reply.
        /// </summary>
        private enum SMTPResponse : int
        {
            CONNECT_SUCCESS = 220,
            GENERIC_SUCCESS = 250,
            DATA_SUCCESS = 354,
            QUIT_SUCCESS = 221
        }
        #region declaration
        /// <summary>
        /// These settings belong to the calling thread, so sends from other threads (other web
        /// requests) never see them. An overload that does not set a field sends with whatever an
        /// earlier call on the same thread left there.
        /// </summary>
        [ThreadStatic] static string smtpUser;
        [ThreadStatic] static int smtpPort;
        [ThreadStatic] static string smtpPassword;
        [ThreadStatic] static int smtp_cdoBasic;
        [ThreadStatic] static int smtp_cdoSendUsingPort;
        [ThreadStatic] static string SmtpServer;
        /// <summary>
        /// The attachment path holds for one send only: doSendMessage resets it to null.
        /// </summary>
        [ThreadStatic] static string smtp_Attachments;
        /// <summary>
        /// SmtpMail.SmtpServer is shared by the whole process, so it is set and used under this
        /// lock.
        /// </summary>
        static readonly object sendLock = new object();

        #endregion

        #region senders
        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="cdoBasic">Anonymous (0), Basic (1) or NTLM (2) authentication</param>
        /// <param name="cdoSendUsingPort">Use the sendmail service (1) or SMTP (2) to send message</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            int cdoBasic,    //http://schemas.microsoft.com/cdo/configuration/smtpauthenticate
            int cdoSendUsingPort, //http://schemas.microsoft.com/cdo/configuration/sendusing
            bool isHtml
            )

        {
            // Store the settings before the call, because doSendMessage reads only the static
            // fields and never this method's parameters.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = cdoBasic;
            smtp_cdoSendUsingPort = cdoSendUsingPort;

            // Returns false without sending if the from, to or subject value or the server is null
            // or empty. Send failures are also caught and reported as false.
            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="cdoBasic">Anonymous (0), Basic (1) or NTLM (2) authentication</param>
        /// <param name="cdoSendUsingPort">Use the sendmail service (1) or SMTP (2) to send message</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            int cdoBasic,    //http://schemas.microsoft.com/cdo/configuration/smtpauthenticate
            int cdoSendUsingPort, //http://schemas.microsoft.com/cdo/configuration/sendusing
            bool isHtml
            )

        {
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = cdoBasic;
            smtp_cdoSendUsingPort = cdoSendUsingPort;
            // The path is attached to this send only.
            smtp_Attachments = strAttachments;

            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  Overload 
        /// that uses defaults for cdoBasic and cdoSendUsingPort.  < br />This overload should be used by
        /// SMTP servers and those authenticating with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            bool isHtml
            )

        {
            // Credentials are stored here and stay in effect for the overloads that take no
            // server either.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;

            //by default use these values when using SMTP to send message
            smtp_cdoBasic = 1;
            // Fixed values 1 and 2 go into the smtpauthenticate and sendusing fields, per the
            // parameter notes of the fuller overload.
            smtp_cdoSendUsingPort = 2;

            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  Overload 
        /// that uses defaults for cdoBasic and cdoSendUsingPort.  < br />This overload should be used by
        /// SMTP servers and those authenticating with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            bool isHtml
            )

        {
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = 1;
            smtp_cdoSendUsingPort = 2;
            smtp_Attachments = strAttachments;

            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text.  This overload should be used by
        /// SMTP servers that do not authenticate with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strSmtpServer,
            bool isHtml
            )
        {

            // The server is replaced and the login dropped: with smtpUser null, doSendMessage
            // adds no login, port or mode fields.
            SmtpServer = strSmtpServer;
            smtpUser = null;

            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  
        /// This overload should be used by
        /// SMTP servers that do not authenticate with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strSmtpServer,
            bool isHtml
            )
        {

            // The server and attachment are replaced here, and any earlier login is dropped.
            SmtpServer = strSmtpServer;
            smtpUser = null;
            smtp_Attachments = strAttachments;

            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }
        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text.  This overload uses the SMTP server
        /// set by an earlier call on the same thread.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            bool isHtml
            )
        {
            // Relies completely on the thread's settings. If no server was ever set, doSendMessage
            // sees an empty SmtpServer and returns false without sending.
            return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                strMessage,
                isHtml);
        }

        /// <summary>
        /// This overload uses System.Net.Mail rather than System.Web.Mail. It ignores the static
        /// settings and always wraps the body at 50. Failures are not caught, so they reach the
        /// caller as exceptions; the return value is true whenever Send completes.
        /// </summary>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string mailServer, string UserName, string Password,
            bool isHtml, bool SSL)
        {
            // System.Net.Mail address collections take comma-separated lists, so semicolon
            // delimiters are converted first. A null CC or BCC throws here, before the empty
            // checks below.
            string strBCC_comma = strBCC.Replace(";", ",");
            string strCC_comma = strCC.Replace(";", ",");
            // Wrapping turns every line break into a space and ends each line with CRLF. The same
            // call is made whether or not the body is HTML.
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage(strMailFrom, strMailTo, strMailSubject, Wrap(strMessage, 50));

            // An empty string added to an address collection would throw, so empty lists are
            // skipped.
            if (!(strBCC == ""))
            {
                msg.Bcc.Add(strBCC_comma);
            }
            if (!(strCC == ""))
            {
                msg.CC.Add(strCC_comma);
            }
            msg.IsBodyHtml =  isHtml;
            // No port is set, so SmtpClient keeps its default port.
            System.Net.Mail.SmtpClient sMTP = new System.Net.Mail.SmtpClient();
            sMTP.Host = mailServer;
            sMTP.EnableSsl = SSL;
            // Credentials are always attached, even when UserName and Password are empty.
            sMTP.Credentials = new System.Net.NetworkCredential(UserName, Password);
            try
            {
                sMTP.Send(msg);
            }
            finally
            {
                // The message and the client are released whether or not Send succeeds.
                msg.Dispose();
                sMTP.Dispose();
            }

            return true;
        }
        #region Wrap versions
        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="cdoBasic">Anonymous (0), Basic (1) or NTLM (2) authentication</param>
        /// <param name="cdoSendUsingPort">Use the sendmail service (1) or SMTP (2) to send message</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            int cdoBasic,    //http://schemas.microsoft.com/cdo/configuration/smtpauthenticate
            int cdoSendUsingPort, //http://schemas.microsoft.com/cdo/configuration/sendusing
            bool isHtml, bool WrapText
            )

        {
            // Same as the non-wrapping overload, except that WrapText chooses whether the body
            // goes through Wrap at 50 characters.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = cdoBasic;
            smtp_cdoSendUsingPort = cdoSendUsingPort;
            if (WrapText)
            {
                // Wrap is applied before doSendMessage's checks, so a null body throws inside
                // Wrap. That happens outside doSendMessage's try block and reaches the caller.
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="cdoBasic">Anonymous (0), Basic (1) or NTLM (2) authentication</param>
        /// <param name="cdoSendUsingPort">Use the sendmail service (1) or SMTP (2) to send message</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            int cdoBasic,    //http://schemas.microsoft.com/cdo/configuration/smtpauthenticate
            int cdoSendUsingPort, //http://schemas.microsoft.com/cdo/configuration/sendusing
            bool isHtml, bool WrapText
            )

        {
            // Stores everything, including the attachment, before the body is wrapped or sent.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = cdoBasic;
            smtp_cdoSendUsingPort = cdoSendUsingPort;
            smtp_Attachments = strAttachments;
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  Overload 
        /// that uses defaults for cdoBasic and cdoSendUsingPort.  < br />This overload should be used by
        /// SMTP servers and those authenticating with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            bool isHtml, bool WrapText
            )

        {
            // Credentials persist for the overloads that take no server.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;

            //by default use these values when using SMTP to send message
            smtp_cdoBasic = 1;
            // Same defaults as the non-wrapping overload: smtpauthenticate 1, sendusing 2.
            smtp_cdoSendUsingPort = 2;
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  Overload 
        /// that uses defaults for cdoBasic and cdoSendUsingPort.  < br />This overload should be used by
        /// SMTP servers and those authenticating with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strUserName">Email username for credentials</param>
        /// <param name="strPassword">Email password for credentials</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="Port">SMTP port (usually 25)</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strUserName,
            string strPassword,
            string strSmtpServer,
            int Port,
            bool isHtml, bool WrapText
            )

        {
            // Same defaults as above, plus an attachment for this send.
            smtpUser = strUserName;
            smtpPassword = strPassword;
            smtpPort = Port;
            SmtpServer = strSmtpServer;
            smtp_cdoBasic = 1;
            smtp_cdoSendUsingPort = 2;
            smtp_Attachments = strAttachments;
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text.  This overload should be used by
        /// SMTP servers that do not authenticate with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strSmtpServer,
            bool isHtml, bool WrapText
            )
        {

            // Only the server is updated, and any earlier login is dropped.
            SmtpServer = strSmtpServer;
            smtpUser = null;
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }

        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text and file path to attachments.  
        /// This overload should be used by
        /// SMTP servers that do not authenticate with SMTP.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="strAttachments">File path to desired attachment</param>
        /// <param name="strSmtpServer">SMTP server for outgoing mail</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessageWithFile(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            string strAttachments,
            string strSmtpServer,
            bool isHtml, bool WrapText
            )
        {

            // The server and attachment are updated, and any earlier login is dropped.
            SmtpServer = strSmtpServer;
            smtpUser = null;
            smtp_Attachments = strAttachments;
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }
        /// <summary>
        /// Sends a message using the Web.Mail object... can set rich text.  This overload uses the SMTP server
        /// set by an earlier call on the same thread.
        /// </summary>
        /// <param name="strMailFrom">Senders email address</param>
        /// <param name="strMailTo">Delimited list of recipients</param>
        /// <param name="strCC">Delimited list of CC recipients</param>
        /// <param name="strBCC">Delimited list of BCC recipients</param>
        /// <param name="strMailSubject">Message subject</param>
        /// <param name="strMessage">Message body</param>
        /// <param name="isHtml">If the message is rich text</param>
        /// <returns>If message was sent or failed.</returns>
        public static bool SendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            bool isHtml, bool WrapText
            )
        {
            // Relies completely on the settings left by an earlier call on this thread.
            if (WrapText)
            {
                return doSendMessage(
                strMailFrom,
                strMailTo,
                strCC,
                strBCC,
                strMailSubject,
                Wrap(strMessage, 50),
                isHtml);
            }
            else
            {
                return doSendMessage(
                    strMailFrom,
                    strMailTo,
                    strCC,
                    strBCC,
                    strMailSubject,
                    strMessage,
                    isHtml);
            }
        }
        #endregion

        #endregion
        #region static methods
        /// <summary>
        /// This is the shared sender behind every System.Web.Mail overload. It reads the server,
        /// credentials and attachment from the thread's fields. It returns true only after
        /// SmtpMail.Send completes.
        /// </summary>
        private static bool doSendMessage(
            string strMailFrom,
            string strMailTo,
            string strCC,
            string strBCC,
            string strMailSubject,
            string strMessage,
            bool isHtml
            )
        {
            // Stays false when a required value is missing or any step throws, so callers see one
            // result for both cases.
            bool result = false;
            try
            {

                // From, to, subject and server are required. CC, BCC and body may be null or
                // empty.
                if (
                    strMailFrom != null && strMailFrom != String.Empty &&
                    strMailTo != null && strMailTo != String.Empty &&
                    strMailSubject != null && strMailSubject != String.Empty &&
                    SmtpServer != null && SmtpServer != String.Empty
                    )
                {
                    // send message!
                    MailMessage objMessage = new MailMessage();
                    objMessage.From = strMailFrom;
                    objMessage.To = strMailTo;
                    objMessage.Cc = strCC;
                    objMessage.Bcc = strBCC;
                    objMessage.Subject = strMailSubject;
                    if (isHtml)
                    {
                        objMessage.BodyFormat = MailFormat.Html;
                    }
                    else
                    {
                        objMessage.BodyFormat = MailFormat.Text;
                    }
                    objMessage.Body = strMessage;
                    // The login fields are added only while the last overload called on this
                    // thread stored a user; the overloads without credentials reset it to null.
                    if (smtpUser != null)
                    {
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", smtpUser);
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", SmtpServer);
                        // smtpPort, sendusing and smtpauthenticate are taken as last stored. If no
                        // overload ever set them, they are 0.
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", smtpPort);
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", smtp_cdoSendUsingPort);
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", smtp_cdoBasic);
                        objMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", smtpPassword);
                    }

                    // The path set by the overload that called this is attached. The file is read
                    // when the attachment is built, so a path that cannot be read throws here and
                    // the method returns false.
                    if (smtp_Attachments != null)
                    {
                        MailAttachment attachment = new MailAttachment(smtp_Attachments, MailEncoding.Base64);
                        objMessage.Attachments.Add(attachment);
                    }
                    // SmtpMail.SmtpServer is static on the framework side, so it is set on every
                    // send, under the lock, together with the send that uses it.
                    lock (sendLock)
                    {
                        SmtpMail.SmtpServer = SmtpServer;
                        SmtpMail.Send(objMessage);
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace are joined with no separator. For an inner exception,
                // only its stack trace is included.
                ErrorHandler(ex.Message
                    + ex.StackTrace
                    + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
            // An attachment goes with one send only.
            smtp_Attachments = null;
            return result;
        }

        /// <summary>
        /// Writes the text to the Application event log under the source "LizardMail", which is
        /// registered on first use. Every exception is swallowed, and the method always returns
        /// true, so logging can never break a send.
        /// </summary>
        private static bool ErrorHandler(string strMessage)
        {
            bool blnReturnResult = true;
            try
            {
                if (!EventLog.SourceExists("LizardMail"))
                {
                    EventLog.CreateEventSource("LizardMail", "Application", ".");
                }
                EventLog ELog = new EventLog();
                ELog.Source = "LizardMail";
                // DateTime.Now is formatted with the current culture.
                strMessage = "Time " + System.DateTime.Now + " Error Message: " + strMessage;
                ELog.WriteEntry(strMessage, EventLogEntryType.Error);
                ELog.Close();
                ELog.Dispose();
            }
            catch
            {
               
            }
            return blnReturnResult;
        }
        /// <summary>
        /// Collapses the text into words and rejoins them into CRLF-terminated lines. Each time a
        /// word is added, the running count plus that word and one space must stay below maxLength.
        /// HTML tags are copied whole and are not counted. All original line breaks and tabs become
        /// spaces. A null text throws, and a maxLength of 0 throws at the ArrayList capacity.
        /// </summary>
        public static string Wrap(string text, int maxLength)
        {
            text = text.Replace("\n", " ");
            text = text.Replace("\r", " ");
            text = text.Replace("\t", " ");
            // Lines break only at spaces, so "1,234", "a;b" or "x>5" stay as they are.
            text = text.Replace("<br>", "<br> ");
            // Only one pass is made, so runs of three or more spaces still leave empty words. The
            // length check below skips them.
            text = text.Replace("  ", " ");
            string[] words = text.Split(' ');

            int j;

            int currentLineLength = 0;


            // The capacity is only an estimate. For example, 120 characters at 50 gives 2.
            ArrayList lineArray = new ArrayList(text.Length / maxLength);
            string line = "";

            // Set by a word that starts with '<'. It stays set through later words until one
            // contains '>', so attribute words inside a tag stay on the current line.
            bool blnHtmlMarker = false;

            foreach (string word in words)
            {
                if (word.Length > 0)
                {
                    // Word.Length > 0 has already been checked, so Substring(0, 1) is safe here.
                    if (word.Substring(0, 1) == "<")
                    {
                        blnHtmlMarker = true;
                    }

                    if (blnHtmlMarker)
                    {
                        // Word is within brackets...

                        if (line.EndsWith("."))
                        {
                            // Joined with no space when the line ends in '.'.
                            line += word;
                        }
                        else
                        {
                            // Tag words are added with no length check and do not add to
                            // currentLineLength. A long tag can therefore make a line exceed
                            // maxLength.
                            line = line + " " + word;
                        }

                        // Enable word-wrapping if this word is the end of the Html tag
                        if (word.IndexOf(">") > -1)
                        {
                            // Text after the tag's end in the same word was appended above.
                            // Counting resumes with the next word.
                            blnHtmlMarker = false;
                        }
                    }
                    else
                    {
                        // Word is not within brackets

                        if (currentLineLength + word.Length + 1 < maxLength)
                        {
                            // If word fits within MaxLineLength...
                            line = line + " " + word;
                            // One character is counted for the leading space. Lines built this way
                            // begin with a space, for example " Hello world".
                            currentLineLength += (word.Length + 1);
                        }
                        else
                        {
                            // Word did not fit within MaxLineLength...
                            // So we add the current line to the ArrayList
                            // and set up for the next line
                            lineArray.Add(line);
                            // A word longer than maxLength still starts a line of its own and is
                            // never split. The previous line is added even when it is empty, which
                            // happens if the first word is already too long.
                            line = word;
                            // A line started here has no leading space, so its count has no extra
                            // 1.
                            currentLineLength = word.Length;
                        }
                    }
                }
            } // next word...

            // We still have data within the sb object
            // We need to add it...
            if (line != "")
            {
                // The last partial line would be lost without this. Empty input gives no lines, so
                // the result is an empty string.
                lineArray.Add(line);
            }

            string[] returnStringArray = new string[lineArray.Count];
            lineArray.CopyTo(returnStringArray, 0);

            // Every line, the last one included, ends in CRLF. Two lines "a" and "b" give
            // "a\r\nb\r\n".
            j = 0;
            string buildString = "";
            while (j < (returnStringArray.Length))
            {
                buildString = buildString + returnStringArray[j] + "\r\n";
                j += 1;
            }
            return buildString;
        }

        /// <summary>
        /// Ping the email address to see if it exists
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool ValidEmail(string address)
        {
            // Connects on port 25 to the domain's mail server, the MX host with the lowest
            // preference or, when the domain has no MX record, the domain itself, and goes
            // through HELO, MAIL and RCPT. The address counts as valid only if RCPT TO gets 250.
            // No mail is sent.
            string[] HostArray = address.Split('@');
            // Takes the part after the first '@'. An address with no '@' throws
            // IndexOutOfRangeException here.
            string strDomain = HostArray[1];
            MxRecord mx = new LookupClient().Query(strDomain, QueryType.MX).Answers.MxRecords()
                .OrderBy(r => r.Preference).FirstOrDefault();
            IPHostEntry hostEntry = Dns.Resolve(mx != null ? mx.Exchange.Value : strDomain);
            // Only the first resolved address is tried, and connection failures throw rather than
            // returning false.
            IPEndPoint endPoint = new IPEndPoint(hostEntry.AddressList[0], 25);
           
            // Create a TCP/IP socket
            Socket s = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // A reply that does not come within 100 seconds, System.Net.Mail's SMTP timeout,
            // throws instead of waiting for ever.
            s.ReceiveTimeout = 100000;

            // The socket is closed on every path, including a throw.
            try
            {
                // Open the connection
                s.Connect(endPoint);

                // The server must greet with 220 before any command is sent.
                if (!Check_Response(s, SMTPResponse.CONNECT_SUCCESS))
                {
                    return false;
                }

                // Send HELO command and verify response
                Senddata(s, string.Format("HELO {0}\r\n", Dns.GetHostName()));
                // Dns.GetHostName gives the local machine name that is sent in HELO.
                if (!Check_Response(s, SMTPResponse.GENERIC_SUCCESS))
                {
                    return false;
                }

                // Send MAIL command and verify response
                Senddata(s, string.Format("MAIL FROM:<{0}>\r\n", "testexample@mail.example"));
                // A fixed sender address is used for the MAIL command.
                if (!Check_Response(s, SMTPResponse.GENERIC_SUCCESS))
                {
                    return false;
                }

                // The recipient check is the real test. A 250 here means the server accepted this
                // address.
                Senddata(s, string.Format("RCPT TO:<{0}>\r\n", address));
                if (!Check_Response(s, SMTPResponse.GENERIC_SUCCESS))
                {
                    return false;
                }
                // On success the session ends with QUIT before the socket is closed.
                Senddata(s, "QUIT\r\n");
                Check_Response(s, SMTPResponse.QUIT_SUCCESS);
                return true;
            }
            finally
            {
                s.Close();
            }
            
        }
	
       
        /// <summary>
        /// Commands must already end in CRLF. Characters outside ASCII become '?'.
        /// </summary>
        private static void Senddata(Socket s, string msg)
        {
            
        	// Convert the string to an array of ASCII bytes
        	byte[] bytes = System.Text.Encoding.ASCII.GetBytes(msg);
        
        	// Send...
        	s.Send(bytes, 0, bytes.Length, SocketFlags.None);
        }


        /// <summary>
        /// Reads one whole reply, however it is split across packets or lines, and compares its
        /// leading three-digit code with the expected one.
        /// </summary>
        private static bool Check_Response(Socket s, SMTPResponse response_expected)
        {
            
        	string szResponse = "";
        	// The first three characters of "250 OK" parse to 250.
        	int iResponseCode;
        
        	// Create an array of bytes (1024 of em) to receive the response
	        byte[] bytes = new byte[1024];
        
        	// Read until the reply is whole: its last line ends in CRLF and has a space, or
        	// nothing, after the code ("250-" marks a line with more to follow). Each Receive
        	// waits at most the socket's ReceiveTimeout; a closed connection gives false.
        	while (!Regex.IsMatch(szResponse, @"(^|\n)\d{3}( [^\n]*)?\r\n$"))
        	{
                int received = s.Receive(bytes, 0, bytes.Length, SocketFlags.None);
                if (received == 0)
                    return false;

        		// Convert the ASCII to a string
        		szResponse += System.Text.Encoding.ASCII.GetString(bytes, 0, received);
        	}
            
        	// Get the return code which are the first three letters  

            iResponseCode = Convert.ToInt32(szResponse.Substring(0, 3));
    
    
        	// Any other code, including another success code, counts as failure.
        	if (iResponseCode != (int)response_expected)
            {
                
        		return false;
            }
        
        	return true;
        
    }
    
    
        #endregion
    }
}
