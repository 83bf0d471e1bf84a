using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ELLEDEX.UI.Commons;
using Xunit;

namespace ELLEDEX.Tests.UI
{
    public class MessageBoxTests
    {
        // Shows the box on an STA thread and pumps its messages until it closes; a guard time ends the wait if it never does.
        internal static (string text, int width, int labelWidth, bool inside, long closedAfter) ShowAndWait(Action show, int time)
        {
            (string, int, int, bool, long) shown = (null, 0, 0, false, -1);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Mono starts a form's timer only on a thread that already has its message queue, as the app's UI thread has.
                    Application.DoEvents();
                    var watch = Stopwatch.StartNew();
                    show();
                    var form = Application.OpenForms.OfType<MessageForm>().Single();
                    var label = form.Controls.OfType<Label>().Single();
                    long closedAfter = -1;
                    form.FormClosed += (s, e) => closedAfter = watch.ElapsedMilliseconds;
                    while (closedAfter < 0 && watch.ElapsedMilliseconds < time + 5000)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    shown = (label.Text, form.Width, label.Width, form.ClientRectangle.Contains(label.Bounds), closedAfter);
                    form.Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(time + 20000), "message box thread did not end");
            Assert.Null(error);
            return shown;
        }

        [Fact]
        public void ShowsTheTextAndClosesAfterItsTime()
        {
            var shown = ShowAndWait(() => MMMessageBox.Show("Saved", 400), 400);
            Assert.Equal("Saved", shown.text);
            Assert.Equal(220, shown.width);
            Assert.True(shown.inside, "text outside the box");
            Assert.InRange(shown.closedAfter, 350, 4000);
        }

        [Fact]
        public void LongTextWidensTheBoxToTheLabelAtItsWidest()
        {
            var text = string.Concat(Enumerable.Repeat("The map could not be uploaded. ", 6));
            var shown = ShowAndWait(() => MMMessageBox.Show(text, 200), 200);
            Assert.Equal(250, shown.labelWidth);
            Assert.Equal(shown.labelWidth + 70, shown.width);
        }
    }
}
