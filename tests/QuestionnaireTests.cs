/*
 * Answers a questionnaire form automatically and checks the returned pairs, the panel width and
 * the lines sent to the master. AnswerWhenShown arms a 300 ms timer before PerformAction shows the
 * form. The tick fills every panel and clicks OK.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UniExpComponents.Tests
{
    public class QuestionnaireTests : Master
    {
        private Form Shown;

        /// <summary>
        /// Answers the open QuestionnaireForm once it is shown: the second option of each choice, "42" for each typed answer, then OK
        /// </summary>
        private void AnswerWhenShown()
        {
            Timer t = new Timer { Interval = 300 };
            t.Tick += (s, e) =>
            {
                t.Stop();
                // Single throws unless exactly one QuestionnaireForm is open; the form is kept in
                // Shown for layout checks after it closes.
                Form f = Shown = Application.OpenForms.OfType<QuestionnaireForm>().Single();
                // Choice panels get their second option, numbered 2; text panels get "42".
                foreach (Panel p in f.Controls.OfType<Panel>())
                    if (p.Controls[0] is TextBox)
                        p.Controls[0].Text = "42";
                    else
                        ((RadioButton)p.Controls[1]).Checked = true;
                f.Controls.OfType<Button>().Single().PerformClick();
            };
            t.Start();
        }

        [Fact]
        public void QuestionnaireAnswersAreLoggedWithTheScore()
        {
            c.GlobalVariables["ParticipantID"] = "P1";
            AnswerWhenShown();
            Assert.Equal("Mood:2;Tiredness:2;Comment:42", c.PerformAction("ActionCommand:LaunchQuestionnaire;Source:questionnaire.txt;LayoutWidth:500;RightMargin:30;ActionID:Q1"));
            // LayoutWidth from the action content is expected to reach every answer panel.
            Assert.All(Shown.Controls.OfType<Panel>(), p => Assert.Equal(500, p.Width));
            Received.ReadLine();
            Assert.Equal("[FOR_MASTER][Master]WriteLog#<Mood>Init:DateTime\tParticipantID\tSessionID\tConditionID\tTrialID\tActionID\tMood\tTiredness\tComment\tScore", Received.ReadLine());
            // Score 4 is the two choice answers, 2 + 2; the typed 42 adds nothing.
            Assert.Matches("^\\[FOR_MASTER\\]\\[Master\\]WriteLog#<Mood>[^\t]+\tP1\t\t\t\tQ1\t2\t2\t42\t4$", Received.ReadLine());
        }

        [Fact]
        public void InputIsSetAsVariable()
        {
            AnswerWhenShown();
            Assert.Equal("Age:42", c.PerformAction("ActionCommand:GetInput;Source:input.txt"));
            Received.ReadLine();
            Assert.Equal("[FOR_MASTER][Master]WriteLog#GetInput(Age):Age:42", Received.ReadLine());
            Assert.Equal("[FOR_ALL][]SetVariable#Age:42", Received.ReadLine());
        }
    }
}
