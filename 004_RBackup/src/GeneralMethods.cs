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

		/// <summary>
		/// Turns a folder tree path into a folder's path: "C\Windows" from a drive node "C" gives
		/// "C:\Windows", and "C" gives "C:\". Under a root with no drive letter, "/\tmp\x" gives
		/// "/tmp/x". A path that already has its colon, or is a name alone, comes back as it is.
		/// </summary>
		public static string ConvertPath(string path)
		{
			if (path.Length > 0 && char.IsLetter(path[0]) && (path.Length == 1 || path[1] == '\\'))
			{
				path = path.Insert(1, ":");

				if (path.Length == 2)
					path += @"\";
			}
			else if (path.StartsWith(@"/\"))
				path = path.Substring(1).Replace('\\', '/');

			return path;
		}
	}
}
