using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms, the shared database and the servers are used one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Temp
    {
        public static string Folder()
        {
            string path = Path.Combine(Path.GetTempPath(), "rbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string File(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }
    }

    static class UI
    {
        /// <summary>Pumps the message loop until the condition holds (or fails after 10 s).</summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "condition not met in time");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Raise(object control, string method, EventArgs e)
        {
            MethodInfo m = null;
            for (Type t = control.GetType(); m == null; t = t.BaseType)
                m = t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null);
            m.Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Runs action, answering each message box it shows with the next answer; returns the
        /// boxes seen, as "caption: text".
        /// </summary>
        public static List<string> AnswerMessageBoxes(Action action, params DialogResult[] answers)
        {
            List<string> seen = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.Modal && f.GetType().Name == "MessageBoxForm" && answered.Add(f))
                    {
                        seen.Add(f.Text + ": " + Field<string>(f, "msgbox_text"));
                        f.DialogResult = answers[seen.Count - 1];
                    }
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return seen;
        }

        /// <summary>Fails unless every pixel of every image in the list is fully transparent.</summary>
        public static void AssertBlank(ImageList images)
        {
            foreach (System.Drawing.Bitmap image in images.Images)
                for (int x = 0; x < image.Width; x++)
                    for (int y = 0; y < image.Height; y++)
                        Assert.Equal(0, image.GetPixel(x, y).A);
        }
    }
}
