using System.Data.SqlClient;

namespace RBackup
{
	/// <summary>
	/// Shared helper methods.
	/// </summary>
	public class GeneralMethods
	{
		/// <summary>
		/// True only for an exact, case-sensitive match on a three-letter English month or weekday
		/// abbreviation. "jan", "January" and null all return false.
		/// </summary>
		public static bool CheckRootFolder(string checkFolder)
		{
			bool validFolder = false;
			
			switch (checkFolder)
			{
					
				case "Jan":
					validFolder = true;
					break;
				case "Feb":
					validFolder = true;
					break;
				case "Mar":
					validFolder = true;
					break;
				case "Apr":
					validFolder = true;
					break;
				case "May":
					validFolder = true;
					break;
				case "Jun":
					validFolder = true;
					break;
				case "Jul":
					validFolder = true;
					break;
				case "Aug":
					validFolder = true;
					break;
				case "Sep":
					validFolder = true;
					break;
				case "Oct":
					validFolder = true;
					break;
				case "Nov":
					validFolder = true;
					break;
				case "Dec":
					validFolder = true;
					break;
				case "Mon":
					validFolder = true;
					break;
				case "Tue":
					validFolder = true;
					break;
				case "Wed":
					validFolder = true;
					break;
				case "Thu":
					validFolder = true;
					break;
				case "Fri":
					validFolder = true;
					break;
				case "Sat":
					validFolder = true;
					break;
				case "Sun":
					validFolder = true;
					break;
			}
			
			return validFolder;
		}
	}
}
