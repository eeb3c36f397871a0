/*
 * Runs one scripted experiment action at a time, given as a text of name/value pairs, and reports
 * its progress to a master over the network. PerformAction parses the text into the shared
 * ActionParams dictionary and may block on start conditions. It then broadcasts settings and
 * marks, and dispatches on ActionCommand to modal forms, questionnaires, delays, external programs
 * or the ExternalProcessing delegate. Last, it waits on end conditions and sends a tab-separated
 * timing log line. The forms receive the same GlobalVariables and ActionParams dictionaries by
 * reference. netw and GlobalVariables must be set before use; a null netw makes PerformAction show
 * an error and return an empty string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace UniExpComponents
{
    public class UniExpComponents
    {
        public delegate void ExternalProcessingDel(string ActionContent);  // parameter is the ActionContent
        /// <summary>
        /// Every status, log, mark and variable message goes out through netw.SendMessage, which is
        /// why PerformAction refuses to run without it.
        /// </summary>
        public UniExpCommon.UniExpNetwork netw;
        public CommonActionForm EventActionForm;
        public AuditoryForm EventAuditoryForm;
        public UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();
        /// <summary>
        /// Variable store read by the condition waits and handed by reference to every form;
        /// PerformAction writes TimerEnded into it and reads participant, session, condition and
        /// trial IDs from it for logging.
        /// </summary>
        public Dictionary<string, string> GlobalVariables;
        /// <summary>
        /// Reused on every call and passed by reference to the forms, so a form or questionnaire
        /// sees the parameters of the action parsed most recently.
        /// </summary>
        private Dictionary<string, string> ActionParams = new Dictionary<string, string>();
        /// <summary>
        /// Called only for ActionCommand values the switch does not match; it returns nothing, so
        /// Result stays empty after such an action unless the handler writes the public Result
        /// field.
        /// </summary>
        public ExternalProcessingDel ExternalProcessing;
        /// <summary>
        /// Reset to empty at the start of each PerformAction, filled by the chosen command, and
        /// returned.
        /// </summary>
        public string Result = "";
        public long ActionElapsedTime;
        public long ElapsedTimeAfterPreviousAction;
        /// <summary>
        /// The six f's give microsecond digits in the status messages; the tab-separated WriteLog
        /// times use the default DateTime format instead.
        /// </summary>
        public string DateTimeFormat = "yyyy-MM-dd HH:mm:ss:ffffff";
        
        public string PerformAction(string ActionContent)
        {
            // Checked first because every later step sends messages; nothing is parsed or logged
            // when netw is missing.
            if (netw == null)
            {
                MessageBox.Show("netw is not set for UniExpComponents.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }

            Result = "";  // default result
            string LogHeader;
            int ActionMark = -1;

            MyTools.GetPairs(ActionParams, ActionContent);

            // Content without an ActionCommand pair is ignored silently, before any wait or
            // message.
            if (!ActionParams.ContainsKey("ActionCommand"))
                return "";

            // A missing Source file cancels the action before any wait, except for RunProgram,
            // whose Source can carry arguments after the executable name and so need not name an
            // existing file.
            if (ActionParams.ContainsKey("Source"))
                if (File.Exists(ActionParams["Source"]) == false)
                {
                    if (ActionParams["ActionCommand"] != "RunProgram")
                    {
                        MessageBox.Show("Action not started because the specified source file " + ActionParams["Source"] + " is not found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return "";
                    }
                }

            // StartCondition and every key containing OrStartCondition, such as OrStartCondition2,
            // form one list; WaitForAnyCondition blocks until one of them holds.
            if (ActionParams.ContainsKey("StartCondition"))
            {
                List<string> conditions = new List<string>();
                conditions.Add(ActionParams["StartCondition"]);
                foreach (string p in ActionParams.Keys)
                {
                    if (p.Contains("OrStartCondition"))
                    {
                        conditions.Add(ActionParams[p]);
                    }
                }
                MyTools.WaitForAnyCondition(GlobalVariables, conditions);
            }
            // Taken after the start wait, so the logged start time and duration exclude time spent
            // waiting to begin.
            DateTime T2 = DateTime.Now;
            netw.SendMessage("[FOR_MASTER][Master]ShowStatusAndWriteLog#"
                + T2.ToString(DateTimeFormat) + " " + netw.LocalClientName + " started action: " + ActionContent);

            if (ActionParams.ContainsKey("StartSetting"))
            {
                netw.SendMessage("[FOR_ALL][]SetVariable#" + ActionParams["StartSetting"]);
            }

            // A non-integer ActionMark makes Convert.ToInt32 throw; the default of -1 means no
            // mark is sent.
            if (ActionParams.ContainsKey("ActionMark"))
            {
                ActionMark = Convert.ToInt32(ActionParams["ActionMark"]);
            }
            // The same mark is sent once before the command runs and once after it returns.
            if ((ActionMark >= 0) && (netw != null))
                netw.SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + ActionMark.ToString());

            switch (ActionParams["ActionCommand"])
            {
                case "Delay":
                    if (ActionParams.ContainsKey("Duration"))
                    {
                        // Duration is in seconds and may be fractional: "1.5" becomes 1500 ms,
                        // parsed with the current culture's decimal separator. Without Duration
                        // nothing waits and Result stays empty.
                        Thread.Sleep((int)(Convert.ToDouble(ActionParams["Duration"]) * 1000.0));
                        Result = "Delayed by " + ActionParams["Duration"];
                    }
                    break;
                case "LaunchQuestionnaire":
                    if (ActionParams.ContainsKey("Source"))
                        Result = LaunchQuestionnaire(ActionParams["Source"]);
                    else
                        MessageBox.Show("Source should be specified for LaunchQuestionnaire command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "GetInput":
                    if (ActionParams.ContainsKey("Source"))
                        Result = GetInput(ActionParams["Source"]);
                    else
                        MessageBox.Show("Source should be specified for GetInput command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "DisplayAuditoryMessage":
                    if (ActionParams.ContainsKey("Source"))
                    {
                        EventAuditoryForm = new AuditoryForm();
                        EventAuditoryForm.GlobalVariables = GlobalVariables;
                        EventAuditoryForm.ActionParams = ActionParams;
                        EventAuditoryForm.ShowDialog();
                        Result = EventAuditoryForm.Result;
                    }
                    else
                        MessageBox.Show("Source should be specified for DisplayAuditoryMessage command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // TimerEnded is cleared before the form opens and set to the form's result after
                // it closes, so a condition watching TimerEnded is met only once this timer's form
                // has finished.
                case "SetCountdown":
                case "SetTimePressure":
                    GlobalVariables["TimerEnded"] = "";
                    EventActionForm = new CommonActionForm();
                    EventActionForm.GlobalVariables = GlobalVariables;
                    EventActionForm.ActionParams = ActionParams;
                    EventActionForm.ShowDialog();
                    Result = EventActionForm.Result;
                    GlobalVariables["TimerEnded"] = Result;
                    break;
                case "DisplayTextMessage":
                    PerformCommonAction();
                    break;
                case "ShowPicture":
                    if (ActionParams.ContainsKey("Source"))
                        PerformCommonAction();
                    else
                        MessageBox.Show("Source should be specified for ShowPicture command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "PlayAudio":
                    if (ActionParams.ContainsKey("Source"))
                        PerformCommonAction();
                    else
                        MessageBox.Show("Source should be specified for PlayAudio command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "PlayVideo":
                    if (ActionParams.ContainsKey("Source"))
                        PerformCommonAction();
                    else
                        MessageBox.Show("Source should be specified for PlayVideo command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "RunProgram":
                    if (ActionParams.ContainsKey("Source"))
                    {
                        // Only when WaitForExit equals Yes is Source split into program and
                        // arguments and the process awaited; otherwise Source goes to
                        // Process.Start whole.
                        if (ActionParams.ContainsKey("WaitForExit") && (ActionParams["WaitForExit"] == "Yes"))
                            try
                            {
                                string FileToStart = ActionParams["Source"];
                                // Repeated spaces are collapsed, then the text is cut after the
                                // first "exe ": "C:\app.exe  -a  -b" becomes program "C:\app.exe"
                                // and arguments "-a -b". Source without "exe " starts with no
                                // arguments.
                                while (FileToStart.Contains("  "))
                                    FileToStart = FileToStart.Replace("  ", " ");
                                string Arguments = "";
                                if (FileToStart.Contains("exe "))
                                {
                                    int ArgumentsStart = FileToStart.IndexOf("exe ") + "exe ".Length;
                                    Arguments = FileToStart.Substring(ArgumentsStart);
                                    FileToStart = FileToStart.Substring(0, ArgumentsStart);
                                }
                                FileToStart = FileToStart.Trim();

                                // A Win32Exception from Process.Start only shows a message; p
                                // stays null and nothing is awaited.
                                Process p = null;
                                try
                                {
                                    if (Arguments == "")
                                        p = Process.Start(FileToStart);
                                    else
                                        p = Process.Start(FileToStart, Arguments);
                                }
                                catch (Win32Exception exc)  // error accessing the source
                                {
                                    MessageBox.Show(exc.Message + ": " + ActionParams["Source"], "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                // Blocks this thread until the program exits, then releases the
                                // process handle.
                                if (p != null)
                                    using (p)
                                        p.WaitForExit();
                            }
                            catch (ArgumentException exc)
                            {
                                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        else
                            try
                            {
                                // Started without waiting; the returned Process, which may be
                                // null, is disposed at once.
                                Process.Start(ActionParams["Source"])?.Dispose();
                            }
                            catch (Win32Exception exc)  // error accessing the source
                            {
                                MessageBox.Show(exc.Message + ": " + ActionParams["Source"], "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                    }
                    else
                        MessageBox.Show("Source should be specified for RunProgram command", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // Unknown commands go to ExternalProcessing with the unparsed content; without a
                // handler they do nothing.
                default:
                    if (ExternalProcessing != null)
                        ExternalProcessing(ActionContent);
                    break;
            }

            if ((ActionMark >= 0) && (netw != null))
                netw.SendMessage("[MASTER_EVENT][Instrument]SetMark#Mark:" + ActionMark.ToString());

            // The timer commands skip the end wait. For other commands, EndCondition plus every
            // key containing OrEndCondition form a list, and the wait ends when any one holds.
            if ((ActionParams["ActionCommand"] != "SetCountdown") && (ActionParams["ActionCommand"] != "SetTimePressure"))
                if (ActionParams.ContainsKey("EndCondition"))
                {
                    List<string> conditions = new List<string>();
                    conditions.Add(ActionParams["EndCondition"]);
                    foreach (string p in ActionParams.Keys)
                    {
                        if (p.Contains("OrEndCondition"))
                        {
                            conditions.Add(ActionParams[p]);
                        }
                    }
                    MyTools.WaitForAnyCondition(GlobalVariables, conditions);
                }

            // Broadcast after the end wait but before T3 is taken, so other clients see the end
            // setting before the finished status arrives.
            if ((ActionParams.ContainsKey("EndSetting")) && (netw != null))
            {
                netw.SendMessage("[FOR_ALL][]SetVariable#" + ActionParams["EndSetting"]);
            }

            // T3 follows the end wait, so the logged duration covers the command plus any end
            // wait: a T3 minus T2 of 2.5 s logs 2500.
            DateTime T3 = DateTime.Now;
            netw.SendMessage("[FOR_MASTER][Master]ShowStatusAndWriteLog#"
                + T3.ToString(DateTimeFormat) + " " + netw.LocalClientName + " finished action [Result#" + Result + "]: " + ActionContent);

            // Missing IDs leave empty fields but keep their tabs, so each log line has the same
            // columns: action time, participant, session, condition, trial, action ID, start, end
            // and milliseconds.
            LogHeader = "<ActionTime>" + DateTime.Now.ToString() + "\t";
            if (GlobalVariables.ContainsKey("ParticipantID"))
                LogHeader += GlobalVariables["ParticipantID"];
            LogHeader += "\t";
            if (GlobalVariables.ContainsKey("SessionID"))
                LogHeader += GlobalVariables["SessionID"];
            LogHeader += "\t";
            if (GlobalVariables.ContainsKey("ConditionID"))
                LogHeader += GlobalVariables["ConditionID"];
            LogHeader += "\t";
            if (GlobalVariables.ContainsKey("TrialID"))
                LogHeader += GlobalVariables["TrialID"];
            LogHeader += "\t";
            if (ActionParams.ContainsKey("ActionID"))
                LogHeader += ActionParams["ActionID"];

            netw.SendMessage("[FOR_MASTER][Master]WriteLog#" + LogHeader + "\t" + T2.ToString() + "\t" + T3.ToString()
                + "\t" + (long)(T3 - T2).TotalMilliseconds);

            return Result;
        }

        /// <summary>
        /// Shows the common action form for the current action and stores its result.
        /// </summary>
        public void PerformCommonAction()
        {
            EventActionForm = new CommonActionForm();
            EventActionForm.GlobalVariables = GlobalVariables;
            EventActionForm.ActionParams = ActionParams;
            // ShowDialog blocks until the form closes, so Result is read only after the action it
            // shows has ended.
            EventActionForm.ShowDialog();
            Result = EventActionForm.Result;
        }

        /// <summary>
        /// Waits until specified set of variables get the specified values
        /// </summary>
        public void WaitForCondition(string ConditionContent)
        {
            // Content without a colon holds no pairs and returns at once.
            if (ConditionContent.Contains(":") == false)
                return;

            Dictionary<string, string> Condition = new Dictionary<string, string>();
            MyTools.GetPairs(Condition, ConditionContent);
            // Keys are handled one after another, each wait finishing before the next begins; a
            // condition already met is not checked again later.
            foreach (string k in Condition.Keys)
            {
                if (k == "WaitForTime")
                {
                    // WaitForTime is a pause in seconds rather than a variable test; "2" sleeps
                    // 2000 ms, and StopAll is not checked during it.
                    Thread.Sleep((int)(Convert.ToDouble(Condition[k]) * 1000.0));
                    continue;
                }
                // Polls every 100 ms until the variable exists, returning early if StopAll is set.
                while (!GlobalVariables.ContainsKey(k))
                {
                    Thread.Sleep(100);
                    if (StopAll)
                        return;
                }
                string s = Condition[k];
                // The first character picks the test: "<5" waits while the value is at least 5,
                // ">5" waits while it is at most 5, and "=abc" or "abc" waits for the exact string
                // abc. Numeric tests parse both sides on every poll.
                switch (Condition[k][0])
                {
                    case '<':
                        s = s.Substring(1);
                        while ((Convert.ToDouble(GlobalVariables[k]) >= Convert.ToDouble(s)) && !StopAll)
                            Thread.Sleep(100);
                        break;
                    case '>':
                        s = s.Substring(1);
                        while ((Convert.ToDouble(GlobalVariables[k]) <= Convert.ToDouble(s)) && !StopAll)
                            Thread.Sleep(100);
                        break;
                    case '=':
                    default:
                        {
                            if (Condition[k].IndexOf("=") == 0)
                                s = Condition[k].Substring(1);
                            while ((GlobalVariables[k] != s) && !StopAll)
                                Thread.Sleep(100);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// True only when StopAll exists and equals "Yes" exactly; each polling loop in
        /// WaitForCondition checks it to abandon the wait.
        /// </summary>
        private bool StopAll
        {
            get { return GlobalVariables.ContainsKey("StopAll") && (GlobalVariables["StopAll"] == "Yes"); }
        }

        public string LaunchQuestionnaire(string QuestionnaireFileName)
        {
            UniExpQuestionnaire.UniExpQuestionnaire Q = new UniExpQuestionnaire.UniExpQuestionnaire();
            Q.ReadQuestionnaire(QuestionnaireFileName);
            // The header names six fixed columns, then the questionnaire's comma-separated
            // variable names as tab columns plus Score, so "Q1,Q2" adds Q1, Q2 and Score; with no
            // variable names a single Result column follows.
            string init = "DateTime\tParticipantID\tSessionID\tConditionID\tTrialID\tActionID\t";
            if (!string.IsNullOrEmpty(Q.VariableNames))
                init += Q.VariableNames.Replace(",", "\t") + "\tScore";
            else
                init += "Result";
            // Sent before the form opens and tagged with the questionnaire name, the same tag the
            // answers row from the other overload carries.
            netw.SendMessage("[FOR_MASTER][Master]WriteLog#<" + Q.Name + ">Init:" + init);
            return LaunchQuestionnaire(Q);
        }

        public string LaunchQuestionnaire(UniExpQuestionnaire.UniExpQuestionnaire q)
        {
            QuestionnaireForm qf = new QuestionnaireForm(q);
            RunQuestionnaire(qf);
            // Logs qf.Result with a timestamp under the name tag but returns qf.Answer, so the
            // logged row and the returned value come from different properties of the form.
            netw.SendMessage("[FOR_MASTER][Master]WriteLog#<" + q.Name + ">" + DateTime.Now.ToString(DateTimeFormat) + "\t" + qf.Result);
            return qf.Answer;
        }

        public string GetInput(string QuestionnaireFileName)
        {
            UniExpQuestionnaire.UniExpQuestionnaire Q = new UniExpQuestionnaire.UniExpQuestionnaire();
            Q.ReadQuestionnaire(QuestionnaireFileName);
            QuestionnaireForm qf = new QuestionnaireForm(Q);
            RunQuestionnaire(qf);
            // Unlike LaunchQuestionnaire, no header row is written; the answer is logged, then
            // broadcast verbatim as the body of a SetVariable message to all clients.
            netw.SendMessage("[FOR_MASTER][Master]WriteLog#GetInput(" + Q.Name + "):" + qf.Answer);
            netw.SendMessage("[FOR_ALL][]SetVariable#" + qf.Answer);            
            return qf.Answer;
        }

        /// <summary>
        /// Reads layout options from the current ActionParams, so they come from whichever action
        /// was parsed last; a non-integer size, width, margin or spacing makes Convert.ToInt32
        /// throw. ShowDialog blocks until the questionnaire closes.
        /// </summary>
        public void RunQuestionnaire(QuestionnaireForm qf)
        {
            qf.GlobalVariables = GlobalVariables;
            qf.ActionParams = ActionParams;
            if (ActionParams.ContainsKey("FontName"))
                qf.FontName = ActionParams["FontName"];
            if (ActionParams.ContainsKey("FontSize"))
                qf.FontSize = Convert.ToInt32(ActionParams["FontSize"]);
            if (ActionParams.ContainsKey("LayoutWidth"))
                qf.LayoutWidth = Convert.ToInt32(ActionParams["LayoutWidth"]);
            if (ActionParams.ContainsKey("LeftMargin"))
                qf.LeftMargin = Convert.ToInt32(ActionParams["LeftMargin"]);
            if (ActionParams.ContainsKey("RightMargin"))
                qf.RightMargin = Convert.ToInt32(ActionParams["RightMargin"]);
            if (ActionParams.ContainsKey("LineSpacing"))
                qf.LineSpacing = Convert.ToInt32(ActionParams["LineSpacing"]);
        
            qf.ShowDialog();
        }
    }
}
