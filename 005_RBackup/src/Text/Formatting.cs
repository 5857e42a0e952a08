using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RBackup.Text
{
    /// <summary>
    /// Text Formatting Class
    /// </summary>
    public static class Formatting
    {
        /// <summary>
        /// Converts string to contain ' in text string
        /// </summary>
        /// <param name="s"></param>
        /// <returns>Converted String</returns>
        public static string ConvertToQuotedString(string s)
        {
            // Makes the text fit inside single-quoted SQL. ConvertFromQuotedString reverses it,
            // but any text that already contains "[QUOTE]" also comes back as a quote.
            return s.Replace("'", "[QUOTE]");
        }

        /// <summary>
        /// Converts the string back to its orginal state
        /// </summary>
        /// <param name="s"></param>
        /// <returns>String back to its original state</returns>
        public static string ConvertFromQuotedString(string s)
        {
            return s.Replace("[QUOTE]", "'");
        }

        /// <summary>
        /// Reverse the logic in FormatPath
        /// </summary>
        /// <param name="Path">Path to be changed</param>
        /// <returns>Path with changed directory structure</returns>
        public static String ChangeDirStructure(String Path)
        {
            String retVal = "";
            String opVal = Path.Replace("/","\\");

           // This drops "\\" with the host or root folder name and the separator after it, then
           // puts a colon after the drive letter. For example, "//PC/C/Data" becomes
           // "\\PC\C\Data", then "C\Data", then "C:\Data". Input with nothing after the host
           // gives "".
           int start = opVal.IndexOf("\\", 2) + 1;
           if (start > 0 && opVal.Length > start)
            {
                retVal = opVal.Substring(start);
                retVal = retVal.Insert(1, ":");
            }
            else {
                retVal = "";
            }
            return retVal;
        }

        /// <summary>
        /// Removed extranous \\ created in FormatPath
        /// </summary>
        /// <param name="path">path to be cleaned</param>
        /// <returns>New path string</returns>
        public static String CleanLocalPath(String path)
        {
                return path.Replace("\\\\", "\\");
        }

        /// <summary>
        /// Formats the local path and creates a network share path
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>String</returns>
        public static string FormatPath(string path)
        {
            return FormatPath(path, string.Empty);
        }

        /// <summary>
        /// Formats the local path and creates a network share path
        /// </summary>
        /// <param name="path">Path to be formated</param>
        /// <param name="rootFolder">Root folder in the case if only 192.168.2.3 is entered, and the root folder is C$ then SQL server cannot read this, so the \\192.168.2.3is replaced with 192.168.2.3\\C$\\VSS</param>
        /// <returns>Formatted Path</returns>
        public static string FormatPath(string path, string rootFolder)
        {
            String localPath = "";

            // A local path gets one of two forms: with a root folder it becomes \\root\drive\rest;
            // without one it becomes \\path. A path that already starts with a backslash is only
            // normalised.
            if (!path.StartsWith("\\"))
            {
                if (rootFolder.Length > 0)
                {
                    // This expects a path starting with "X:\". For example, "C:\Data" with root
                    // "srv" gives "\\srv\C\Data". Paths shorter than three characters throw.
                    String strDrive = path.Substring(0, 1);
                    if (rootFolder.StartsWith("\\"))
                    {
                        // Only one leading backslash is removed, to avoid a doubled separator
                        // after the "\\" prefix.
                        rootFolder = rootFolder.Remove(0, 1);
                    }
                    path = path.Remove(0, 3);
                    localPath = path.Insert(0, @"\\" + rootFolder + "\\" + strDrive + "\\");
                }
                else
                {
                    localPath = ConvertPath(path);
                }
            }
            else
            {
                localPath = ConvertPath(path);
            }

            // The result is always quote-escaped, so pass it back through ConvertFromQuotedString
            // before using it as a file path.
            return ConvertToQuotedString(localPath);
        }

        /// <summary>
        /// Convert the path to a valide form for Data base login 
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Converted path</returns>
        private static String ConvertPath(String path)
        {
            String npath = "";
            char[] npathChar = path.ToCharArray();
            bool foundChar = false;
            for (int outer = 0; outer < npathChar.Length; outer++)
            {
                // Leading backslashes are dropped and later ones are kept. For example, "\\srv\d"
                // becomes "srv\d", which then gets the prefix to give "\\srv\d".
                if (npathChar[outer] != '\\')
                {
                    npath = npath + npathChar[outer];
                    foundChar = true;
                }
                else {
                    if (foundChar)
                    {
                        npath = npath + @"\";
                    }
                    else {
                        npath = npath + "";
                    }
                }
            }

            npath = npath.Replace("/", "\\");

            // This only happens when the path began with "/". That slash has now become a
            // backslash, so one more is added to give a "\\" prefix.
            if (npath.StartsWith("\\"))
            {
                npath = npath.Insert(0, @"\");
            }
            else
            {
                npath = npath.Insert(0, @"\\");
            }

            return npath;         
        }

        /// <summary>
        /// Read a string and extact file properties
        /// </summary>
        /// <param name="folderLocation">String to parse</param>
        /// <returns>New string containing file properties</returns>
        public static String FolderInformation(String folderLocation)
        {
            // Takes everything from the first non-space character followed by a colon. For
            // example, "Backup (C:\Data)" gives "C:\Data". When there is no match the result is
            // "".
            Regex re = new Regex(@"\S:.*");
            String value = re.Match(folderLocation).Value;
            value = value.Replace(")", "");
            return value;
        }
    }
}
