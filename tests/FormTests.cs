/*
 * Runs PerformAction on display, media, countdown and time-pressure actions and checks the
 * returned result and how long each took. Audio counts as played when /tmp/sound-out.raw exists
 * with content after the action. A key press is sent through xdotool once the form is open.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UniExpComponents.Tests
{
    public class FormTests : Master
    {
        private long Played(string ActionContent)
        {
            // Removing the file first keeps output left by an earlier test from counting.
            File.Delete("/tmp/sound-out.raw");
            Assert.Equal("", c.PerformAction(ActionContent));
            return File.Exists("/tmp/sound-out.raw") ? new FileInfo("/tmp/sound-out.raw").Length : 0;
        }

        [Theory]
        [InlineData("ActionCommand:DisplayTextMessage;Text:Hello;Duration:0.3")]
        [InlineData("ActionCommand:ShowPicture;Source:picture.png;Duration:0.3")]
        public void FormClosesAfterDuration(string ActionContent)
        {
            Stopwatch w = Stopwatch.StartNew();
            // Forms closed by Duration return "" as their result.
            Assert.Equal("", c.PerformAction(ActionContent));
            Assert.InRange(w.ElapsedMilliseconds, 300, 3000);
        }

        [Fact]
        public void FormClosesOnKeyWithItsName()
        {
            Timer t = new Timer { Interval = 300 };
            // Fires 300 ms in, while the action's form is open; xdotool focuses that window and
            // presses space, whose KeyCode name is "Space".
            t.Tick += (s, e) => { t.Stop(); Process.Start("xdotool", "windowfocus --sync " + Application.OpenForms[0].Handle + " key space"); };
            t.Start();
            Assert.Equal("Space", c.PerformAction("ActionCommand:DisplayTextMessage;Text:Press a key"));
        }

        [Fact]
        public void AudioPlaysToTheEnd()
        {
            Assert.True(Played("ActionCommand:PlayAudio;Source:message.wav") > 0);
        }

        [Fact]
        public void VideoPlaysToTheEnd()
        {
            Stopwatch w = Stopwatch.StartNew();
            Assert.Equal("", c.PerformAction("ActionCommand:PlayVideo;Source:clip.avi"));
            Assert.InRange(w.ElapsedMilliseconds, 1000, 10000);
        }

        [Fact]
        public void CountdownEndsWithTimerEnded()
        {
            Assert.Equal("Yes", c.PerformAction("ActionCommand:SetCountdown;Duration:0.5"));
            // The countdown is expected to leave TimerEnded set to "Yes" in GlobalVariables as
            // well.
            Assert.Equal("Yes", c.GlobalVariables["TimerEnded"]);
        }

        [Fact]
        public void TimePressureEndsEarlyOnEndCondition()
        {
            c.GlobalVariables["Phase"] = "2";
            Stopwatch w = Stopwatch.StartNew();
            // Phase is already 2, so the first ticks end the action with "No" long before the 5 s
            // Duration.
            Assert.Equal("No", c.PerformAction("ActionCommand:SetTimePressure;Duration:5;EndCondition:Phase:2"));
            Assert.True(w.ElapsedMilliseconds < 3000);
        }

        [Fact]
        public void AuditoryMessagePlaysAndClosesAfterDuration()
        {
            Assert.True(Played("ActionCommand:DisplayAuditoryMessage;Source:message.wav;Duration:0.5") > 0);
        }
    }
}
