/*
 * Writes an error entry under a registered source to the local System or Application event log;
 * both methods follow the same steps, restricting themselves to instrument-level permission and
 * passing failures to LogFile.WriteLn instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace RBackup.Classes
{
	/// <summary>
	/// This Class is used to write an entry to the Event Logger.
	/// </summary>
	public class SystemEventLog
	{
		public static void SystemEventLogEntry(string source, string errorMessage)
		{
			EventLogPermission LizardBackupLogPermission = new EventLogPermission(EventLogPermissionAccess.Instrument, ".");
			EventLog myNewLog = null;
			try
			{
				// PermitOnly limits the rest of this call to that one permission, so a demand for
				// any other permission fails and lands in the catch.
				LizardBackupLogPermission.PermitOnly();
				// An unregistered source writes nothing and raises no error; the method just
				// returns.
				if(EventLog.SourceExists(source)) 
				{
					myNewLog = new EventLog("System");
					myNewLog.Source = source;
					myNewLog.WriteEntry(errorMessage, EventLogEntryType.Error);
					myNewLog.Close();
					// Nulling after Close keeps the finally block from closing the log a second
					// time.
					myNewLog = null;
				}
			}
			catch(Exception eventLogAccessError)
			{
				RBackup.Classes.LogFile.WriteLn("Eventlog Access Error", eventLogAccessError.Source + ", " + eventLogAccessError.Message);
			}
			finally
			{
				// A write that throws still releases the log.
				if(myNewLog != null)
					myNewLog.Close();
				LizardBackupLogPermission = null;
			}

		}

		/// <summary>
		/// Same steps as SystemEventLogEntry, but the entry goes to the Application log.
		/// </summary>
		public static void ApplicationEventLogEntry(string source, string errorMessage)
		{
			EventLogPermission LizardBackupLogPermission = new EventLogPermission(EventLogPermissionAccess.Instrument, ".");
			EventLog myNewLog = null;
			try
			{
				LizardBackupLogPermission.PermitOnly();
				if(EventLog.SourceExists(source)) 
				{
					myNewLog = new EventLog("Application");
					myNewLog.Source = source;
					myNewLog.WriteEntry(errorMessage, EventLogEntryType.Error);
					myNewLog.Close();
					myNewLog = null;
				}
			}
			catch(Exception eventLogAccessError)
			{
				RBackup.Classes.LogFile.WriteLn("Eventlog Access Error", eventLogAccessError.Source + ", " + eventLogAccessError.Message);
			}
			finally
			{
				// A write that throws still releases the log.
				if(myNewLog != null)
					myNewLog.Close();
				LizardBackupLogPermission = null;
			}

		}
	}
}
