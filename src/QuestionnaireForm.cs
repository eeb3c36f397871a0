/*
 * Builds one scrolling page from a questionnaire and collects its answers. OnLoad lays out, top to
 * bottom, a wrapped question label and an answer panel for each question, then an OK button. A
 * panel holds radio buttons for an Options entry and a text box otherwise. The public layout
 * fields must be set before the form loads. OKClick reads the panels in question order. It joins
 * Variable:value pairs into Answer, builds a tab-separated Result row of IDs, answers and a score,
 * then closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace UniExpComponents
{
    /// <summary>
    /// Asks the questions of a questionnaire, each answered by typing or by choosing an option
    /// </summary>
    public class QuestionnaireForm : Form
    {
        /// <summary>
        /// GlobalVariables and ActionParams supply the ID columns; a missing key gives an empty
        /// column, but both must be non-null when OK is clicked.
        /// </summary>
        public Dictionary<string, string> GlobalVariables;
        public Dictionary<string, string> ActionParams;
        public string FontName = "Arial";
        public int FontSize = 12;
        public int LayoutWidth = 600;
        public int LeftMargin = 20;
        /// <summary>
        /// Used as the AutoScrollMargin width: extra space kept right of the widest control when
        /// the page scrolls.
        /// </summary>
        public int RightMargin = 0;
        public int LineSpacing = 10;
        public string Result = "";
        public string Answer = "";
        private UniExpQuestionnaire.UniExpQuestionnaire Questionnaire;
        /// <summary>
        /// Entry i belongs to Questionnaire.Questions[i]; OKClick relies on this order to pair
        /// values with Variable names.
        /// </summary>
        private List<Panel> Answers = new List<Panel>();

        public QuestionnaireForm(UniExpQuestionnaire.UniExpQuestionnaire q)
        {
            Questionnaire = q;
            AutoScroll = true;
            WindowState = FormWindowState.Maximized;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Font = new Font(FontName, FontSize);
            Text = Questionnaire.Name;
            AutoScrollMargin = new Size(RightMargin, 0);
            int NextTop = LineSpacing;
            foreach (Dictionary<string, string> Q in Questionnaire.Questions)
            {
                Label L = new Label { Text = Q["Question"], Left = LeftMargin, Top = NextTop, Width = LayoutWidth };
                // Measured with word wrap at LayoutWidth, so a long question's panel starts below
                // all of its wrapped lines.
                L.Height = TextRenderer.MeasureText(L.Text, Font, new Size(LayoutWidth, 0), TextFormatFlags.WordBreak).Height;
                Panel P = new Panel { Left = LeftMargin, Top = L.Bottom + LineSpacing, Width = LayoutWidth };
                // Options are split on commas and stacked by count; with a font height of 18 and
                // LineSpacing 10, the third option sits at top 2 * 28 = 56.
                if (Q.ContainsKey("Options"))
                    foreach (string o in Q["Options"].Split(','))
                        P.Controls.Add(new RadioButton { Text = o.Trim(), Top = P.Controls.Count * (Font.Height + LineSpacing), Width = LayoutWidth, Height = Font.Height + 4 });
                else
                    P.Controls.Add(new TextBox { Width = LayoutWidth });
                // The panel ends at the bottom of its last control, the text box or the lowest
                // radio button.
                P.Height = P.Controls[P.Controls.Count - 1].Bottom;
                Controls.Add(L);
                Controls.Add(P);
                Answers.Add(P);
                NextTop = P.Bottom + LineSpacing;
            }
            Button OK = new Button { Text = "OK", Left = LeftMargin, Top = NextTop, AutoSize = true };
            OK.Click += OKClick;
            Controls.Add(OK);
        }

        private void OKClick(object sender, EventArgs e)
        {
            List<string> Pairs = new List<string>();
            List<string> Row = new List<string> { Get(GlobalVariables, "ParticipantID"), Get(GlobalVariables, "SessionID"),
                Get(GlobalVariables, "ConditionID"), Get(GlobalVariables, "TrialID"), Get(ActionParams, "ActionID") };
            int Score = 0;
            for (int i = 0; i < Answers.Count; i++)
            {
                string Value = "";
                // OnLoad adds only text boxes and radio buttons, so a control that is not a
                // TextBox is cast to RadioButton.
                foreach (Control c in Answers[i].Controls)
                    if (c is TextBox)
                        Value = c.Text;
                    else if (((RadioButton)c).Checked)
                    {
                        // Options are numbered from 1 by position: choosing the second of "a, b,
                        // c" gives "2" and adds 2 to Score. An unanswered choice stays "" and adds
                        // nothing.
                        int Chosen = Answers[i].Controls.IndexOf(c) + 1;
                        Value = Chosen.ToString();
                        Score += Chosen;
                    }
                // Yields pairs such as "Mood:2", joined with ';' into Answer.
                Pairs.Add(Questionnaire.Questions[i]["Variable"] + ":" + Value);
                Row.Add(Value);
            }
            // The score is the row's last column, after one column per question.
            Row.Add(Score.ToString());
            Answer = string.Join(";", Pairs);
            Result = string.Join("\t", Row);
            Close();
        }

        private static string Get(Dictionary<string, string> d, string k)
        {
            return d.ContainsKey(k) ? d[k] : "";
        }
    }
}
