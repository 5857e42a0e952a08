using System.Data.SqlClient;

namespace LizardFunctions
{
    /// <summary>
    /// Summary description for SQLConnector.
    /// </summary>
    public class SQLConnector
    {
        /// <summary>
        /// Created with no connection string. The constructor never opens it.
        /// </summary>
        private SqlConnection sqlCon = new SqlConnection();
        string ErrorString;
        public SQLConnector()
        {

        }

        //Method name: CloseSQLConnection
        //Parameter: None
        //Overall Description
        //This method closes the SQL connection if its open.
        public void CloseSQLConnection()
        {
            // Close on a connection that is already closed does not throw, so no state check is
            // needed.
            if (sqlCon != null)
            {
                sqlCon.Close();
            }
        }
    }
}
