/*
 * Drives the RBackup dialogs directly: the Schedule dialog, which reads and saves the schedule in
 * a database under Application.StartupPath, and frmStatus, the progress window whose setters are
 * called from any thread. Private controls are fetched by field name with UI.Field and clicked or
 * changed in code. Message boxes are answered in order by UI.AnswerMessageBoxes, which returns
 * what each box showed. HelperTests covers the service restart, the root folder name check and the
 * path conversion helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RBackup;
using RBackup.Classes;
using RBackup.DataAccess;
using Xunit;

namespace Tests
{
    public class ScheduleTests : IDisposable
    {
        // The dialog keeps its database beside the program that runs it.
        readonly string folder = Application.StartupPath;
        /// <summary>
        /// Kept so Dispose can close a dialog the test left open.
        /// </summary>
        Schedule dialog;

        /// <summary>
        /// Reads the saved schedule through a new DBAccess, apart from the dialog.
        /// </summary>
        ScheduleItem Stored()
        {
            using (DBAccess db = new DBAccess(folder, 1))
                return db.GetSchedule();
        }

        Schedule Open(int layout, ScheduleItem stored)
        {
            // The database is reset and seeded before the dialog is built, as it loads the layout
            // and schedule when shown.
            App.ResetDatabase(folder);
            App.SqlIn(folder, "UPDATE SiteSettings SET FolderLayout = @layout", "@layout", layout);
            using (DBAccess db = new DBAccess(folder, 1))
                db.SetSchedule(stored);
            dialog = new Schedule();
            dialog.Show();
            Application.DoEvents();
            return dialog;
        }

        T Get<T>(string name) { return UI.Field<T>(dialog, name); }

        CheckBox[] Days()
        {
            // Day boxes in order Monday to Sunday, matching the expected arrays below.
            return new[] { "chkMon", "chkTue", "chkWed", "chkThu", "chkFri", "chkSat", "chkSun" }
                .Select(Get<CheckBox>).ToArray();
        }

        public void Dispose()
        {
            // OK disposes the dialog itself, so only a dialog still open is disposed here.
            if (dialog != null && !dialog.IsDisposed)
                dialog.Dispose();
        }

        [Fact]
        public void LayoutZeroTicksAndLocksEveryDay()
        {
            // Layout 0 ticks and disables every day and disables the frequency list, while the
            // time and Monthly stay usable.
            Open(0, new ScheduleItem { ScheduleTime = "07:30", Enabled = true, Monthly = true });

            Assert.All(Days(), d => Assert.True(d.Checked && !d.Enabled));
            Assert.Equal("07:30", Get<DateTimePicker>("SchedulePicker").Text);
            Assert.True(Get<DateTimePicker>("SchedulePicker").Enabled);
            Assert.True(Get<CheckBox>("chkMonthly").Checked && Get<CheckBox>("chkMonthly").Enabled);
            Assert.False(Get<ComboBox>("cmbFrequency").Enabled);
        }

        [Fact]
        public void OtherLayoutsShowTheStoredFrequencyAndDays()
        {
            // Other layouts show the stored frequency name and the stored days, with every day box
            // enabled.
            Open(1, new ScheduleItem { ScheduleTime = "21:15", Enabled = true, Weekly = true, Mon = true, Wed = true });

            Assert.Equal("Weekly", Get<ComboBox>("cmbFrequency").Text);
            Assert.Equal(new[] { true, false, true, false, false, false, false }, Days().Select(d => d.Checked));
            Assert.All(Days(), d => Assert.True(d.Enabled));
            Assert.Equal("21:15", Get<DateTimePicker>("SchedulePicker").Text);
        }

        [Fact]
        public void EnablingAndTheFrequencyListSwitchTheControls()
        {
            Open(1, new ScheduleItem { Daily = true });
            ComboBox frequency = Get<ComboBox>("cmbFrequency");
            // A disabled stored schedule leaves no frequency selected.
            Assert.Equal(-1, frequency.SelectedIndex);

            // Enabling turns on the list and time and picks Daily, which disables the day boxes
            // and sets the daily caption.
            Get<CheckBox>("chkEnable").Checked = true;
            Assert.True(frequency.Enabled && Get<DateTimePicker>("SchedulePicker").Enabled);
            Assert.Equal("Daily", frequency.Text);
            Assert.All(Days(), d => Assert.False(d.Enabled));
            Assert.Equal("Perform backups everyday of the week.", Get<Label>("lblCaption").Text);

            // Index 1 is the weekly choice: day boxes become usable, all unticked.
            frequency.SelectedIndex = 1;
            Assert.All(Days(), d => Assert.True(d.Enabled && !d.Checked));
            Assert.Equal("Perform backups on days you have selected during the week.", Get<Label>("lblCaption").Text);

            // Disabling switches the list, time and days off again.
            Get<CheckBox>("chkEnable").Checked = false;
            Assert.False(frequency.Enabled || Get<DateTimePicker>("SchedulePicker").Enabled);
            Assert.All(Days(), d => Assert.False(d.Enabled));
        }

        [Fact]
        public void OkWithoutADayShowsTheErrorAndSavesNothing()
        {
            Open(1, new ScheduleItem { ScheduleTime = "01:00", Enabled = true, Weekly = true });

            // One box, answered OK, is expected.
            List<string> boxes = UI.AnswerMessageBoxes(Get<Button>("btnOK").PerformClick, DialogResult.OK);

            Assert.Equal(new[] { "Schedule Error: Sorry, you must first select a day that you want to backup on!" }, boxes);
            Assert.False(dialog.IsDisposed);
            // The dialog stays open and Monday remains false, so nothing was saved.
            Assert.False(Stored().Mon);
        }

        [Fact]
        public void OkSavesTheScheduleAndRaisesSchStatus()
        {
            Open(0, new ScheduleItem { ScheduleTime = "07:30", Enabled = true });
            // Layout 0 ticks every day, so Monday and Sunday are saved without being clicked.
            Get<CheckBox>("chkMonthly").Checked = true;
            bool? raised = null;
            dialog.schStatus += (status, serviceStatus, firstRun, e) => raised = status;

            // No service manager here: the dialog offers to start the service, then cannot find it.
            List<string> boxes = UI.AnswerMessageBoxes(Get<Button>("btnOK").PerformClick,
                DialogResult.Yes, DialogResult.OK);

            Assert.Equal(new[] {
                "RBack Service Controller: The RBack Service is not running, Would you like to start it now ?",
                "RBack Service Controller Error: There was a problem finding the RBack Service." }, boxes);
            ScheduleItem saved = Stored();
            // The saved row holds Enabled, Monthly, both ends of the week and the time.
            Assert.True(saved.Enabled && saved.Monthly && saved.Mon && saved.Sun);
            Assert.Equal("07:30", saved.ScheduleTime);
            // schStatus reports true and the dialog closes itself.
            Assert.True(raised);
            Assert.True(dialog.IsDisposed);
            // The status window shown while starting the service is closed again.
            Assert.Empty(Application.OpenForms.OfType<frmStatus>());
        }

        [Fact]
        public void OkSavesADisabledScheduleWithoutADay()
        {
            Open(1, new ScheduleItem { ScheduleTime = "01:00" });
            bool? raised = null;
            dialog.schStatus += (status, serviceStatus, firstRun, e) => raised = status;

            // Two boxes answered, No then OK; neither may be the day error, since a disabled
            // schedule needs no day.
            List<string> boxes = UI.AnswerMessageBoxes(Get<Button>("btnOK").PerformClick,
                DialogResult.No, DialogResult.OK);

            Assert.DoesNotContain(boxes, b => b.StartsWith("Schedule Error"));
            // schStatus reports false for the disabled schedule, and the dialog still closes.
            Assert.False(raised);
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void CancelHidesWithoutSaving()
        {
            Open(0, new ScheduleItem { ScheduleTime = "07:30" });
            Get<CheckBox>("chkEnable").Checked = true;
            // Cancel hides the dialog and the stored Enabled stays false despite the ticked box.
            Get<Button>("btnCancel").PerformClick();
            Assert.False(dialog.Visible);
            Assert.False(Stored().Enabled);
        }
    }

    public class StatusWindowTests : IDisposable
    {
        readonly frmStatus status = new frmStatus();

        public StatusWindowTests()
        {
            status.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            if (!status.IsDisposed)
                status.Dispose();
        }

        T Get<T>(string name) { return UI.Field<T>(status, name); }

        /// <summary>
        /// Calls every setter, so Shows can check all controls at once.
        /// </summary>
        void SetEveryControl(string text, int level, bool progress)
        {
            status.statusCaption(text);
            status.fileNameCopying(text + ".txt");
            status.fileSizeCopied(text + " KB");
            status.SetMaximum(20);
            status.SetTotalMax(30);
            status.progressLevel(level);
            status.totalLevel(level + 1);
            status.enableProgressLevel(progress);
        }

        bool Shows(string text, int level, bool progress)
        {
            // Both status labels take the caption, and exactly one of the two panels is visible.
            return Get<Label>("lblStatus").Text == text && Get<Label>("lblStatusProgress").Text == text &&
                Get<Label>("lblFile").Text == text + ".txt" && Get<Label>("lblSize").Text == text + " KB" &&
                Get<ProgressBar>("StatusLevel").Maximum == 20 && Get<ProgressBar>("statusTotal").Maximum == 30 &&
                Get<ProgressBar>("StatusLevel").Value == level && Get<ProgressBar>("statusTotal").Value == level + 1 &&
                Get<Panel>("panelProgress").Visible == progress && Get<Panel>("panelLabel").Visible == !progress;
        }

        [Fact]
        public void DelegatesChangeTheirControlsFromAnyThread()
        {
            SetEveryControl("Copying", 5, true);
            Assert.True(Shows("Copying", 5, true));

            // Whatever thread calls, the controls change on the window's own thread.
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            // Thread IDs of every visibility change, to show where the changes run.
            List<int> changedOn = new List<int>();
            EventHandler record = (s, e) => changedOn.Add(Thread.CurrentThread.ManagedThreadId);
            Get<Panel>("panelProgress").VisibleChanged += record;
            Get<Button>("btnCancel").VisibleChanged += record;
            // A worker thread calls every setter plus cancelButton(false), changing the panel and
            // the button.
            Thread worker = new Thread(() => { SetEveryControl("Worker", 7, false); status.cancelButton(false); });
            worker.Start();
            // The worker's changes land only once the window's thread handles them, so the test
            // waits on the final state rather than joining the thread.
            UI.WaitFor(() => Shows("Worker", 7, false) && !Get<Button>("btnCancel").Visible);
            // Exactly two visibility changes, both on the window's thread.
            Assert.Equal(new[] { uiThread, uiThread }, changedOn);

            // Null and empty text both leave the labels empty.
            status.fileNameCopying(null);
            status.fileSizeCopied("");
            Assert.Equal("", Get<Label>("lblFile").Text + Get<Label>("lblSize").Text);
        }

        [Fact]
        public void PaintingRunsNoPostedCallback()
        {
            bool ran = false;
            // Refresh paints at once without running posted callbacks; the callback runs later,
            // once WaitFor lets messages through.
            status.BeginInvoke(new MethodInvoker(() => ran = true));
            status.Refresh();
            Assert.False(ran);
            UI.WaitFor(() => ran);
        }

        [Fact]
        public void ProgressBarsCapValuesAboveTheirMaximum()
        {
            // Both bars keep a maximum of 10 here, so 15 and 99 are both capped at 10.
            status.progressLevel(15);
            status.totalLevel(99);
            Assert.Equal(10, Get<ProgressBar>("StatusLevel").Value);
            Assert.Equal(10, Get<ProgressBar>("statusTotal").Value);
        }

        [Fact]
        public void IconNamesPickTheirImages()
        {
            // Seven 32 by 32 images, checked by UI.AssertBlank.
            ImageList images = Get<ImageList>("imageList1");
            Assert.Equal(7, images.Images.Count);
            Assert.Equal(new Size(32, 32), images.Images[6].Size);
            UI.AssertBlank(images);
            Color[] colours = { Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Cyan, Color.Magenta, Color.Black };
            // Solid colours replace the images, so the centre pixel shows which index each name
            // picks.
            images.Images.Clear();
            foreach (Color c in colours)
            {
                Bitmap bm = new Bitmap(32, 32);
                using (Graphics g = Graphics.FromImage(bm)) g.Clear(c);
                images.Images.Add(bm);
            }

            string[] names = { "Normal", "Search", "Upload", "Download", "AddFiles", "RemoveFiles", "Service" };
            PictureBox picture = Get<PictureBox>("pictureBox1");
            // Name i picks image i.
            for (int i = 0; i < names.Length; i++)
            {
                status.showIconStatus(names[i]);
                Assert.Equal(colours[i].ToArgb(), ((Bitmap)picture.Image).GetPixel(16, 16).ToArgb());
            }

            Image shown = picture.Image;
            // Names match by exact case: "normal" picks nothing and the picture is left unchanged.
            status.showIconStatus("normal");
            Assert.Same(shown, picture.Image);
        }

        [Fact]
        public void CancelRaisesCancelOperationAndCloseClosesTheWindow()
        {
            object sender = null;
            status.cancelOperation += (s, e) => sender = s;
            // Cancel raises cancelOperation with true as sender.
            Get<Button>("btnCancel").PerformClick();
            Assert.Equal(true, sender);

            // Closing from another thread still disposes the window.
            new Thread(() => status.closeStatusForm()).Start();
            UI.WaitFor(() => status.IsDisposed);
        }
    }

    public class HelperTests
    {
        [Fact]
        public void RestartServiceLeavesAServiceThatIsNotRunning()
        {
            // No service runs here, so the restart reports false.
            Assert.False(ServiceInformation.RestartService("RBackSrv"));
        }

        [Fact]
        public void CheckRootFolderTakesExactMonthAndDayAbbreviations()
        {
            // Only exact three-letter month or day names in title case pass; lower case, a full
            // name and null all fail.
            Assert.True(GeneralMethods.CheckRootFolder("Jan"));
            Assert.True(GeneralMethods.CheckRootFolder("Sun"));
            Assert.False(GeneralMethods.CheckRootFolder("jan"));
            Assert.False(GeneralMethods.CheckRootFolder("January"));
            Assert.False(GeneralMethods.CheckRootFolder(null));
        }

        [Fact]
        public void ConvertPathAddsTheDriveColonOnce()
        {
            // A single drive letter followed by a backslash gains a colon; a second pass leaves it
            // unchanged; "C" alone becomes "C:\".
            Assert.Equal(@"C:\Windows", GeneralMethods.ConvertPath(@"C\Windows"));
            Assert.Equal(@"C:\Windows", GeneralMethods.ConvertPath(GeneralMethods.ConvertPath(@"C\Windows")));
            Assert.Equal(@"C:\", GeneralMethods.ConvertPath("C"));
            // A "/" root keeps its slash and the backslashes after it become slashes; a first
            // segment longer than one letter is left as it is.
            Assert.Equal("/usr/bin", GeneralMethods.ConvertPath(@"/\usr\bin"));
            Assert.Equal("/", GeneralMethods.ConvertPath("/"));
            Assert.Equal("Windows", GeneralMethods.ConvertPath("Windows"));
        }
    }
}
