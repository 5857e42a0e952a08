/*
 * Exercises the LizardFunctions helpers: KeyGen's random numbers, letters, alphanumeric strings
 * and text images, LizardMail's send overloads, line wrapping and address check, and
 * SQLConnector's close. The mail tests all share the one SmtpServer.Instance. Each message gets a
 * subject with a fresh Guid and is fetched back by that subject with WaitFor, so mail left by
 * other tests on the same server is not mistaken for it. Private fields are read by name through
 * UI.Field, so renaming such a field breaks the test that reads it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using LizardFunctions;
using Xunit;

namespace Tests
{
    public class KeyGenTests
    {
        [Fact]
        public void RandomNumbersStayBelowTheBound()
        {
            // 500 draws with a bound of 10, and every one must lie in 0 to 9, so the bound itself
            // is never returned.
            var draws = Enumerable.Range(0, 500).Select(i => KeyGen.GetRandomNumber(10)).ToList();
            Assert.All(draws, n => Assert.InRange(n, 0, 9));
            // More than five distinct values among 500 draws rules out a generator stuck on one
            // value or a few.
            Assert.True(draws.Distinct().Count() > 5);
            // A bound of zero yields 0 rather than failing, while a negative bound throws.
            Assert.Equal(0, KeyGen.GetRandomNumber(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => KeyGen.GetRandomNumber(-1));
        }

        [Fact]
        public void RandomLettersComeInTheAskedCase()
        {
            // The second argument picks the case: true gives lower case and false gives upper
            // case, 40 letters each.
            string upper = KeyGen.GetRandomLetter(40, false);
            string lower = KeyGen.GetRandomLetter(40, true);
            // The patterns accept only A to Y, so a Z anywhere in the output fails the test.
            Assert.Matches("^[A-Y]{40}$", upper);
            Assert.Matches("^[a-y]{40}$", lower);
        }

        [Fact]
        public void RandomAlphaNumericIsThreeToNineCharacters()
        {
            // The length varies from call to call, so fifty calls are checked and each must be 3
            // to 9 characters.
            for (int i = 0; i < 50; i++)
                Assert.InRange(KeyGen.getRandomAlphaNumeric().Length, 3, 9);
        }

        /// <summary>
        /// Scans column by column and returns on the first matching pixel; when nothing matches it
        /// reads every pixel, width times height calls.
        /// </summary>
        static bool HasPixel(Bitmap bm, Func<Color, bool> test)
        {
            for (int x = 0; x < bm.Width; x++)
                for (int y = 0; y < bm.Height; y++)
                    if (test(bm.GetPixel(x, y)))
                        return true;
            return false;
        }

        [Fact]
        public void EachGenerateImageOverloadDrawsTheText()
        {
            // The three overloads: text alone, text with a font name and size, and text with font,
            // size and colour.
            Bitmap plain = KeyGen.generateImage("AB12");
            Bitmap sized = KeyGen.generateImage("AB12", "DejaVu Sans", 30);
            Bitmap coloured = KeyGen.generateImage("AB12", "DejaVu Sans", 30, Color.Blue);

            Assert.True(plain.Width > 0 && plain.Height > 0);
            // With size 30 the image is at least 30 pixels high, and its top-left corner keeps the
            // white background.
            Assert.True(sized.Height >= 30);
            Assert.Equal(Color.White.ToArgb(), sized.GetPixel(0, 0).ToArgb());
            // Without a colour argument both overloads draw strongly red pixels: red above 200,
            // green and blue below 50.
            Assert.True(HasPixel(plain, c => c.R > 200 && c.G < 50 && c.B < 50));
            Assert.True(HasPixel(sized, c => c.R > 200 && c.G < 50 && c.B < 50));
            // The blue overload draws blue and no red pixel, so the colour argument replaces the
            // red default rather than adding to it.
            Assert.True(HasPixel(coloured, c => c.B > 200 && c.R < 50 && c.G < 50));
            Assert.False(HasPixel(coloured, c => c.R > 200 && c.G < 50 && c.B < 50));
        }
    }

    public class LizardMailTests
    {
        readonly SmtpServer smtp = SmtpServer.Instance;

        [Fact]
        public void SendsThroughTheWebMailOverloads()
        {
            string subject = "Plain " + Guid.NewGuid();
            // The overload that takes a user name, password and port 25 as well as the server.
            Assert.True(LizardMail.SendMessage("from@example.test", "to@example.test", "", "",
                subject, "Hello there", "user", "pass", "127.0.0.1", 25, 1, 2, false));
            // WaitFor returns the received mail whose subject matches, giving access to its
            // recipients and raw data.
            SmtpServer.Mail mail = smtp.WaitFor(subject);
            Assert.Contains("to@example.test", mail.To);
            Assert.Contains("Hello there", mail.Data);

            // A fresh temp folder holds the attachment, so its name and content come only from
            // this send.
            string text = Path.Combine(Temp.Folder(), "note.txt");
            File.WriteAllText(text, "attached text");
            subject = "Attached " + Guid.NewGuid();
            Assert.True(LizardMail.SendMessageWithFile("from@example.test", "to@example.test", "", "",
                subject, "See the file", text, "127.0.0.1", false));
            mail = smtp.WaitFor(subject);
            Assert.Contains("note.txt", mail.Data);
            // The attachment travels as Base64 of the file's bytes; the short file's encoding is
            // found as one unbroken string in the data.
            Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(text)), mail.Data);

            subject = "Wrapped " + Guid.NewGuid();
            // Forty copies of "word" joined by spaces make a single line of 40 × 4 + 39 = 199
            // characters.
            string body = string.Join(" ", Enumerable.Repeat("word", 40));
            Assert.True(LizardMail.SendMessage("from@example.test", "to@example.test", "", "",
                subject, body, "127.0.0.1", false, true));
            mail = smtp.WaitFor(subject);
            // After wrapping the 199-character line no longer appears whole, yet neighbouring
            // words on one line stay joined by a single space.
            Assert.DoesNotContain(body, mail.Data);
            Assert.Contains("word word", mail.Data);
            // The attachment went with its own send only.
            Assert.DoesNotContain("note.txt", mail.Data);
        }

        [Fact]
        public void SettingsStayWithTheThreadThatSetThem()
        {
            Assert.True(LizardMail.SendMessage("from@example.test", "to@example.test", "", "",
                "Server " + Guid.NewGuid(), "b", "127.0.0.1", false));
            bool sentElsewhere = true;
            // The other thread uses the overload without a server argument; its false result shows
            // the server set on the first thread does not carry over to it.
            Thread other = new Thread(() => sentElsewhere = LizardMail.SendMessage(
                "from@example.test", "to@example.test", "", "", "Elsewhere " + Guid.NewGuid(), "b", false));
            other.Start();
            other.Join();
            Assert.False(sentElsewhere);
        }

        [Fact]
        public void MissingFromToSubjectOrServerIsNotSent()
        {
            // Each line empties one of sender, recipient, subject and server in turn, and each
            // must return false.
            Assert.False(LizardMail.SendMessage("", "to@example.test", "", "", "s", "b", "127.0.0.1", false));
            Assert.False(LizardMail.SendMessage("from@example.test", "", "", "", "s", "b", "127.0.0.1", false));
            Assert.False(LizardMail.SendMessage("from@example.test", "to@example.test", "", "", "", "b", "127.0.0.1", false));
            Assert.False(LizardMail.SendMessage("from@example.test", "to@example.test", "", "", "s", "b", "", false));
        }

        [Fact]
        public void SendsThroughTheNetMailOverload()
        {
            string subject = "NetMail " + Guid.NewGuid();
            // The cc address must appear among the recipients the server received, beside the to
            // address.
            Assert.True(LizardMail.SendMessage("from@example.test", "to@example.test", "cc@example.test", "",
                subject, "Body text", "127.0.0.1", "", "", false, false));
            SmtpServer.Mail mail = smtp.WaitFor(subject);
            Assert.Contains("cc@example.test", mail.To);
            Assert.Contains("Body text", mail.Data);
        }

        /// <summary>
        /// Traced with a limit of 12: "one 1,234;x&gt;5" would be 13 characters, so the break falls
        /// after "one"; the output begins with a space and every line, the last included, ends with
        /// CRLF.
        /// </summary>
        [Fact]
        public void WrapBreaksLinesBeforeTheLimitAndKeepsTagsWhole()
        {
            // Breaks turn into spaces, the words stay as they are, and each line stays under 12.
            Assert.Equal(" one\r\n1,234;x>5\r\nfour five\r\nsix seven\r\neight nine\r\nten\r\n",
                LizardMail.Wrap("one 1,234;x>5\nfour five six seven eight nine ten", 12));
            // A tag stays on one line, whatever its length.
            Assert.Equal(" text <a href=x>link</a>\r\nmore\r\n", LizardMail.Wrap("text <a href=x>link</a> more", 6));
        }

        [Fact]
        public void ValidEmailAsksTheDomainsServer()
        {
            // Quits counts the sessions the server has seen end with QUIT; it is read before the
            // check so only this check's session is counted.
            Assert.NotNull(smtp);
            int quits = smtp.Quits;
            Assert.True(LizardMail.ValidEmail("someone@localhost"));
            // The accepted address's session ends with QUIT.
            Assert.Equal(quits + 1, smtp.Quits);
            // The server rejects this address, so ValidEmail returns false for it.
            Assert.False(LizardMail.ValidEmail("refused@localhost"));
        }
    }

    public class SQLConnectorTests
    {
        [Fact]
        public void CloseSQLConnectionClosesTheUnopenedConnection()
        {
            SQLConnector connector = new SQLConnector();
            // Closing twice on a connection that was never opened must not throw, and leaves the
            // private sqlCon in the Closed state.
            connector.CloseSQLConnection();
            connector.CloseSQLConnection();
            Assert.Equal(System.Data.ConnectionState.Closed,
                UI.Field<System.Data.SqlClient.SqlConnection>(connector, "sqlCon").State);
        }
    }
}
