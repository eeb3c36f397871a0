/*
 * Times PerformAction on Delay actions whose start or end conditions are met late, either by a
 * timer or by another thread changing GlobalVariables 300 ms in. The other tests check that
 * RunProgram waits for exit, that other content reaches ExternalProcessing, and which lines reach
 * the master. Each test gets its own components instance and loopback master from Master.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace UniExpComponents.Tests
{
    public class ActionTests : Master
    {
        private long Milliseconds(string ActionContent)
        {
            // Measures PerformAction's whole wall time, including any wait for conditions.
            Stopwatch w = Stopwatch.StartNew();
            c.PerformAction(ActionContent);
            return w.ElapsedMilliseconds;
        }

        private void SetLater(string Name, string Value)
        {
            // The write lands 300 ms later from another thread, which is why the asserted ranges
            // start at 300.
            new Thread(() => { Thread.Sleep(300); c.GlobalVariables[Name] = Value; }).Start();
        }

        [Fact]
        public void StartConditionWaitsForAnyCondition()
        {
            // Go is never set, so only the 0.3 s WaitForTime alternative can start the action.
            Assert.InRange(Milliseconds("ActionCommand:Delay;Duration:0;StartCondition:Go:Yes;OrStartCondition1:WaitForTime:0.3"), 300, 1500);
        }

        [Fact]
        public void EndConditionWaitsUntilTheVariableIsGreater()
        {
            c.GlobalVariables["Count"] = "2";
            SetLater("Count", "3");
            // 2 is not greater than 2, so the wait lasts until SetLater makes Count 3.
            Assert.InRange(Milliseconds("ActionCommand:Delay;Duration:0;EndCondition:Count:>2"), 300, 1500);
        }

        [Fact]
        public void StopAllEndsTheWait()
        {
            SetLater("StopAll", "Yes");
            // Never is never set, so only StopAll becomes true and ends the wait.
            Assert.InRange(Milliseconds("ActionCommand:Delay;Duration:0;EndCondition:Never:Yes"), 300, 1500);
        }

        [Fact]
        public void RunProgramWaitsForExit()
        {
            string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Dir);
            string Program = Path.Combine(Dir, "run.exe"), Output = Path.Combine(Dir, "out.txt");
            // The script sleeps 0.3 s before writing its output, so the file exists right after
            // PerformAction only if the action waited for the program to exit.
            File.WriteAllText(Program, "#!/bin/sh\nsleep 0.3\necho done > \"$1/out.txt\"\n");
            Process.Start("chmod", "+x " + Program).WaitForExit();
            c.PerformAction("ActionCommand:RunProgram;Source:" + Program + " " + Dir + ";WaitForExit:Yes");
            Assert.True(File.Exists(Output));
        }

        [Fact]
        public void OtherCommandsGoToExternalProcessing()
        {
            string Got = null;
            c.ExternalProcessing = Content => Got = Content;
            c.PerformAction("ActionCommand:Beep;Tone:440");
            Assert.Equal("ActionCommand:Beep;Tone:440", Got);
        }

        [Fact]
        public void ActionWithoutCommandSendsNothing()
        {
            c.PerformAction("ActionCommand:Delay;Duration:0");
            // Content without ActionCommand is expected to return "".
            Assert.Equal("", c.PerformAction("Duration:0"));
            c.PerformAction("ActionCommand:Delay;Duration:0;ActionID:Y");
            // Skips the three lines the first Delay is expected to send. The next line must then
            // be the third action's start, showing the command-less action sent nothing.
            for (int i = 0; i < 3; i++)
                Received.ReadLine();
            Assert.EndsWith("started action: ActionCommand:Delay;Duration:0;ActionID:Y", Received.ReadLine());
        }
    }
}
