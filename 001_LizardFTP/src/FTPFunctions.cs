using System.Net;
using System.IO;
using System;

namespace LizardFTP
{
	public class FTPFunctions
	{

		//Default Variables
		public string FTPServer;
		public string UserName;
		public string Password;
		public string ErrorMessage;
		/// <summary>
		/// These request fields are shared by the methods that set them, so one instance must not
		/// run two such calls at once.
		/// </summary>
		FtpWebRequest ftpRequest = null;
		FtpWebResponse ftpResponse = null;
		Stream ftpStream = null;
		int bufferSize = 2048;
		public bool PassiveMode = true;
		public bool UseSSl = false;

		//Constructors
		public FTPFunctions(string server, string user, string pass)
		{
			FTPServer = server;
			UserName = user;
			Password = pass;
		}

		//Main Functions
		public void DownloadFile(string RemoteFilePath, string localFilePath)
		{
			string ftpfullpath = "ftp://" + FTPServer + "/" + RemoteFilePath;

			//Setup client
			FtpWebRequest requestFileDownload = (FtpWebRequest)WebRequest.
				Create(ftpfullpath);

			requestFileDownload.Method = WebRequestMethods.Ftp.DownloadFile;
			requestFileDownload.UsePassive = PassiveMode;
			requestFileDownload.EnableSsl = UseSSl;
			requestFileDownload.Credentials = new NetworkCredential(UserName, Password);

			//Get the response
			FtpWebResponse response = (FtpWebResponse)requestFileDownload.GetResponse();
			FileStream writeStream = null;

			try
			{
				//Begin downloading
				Stream responseStream = response.GetResponseStream();
				// FileMode.Create replaces any existing local file, and only once the server has
				// answered; failures in this method reach the caller.
				writeStream = new FileStream(localFilePath, FileMode.Create);
				int Length = 2 * 1024 - 1;
				Byte[] buffer = new Byte[Length];
 
				int bytesRead = 0;

				do
				{
					// The final Read returns 0, so the last Write copies nothing before the loop ends.
					bytesRead = responseStream.Read(buffer, 0, Length);
					writeStream.Write(buffer, 0, bytesRead);

				} while (bytesRead != 0);
			}
			finally
			{
				// The local file and the response, with its stream, are closed on every path.
				if (writeStream != null)
					writeStream.Close();
				response.Close();
			}
		}

		public void UploadFile(string RemoteFilePath, string LocalFilePath)
		{
			string host = FTPServer;

			// A missing local file throws here or at OpenRead, outside the try, so that failure
			// reaches the caller instead of ErrorMessage.
			FileInfo toUpload = new FileInfo(LocalFilePath);

			//FTP Server URL.
			FtpWebRequest requestFileUpload = 
				(FtpWebRequest)FtpWebRequest.Create(
				new Uri("ftp://" + host + "/" + RemoteFilePath));

			//Set the login details
			requestFileUpload.Credentials = new NetworkCredential(UserName, Password);
			
			//Configure how to treat the connection
			requestFileUpload.UsePassive = PassiveMode;
			requestFileUpload.EnableSsl = UseSSl;
			// KeepAlive is off so the control connection closes after this single upload.
			requestFileUpload.KeepAlive = false;
			
			//Specify the command to be executed.
			requestFileUpload.Method = WebRequestMethods.Ftp.UploadFile;
			
			//Specify the data transfer type
			requestFileUpload.UseBinary = true;
			
			//Notify the server about the size of the uploaded file
			requestFileUpload.ContentLength = toUpload.Length;
			
			//The buffer size is set to 2kb
			int buffLength = bufferSize;
			byte[] buff = new byte[buffLength];
			int contentLen;
			
			//Opens a file stream (System.IO.FileStream) to read the file to be uploaded
			FileStream fs = toUpload.OpenRead();
			
			try {
				//Stream to which the file to be uploaded is written
				using (Stream strm = requestFileUpload.GetRequestStream())
				{
					//Read from the file stream 2kb at a time
					contentLen = fs.Read(buff, 0, buffLength);
					
					//Till Stream content ends
					while (contentLen != 0) {
						//Write Content from the file stream to the FTP Upload Stream
						strm.Write(buff, 0, contentLen);
						contentLen = fs.Read(buff, 0, buffLength);
					}
				}
			} catch (Exception ex) {
				// Only failures from the request stream onward land here, and the caller must read
				// ErrorMessage to see them.
				ErrorMessage = ex.Message;
			} finally {
				// The local file is closed on failure as well; the using block closes the request
				// stream.
				fs.Close();
			}
		}

		public void RemoveFile(string RemoteFilePath)
		{
			string ftpfullpath = "ftp://" + FTPServer + "/" + RemoteFilePath;

			//Setup FTP Client
			FtpWebRequest requestFileDelete =
				(FtpWebRequest)WebRequest.Create(ftpfullpath);
			requestFileDelete.Method = WebRequestMethods.Ftp.DeleteFile;
			requestFileDelete.UsePassive = PassiveMode;
			requestFileDelete.EnableSsl = UseSSl;
			requestFileDelete.Credentials = new NetworkCredential(UserName, Password);

			//Execute Command
			FtpWebResponse responseFileDelete =
				(FtpWebResponse)requestFileDelete.GetResponse();

			responseFileDelete.Close();
		}

		public void RemoveDir(string RemoteDirPath)
		{
			string ftpfullpath = "ftp://" + FTPServer + "/" + RemoteDirPath;

			//Set up FTP Request
			FtpWebRequest requestDir =
				(FtpWebRequest)WebRequest.Create(ftpfullpath);
			requestDir.Method = WebRequestMethods.Ftp.RemoveDirectory;
			requestDir.UsePassive = PassiveMode;
			requestDir.EnableSsl = UseSSl;
			requestDir.Credentials = new NetworkCredential(UserName, Password);

			//Execute Command
			FtpWebResponse responceRemoveDir =
				(FtpWebResponse)requestDir.GetResponse();

			responceRemoveDir.Close();
		}

		public void UploadFolder(string localFolder, string remoteFolder)
		{
			// Any exception here ends the remaining uploads; its message goes to ErrorMessage.
			try
			{
				//Gets all the files
				string[] fileArray = Directory.GetFiles(localFolder, "*.*", SearchOption.AllDirectories);

				//Loops through the files
				foreach (string filePath in fileArray)
				{

					//Gets file name
					string FileName = Path.GetFullPath(filePath);

					//Gets relative path
					string directoryName = Path.GetDirectoryName(filePath);

					// The local path is mirrored on the server: "C:\data\sub\a.txt" gives
					// directoryName "C:\data\sub", then "C\data\sub", then "C/data/sub", which
					// splits into "C", "data" and "sub".
					directoryName = directoryName.Replace(@":\", @"\");
					directoryName = directoryName.Replace(@"\", "/");

					string[] directoryArray = directoryName.Split('/');

					string upPath = "";

					//Creates all neccessart sub-directories...
					for (int i = 1; i <= directoryArray.Length; i++)
					{
						// Each pass adds one level, so "C/", "C/data/" and "C/data/sub/" are
						// created in that order; a parent must exist before its child can be made.
						upPath = upPath + (directoryArray[i - 1] + "/");

						// This runs for every file, so existing folders are requested again;
						// createDirectory only prints that failure, so the loop goes on.
						createDirectory(upPath);
					}

					//Uploads file
					string newName = FileName.Replace(@":\", @"\");
					newName = newName.Replace(@"\", "/");

					// The remote path is the whole local path with the drive colon dropped, for
					// example "C/data/sub/a.txt".
					UploadFile(newName, FileName);

				}
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}

		}

		public void createDirectory(string newDirectory)
		{
			try
			{
				//Set up FTP Request
				ftpRequest = 
					(FtpWebRequest)WebRequest.Create("ftp://" + FTPServer + "/" + newDirectory);
				ftpRequest.Credentials = new NetworkCredential(UserName, Password);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = PassiveMode;
				ftpRequest.KeepAlive = true;
				ftpRequest.EnableSsl = UseSSl;
				ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;

				//Execute Command
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
				ftpResponse.Close();
				ftpRequest = null;

				return;

			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			return;

		}

		public string getFileCreatedDateTime(string fileName)
		{
			try
			{

				//Setup FTP Client
				ftpRequest =
					(FtpWebRequest)WebRequest.Create("ftp://" + FTPServer + "/" + fileName);
				ftpRequest.Credentials = new NetworkCredential(UserName, Password);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = PassiveMode;
				ftpRequest.EnableSsl = UseSSl;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;

				//Executes Command
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
				ftpStream = ftpResponse.GetResponseStream();

				// The MDTM answer is carried by the response itself, not by its (empty) stream.
				// The result is "" if the request fails, and ErrorMessage holds the exception text.
				string timestamp = null;
				try
				{
					timestamp = ftpResponse.LastModified.ToString();
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.ToString();
				}

				ftpStream.Close();
				ftpResponse.Close();
				ftpRequest = null;

				return timestamp;

			}
			catch (Exception ex) { ErrorMessage = ex.ToString(); }

			return "";

		}

		public string getFileSize(string fileName)
		{
			try
			{

				//Setup FTP Client
				ftpRequest =
					(FtpWebRequest)WebRequest.Create("ftp://" + FTPServer + "/" + fileName);
				ftpRequest.Credentials = new NetworkCredential(UserName, Password);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = PassiveMode;
				ftpRequest.EnableSsl = UseSSl;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;

				//Executes Command
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
				ftpStream = ftpResponse.GetResponseStream();

				// The SIZE answer is carried by the response itself, not by its (empty) stream.
				// The result is "" when the request fails.
				string fileInfo = null;
				try
				{
					fileInfo = ftpResponse.ContentLength.ToString();
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.ToString();
				}

				ftpStream.Close();
				ftpResponse.Close();
				ftpRequest = null;

				return fileInfo;

			}
			catch (Exception ex) { ErrorMessage = ex.ToString(); }

			return "";

		}

		public string[] directoryListSimple(string directory)
		{
			try
			{

				//Setup FTP CLient
				ftpRequest =
					(FtpWebRequest)WebRequest.Create("ftp://" + FTPServer + "/" + directory);
				ftpRequest.Credentials = new NetworkCredential(UserName, Password);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = PassiveMode;
				ftpRequest.EnableSsl = UseSSl;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;

				//Executes Command
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
				ftpStream = ftpResponse.GetResponseStream();
				StreamReader streamReader = new System.IO.StreamReader(ftpStream);

				string directories = null;
				try
				{
					while (streamReader.Peek() != -1)
					{
						// Each line gets a trailing "|", so lines "a" and "b" become "a|b|" and
						// split into "a", "b" and a final empty entry.
						directories = directories + streamReader.ReadLine() + "|";
					}
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.ToString();
				}

				streamReader.Close();
				ftpStream.Close();
				ftpResponse.Close();
				ftpRequest = null;

				try
				{
					// With no lines read, directories is still null and Split throws; that
					// exception is printed and the method falls through to return a single empty
					// string.
					string[] Splited = directories.Split("|".ToCharArray());
					return Splited;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}

			}
			catch (Exception ex)
			{
				ErrorMessage = ex.ToString();
			}

			// The result is { "" } on any failure, so the caller cannot tell a failure from an
			// empty listing by the result alone.
			return new string[1] { "" };

		}


		public string[] directoryListDetailed(string directory)
		{
			try
			{

				//Setup FTP Client
				ftpRequest =
					(FtpWebRequest)WebRequest.Create("ftp://" + FTPServer + "/" + directory);
				ftpRequest.Credentials = new NetworkCredential(UserName, Password);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = PassiveMode;
				ftpRequest.EnableSsl = UseSSl;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

				//Executes Command
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
				ftpStream = ftpResponse.GetResponseStream();
				StreamReader streamReader = new System.IO.StreamReader(ftpStream);

				string directories = null;
				try
				{
					while (streamReader.Peek() != -1)
					{
						directories = directories + streamReader.ReadLine() + "|";
					}
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.ToString();
				}

				streamReader.Close();
				ftpStream.Close();
				ftpResponse.Close();
				ftpRequest = null;

				try
				{
					string[] Splited = directories.Split("|".ToCharArray());
					return Splited;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}

			}
			catch (Exception ex)
			{
				ErrorMessage = ex.ToString();
			}

			return new string[1] { "" };

		}

		public void MakeDir(string RemoteDirPath)
		{
			string ftpfullpath = "ftp://" + FTPServer + "/" + RemoteDirPath;

			//Setup FTP Request
			FtpWebRequest requestDir =
				(FtpWebRequest) WebRequest.Create(ftpfullpath);
			requestDir.Method = WebRequestMethods.Ftp.MakeDirectory;
			requestDir.UsePassive = PassiveMode;
			requestDir.EnableSsl = UseSSl;
			requestDir.Credentials = new NetworkCredential(UserName, Password);

			//Executes Request
			FtpWebResponse responseMakeDir =
				(FtpWebResponse)requestDir.GetResponse();

			responseMakeDir.Close();

		}

	}
}
