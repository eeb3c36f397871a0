/*
 * Checks the exact lines, in order, that one Delay action sends to the master.
 */
using Xunit;

namespace UniExpComponents.Tests
{
    public class NetworkTests : Master
    {
        [Fact]
        public void DelayIsReportedToTheMaster()
        {
            Assert.Equal("Delayed by 0.2", c.PerformAction("ActionCommand:Delay;Duration:0.2;StartSetting:A:1;EndSetting:B:2;ActionMark:3;ActionID:X"));
            Assert.Contains("C1 started action: ActionCommand:Delay", Received.ReadLine());
            Assert.Equal("[FOR_ALL][]SetVariable#A:1", Received.ReadLine());
            Assert.Equal("[MASTER_EVENT][Instrument]SetMark#Mark:3", Received.ReadLine());
            Assert.Equal("[MASTER_EVENT][Instrument]SetMark#Mark:3", Received.ReadLine());
            Assert.Equal("[FOR_ALL][]SetVariable#B:2", Received.ReadLine());
            Assert.Contains("finished action [Result#Delayed by 0.2]", Received.ReadLine());
            // No IDs are set, so four empty ID columns lie between the time and ActionID X.
            Assert.Matches(@"^\[FOR_MASTER\]\[Master\]WriteLog#<ActionTime>.*\t\t\t\t\tX\t", Received.ReadLine());
        }
    }
}
