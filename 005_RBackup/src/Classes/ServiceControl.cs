/*
 * Wraps a ServiceController for one named service so callers can check, start, stop and wait on it
 * without handling exceptions themselves. The constructor opens the controller once, and the other
 * members all read that shared field. Failures are written to the system event log under "RBack"
 * and turned into false or 0 return values. A caller typically starts or stops the service, then
 * calls WaitForStatus to block until it settles, and calls Dispose last to close the handle.
 */
using System;
using System.ServiceProcess;
using System.Security.Permissions;

namespace RBackup.Classes
{
    /// <summary>
    /// Class for Service Control
    /// </summary>
    public class ServiceControl
    {
         /// <summary>
        /// Handle to Service Controller
        /// </summary>
        private ServiceController srvCon;

        /// <summary>
        /// Constructor for Service Controller
        /// </summary>
        /// <param name="serviceName">Name of service</param>
       [ServiceControllerPermissionAttribute(SecurityAction.Demand, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        public ServiceControl(string serviceName)
        { 
            // If the controller cannot be built, the field is left null, and ServiceExists then
            // reports false through its catch.
            try
            {
                srvCon = new System.ServiceProcess.ServiceController(serviceName);
            }
            catch{
                srvCon = null;
            }
        }

        /// <summary>
        /// Check if service exists
        /// </summary>
        /// <returns>True if Service is available</returns>
       public bool ServiceExists()
        {
            Boolean serviceExists = false;

            try
            {
                // Reading the name can throw when the service is absent or the field is null; the
                // catch maps both cases to false.
                if (srvCon.ServiceName.Length > 0)
                {
                    serviceExists = true;
                }
                else
                {
                    serviceExists = false;
                }
            }
            catch{
                serviceExists = false;
            }

            return serviceExists;
        }
        /// <summary>
        /// Starts a service
        /// </summary>
        /// <returns>True if service was started</returns>
        public Boolean StartService()
        {
            // Starting a service that is already running returns false, so false does not always
            // mean an error occurred.
            if (srvCon.Status != ServiceControllerStatus.Running)
            {
                try
                {
                    // Start only sends the request, so true means the request went out, not that
                    // the service is running yet; WaitForStatus covers the wait.
                    srvCon.Start();
                    return true;
                }
                catch(Exception ex)
                {
                    SystemEventLog.SystemEventLogEntry("RBack", ex.Source + ": " + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops a service
        /// </summary>
        /// <returns>True if service stopped</returns>
        public Boolean StopService()
        {
            // This follows the same pattern as StartService: a service that is already stopped
            // returns false without calling Stop.
            if (srvCon.Status != ServiceControllerStatus.Stopped)
            {
                try
                {
                    srvCon.Stop();
                    return true;
                }
                catch(Exception ex)
                {
                    SystemEventLog.SystemEventLogEntry("RBack", ex.Source + ": " + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Wait for service
        /// </summary>
        /// <param name="serviceStatus">Service status</param>
        /// <param name="timeOut">Time out</param>
        public void WaitForStatus(ServiceControllerStatus serviceStatus, TimeSpan timeOut)
        {
            try
            {
                // This blocks until the status matches or the timeout passes; a timeout is logged
                // and swallowed, so callers should read Status again afterwards.
                srvCon.WaitForStatus(serviceStatus, timeOut);
            }
            catch (Exception ex)
            {
                SystemEventLog.SystemEventLogEntry("RBack", ex.Source + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Gets service Status
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    return srvCon.Status;
                }
                catch (InvalidOperationException ex)
                {
                    SystemEventLog.SystemEventLogEntry("RBack", ex.Source + ": " + ex.Message);
                    // 0 matches none of the named ServiceControllerStatus values, so callers can
                    // tell a failed read from a real state.
                    return 0;
                }
                catch (Exception ex) {
                    SystemEventLog.SystemEventLogEntry("RBack", ex.Source + ": " + ex.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The field is null when the constructor failed, and Close is skipped in that case.
            if(srvCon != null)
            {
                srvCon.Close();
            }
        }
    }
}
