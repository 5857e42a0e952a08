using System;
using System.IO;
using System.Linq;
using System.Net;
using LizardFTP;
using Xunit;

namespace Tests
{
    public class FTPFunctionsTests
    {
        readonly FtpServer server = FtpServer.Instance;
        readonly FTPFunctions ftp;
        readonly string local = Temp.Folder();
        readonly string remote = "t" + Guid.NewGuid().ToString("N");

        public FTPFunctionsTests()
        {
            ftp = new FTPFunctions(server.Host, FtpServer.User, FtpServer.Password);
            Directory.CreateDirectory(Path.Combine(server.Root, remote));
        }

        string OnServer(string path)
        {
            return Path.Combine(server.Root, remote, path);
        }

        [Fact]
        public void UploadsDownloadsAndRemovesAFile()
        {
            // Another client for another account does not change this one's login.
            new FTPFunctions(server.Host, "nobody", "wrong");
            string source = Temp.File(local, "up.txt", "uploaded text");
            ftp.UploadFile(remote + "/up.txt", source);
            Assert.Null(ftp.ErrorMessage);
            Assert.Equal("uploaded text", File.ReadAllText(OnServer("up.txt")));

            string copy = Path.Combine(local, "down.txt");
            ftp.DownloadFile(remote + "/up.txt", copy);
            Assert.Equal("uploaded text", File.ReadAllText(copy));

            ftp.RemoveFile(remote + "/up.txt");
            Assert.False(File.Exists(OnServer("up.txt")));
        }

        [Fact]
        public void MakesAndRemovesFolders()
        {
            ftp.MakeDir(remote + "/made");
            Assert.True(Directory.Exists(OnServer("made")));
            ftp.RemoveDir(remote + "/made");
            Assert.False(Directory.Exists(OnServer("made")));

            ftp.createDirectory(remote + "/created/");
            Assert.True(Directory.Exists(OnServer("created")));
        }

        [Fact]
        public void UploadFolderMirrorsTheLocalPath()
        {
            string file = Temp.File(local, "sub/deep.txt", "deep");
            ftp.UploadFolder(local, "");
            // The whole local path is rebuilt under the server's root.
            string mirrored = Path.Combine(server.Root, file.TrimStart('/'));
            Assert.Equal("deep", File.ReadAllText(mirrored));
        }

        [Fact]
        public void ListsAFolderAndReadsSizeAndTimestamp()
        {
            File.WriteAllText(OnServer("a.txt"), "12345");
            File.SetLastWriteTimeUtc(OnServer("a.txt"), new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc));
            Directory.CreateDirectory(OnServer("folder"));

            string[] names = ftp.directoryListSimple(remote);
            Assert.Equal(new[] { "", "a.txt", "folder" }, names.OrderBy(n => n).ToArray());

            string[] details = ftp.directoryListDetailed(remote);
            Assert.Equal(3, details.Length);
            Assert.Contains(details, d => d.EndsWith(" a.txt") && d.Contains(" 5 "));
            Assert.Contains(details, d => d.StartsWith("d") && d.EndsWith(" folder"));

            Assert.Equal("5", ftp.getFileSize(remote + "/a.txt"));
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc),
                DateTime.Parse(ftp.getFileCreatedDateTime(remote + "/a.txt")).ToUniversalTime());
        }

        [Fact]
        public void FailuresReachTheCallerOrErrorMessage()
        {
            Assert.Throws<WebException>(() => ftp.DownloadFile(remote + "/missing.txt", Path.Combine(local, "x")));

            ftp.UploadFile(remote + "/no/such/folder/a.txt", Temp.File(local, "a.txt", "a"));
            Assert.NotNull(ftp.ErrorMessage);

            Assert.Equal(new[] { "" }, ftp.directoryListSimple(remote + "/missing"));
            Assert.Equal(new[] { "" }, ftp.directoryListDetailed(remote + "/missing"));
            Assert.Equal("", ftp.getFileSize(remote + "/missing.txt"));

            ftp.ErrorMessage = null;
            ftp.UploadFolder(Path.Combine(local, "missing"), "");
            Assert.NotNull(ftp.ErrorMessage);
        }
    }
}
