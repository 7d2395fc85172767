using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit.Sdk;

namespace EvveRo.Tests
{
    /// <summary>
    /// Answers the program's message boxes and other modal dialogs as a user would, by closing them, so a
    /// test that reaches one goes on instead of waiting on the screen; what they said is kept in <see cref="Shown"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class DialogGuardAttribute : BeforeAfterTestAttribute
    {
        public static readonly List<string> Shown = new List<string>();
        [ThreadStatic] static Timer timer;

        public override void Before(MethodInfo methodUnderTest)
        {
            Shown.Clear();
            timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Shown.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + " " + box.Text + " (" + box.GetType().Name + ")");
                    box.Close();
                }
            };
            timer.Start();
        }

        public override void After(MethodInfo methodUnderTest)
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
