using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Selmenex.Tests
{
    /// <summary>
    /// One thread for every Windows Forms test, as a host has one UI thread; tests run their body
    /// on it and pump its messages while they wait.
    /// </summary>
    public static class WinFormsThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static WinFormsThread()
        {
            var thread = new Thread(() =>
            {
                CloseMessageBoxes();
                foreach (Action action in work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            failure?.Throw();
        }

        /// <summary>
        /// Pumps messages until the condition holds, at most twenty seconds.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int millis = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(millis);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        private static readonly List<string> messageBoxes = new List<string>();

        /// <summary>
        /// Closes every message box that opens, as a user would, and keeps its text.
        /// </summary>
        private static void CloseMessageBoxes()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    lock (messageBoxes) messageBoxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text);
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The text of the next message box that opens after this call, or null while none has.
        /// </summary>
        public static Func<string> CatchMessageBox()
        {
            int seen;
            lock (messageBoxes) seen = messageBoxes.Count;
            return () => { lock (messageBoxes) return messageBoxes.Count > seen ? messageBoxes[seen] : null; };
        }
    }
}
