using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Galnofen.Tests
{
    // Answers the modal message boxes an action opens, from inside the process: each box that
    // opens (a Form in Application.OpenForms under Mono) gets the next answer, OK once they run
    // out, and its text is recorded.
    static class MessageBoxes
    {
        public static List<string> Answer(Action action, params DialogResult[] answers)
        {
            var texts = new List<string>();
            var next = new Queue<DialogResult>(answers);
            using (var timer = new Timer { Interval = 20 })
            {
                // The timer ticks on this thread inside the box's own modal loop.
                timer.Tick += delegate
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.DialogResult = next.Count > 0 ? next.Dequeue() : DialogResult.OK;
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }
    }
}
