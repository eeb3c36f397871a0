/*
 * Shows one action full screen and ends it by duration, key press, media end or condition.
 * ActionParams and GlobalVariables must be set before the form is shown. OnShown reads the
 * parameters, adds a label, progress bar, picture or VLC player, and starts a 100 ms ticker. For
 * plain displays, OnTick closes the form once Duration passes. For SetCountdown and
 * SetTimePressure it sets Result to "Yes" on timeout or "No" when an end condition holds;
 * otherwise it redraws the count or bar. OnKeyDown stores the key name except in timer mode, and
 * OnFormClosed stops the ticker and releases the player.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LibVLCSharp.Shared;

namespace UniExpComponents
{
    /// <summary>
    /// Shows a text, a picture, a sound, a video, a countdown or a time pressure bar for one action
    /// </summary>
    public class CommonActionForm : Form
    {
        /// <summary>
        /// Read on every tick by the end-condition check, so changes to this dictionary made while
        /// the form is open can end a timer.
        /// </summary>
        public Dictionary<string, string> GlobalVariables;
        public Dictionary<string, string> ActionParams;
        /// <summary>
        /// Stays "" when the form closes by duration or media end; otherwise it holds a key name,
        /// "Yes" or "No".
        /// </summary>
        public string Result = "";
        private UniExpTools.UniExpTools MyTools = new UniExpTools.UniExpTools();
        private List<string> EndConditions = new List<string>();
        private Timer Ticker = new Timer();
        private DateTime Start;
        /// <summary>
        /// -1 means no Duration was given: a plain display then closes only on a key or media end,
        /// and a timer gets "Yes" at its first tick.
        /// </summary>
        private double Duration = -1;
        private bool IsTimer;
        private Label Message;
        private ProgressBar Bar;
        private LibVLC VLC;
        private MediaPlayer Player;

        public CommonActionForm()
        {
            // Lets the form's OnKeyDown see keys even when a child control has focus.
            KeyPreview = true;
            WindowState = FormWindowState.Maximized;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            string Command = ActionParams["ActionCommand"];
            IsTimer = (Command == "SetCountdown") || (Command == "SetTimePressure");
            if (ActionParams.ContainsKey("Duration"))
                Duration = Convert.ToDouble(ActionParams["Duration"]);
            // Takes EndCondition and every key containing OrEndCondition (such as
            // OrEndCondition1), each as one alternative condition string.
            foreach (string k in ActionParams.Keys)
                if ((k == "EndCondition") || k.Contains("OrEndCondition"))
                    EndConditions.Add(ActionParams[k]);

            // A countdown gets a label even without Text because OnTick writes the remaining
            // seconds into it.
            if (ActionParams.ContainsKey("Text") || (Command == "SetCountdown"))
            {
                Message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 36) };
                if (ActionParams.ContainsKey("Text"))
                    Message.Text = ActionParams["Text"];
                Controls.Add(Message);
            }
            if (Command == "SetTimePressure")
            {
                // A 0 to 1000 scale gives the bar per-mille steps; it starts full.
                Bar = new ProgressBar { Dock = DockStyle.Top, Height = 40, Maximum = 1000, Value = 1000 };
                Controls.Add(Bar);
            }
            if (Command == "ShowPicture")
                Controls.Add(new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Image = Image.FromFile(ActionParams["Source"]) });
            if ((Command == "PlayAudio") || (Command == "PlayVideo"))
            {
                Core.Initialize();
                VLC = new LibVLC();
                Player = new MediaPlayer(VLC);
                // Draws the video into this form's window, which takes an X window id on Unix and
                // an HWND elsewhere.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Player.XWindow = (uint)Handle;
                else
                    Player.Hwnd = Handle;
                // BeginInvoke makes Close run on the form's UI thread rather than on the thread
                // that raises EndReached.
                Player.EndReached += (s, a) => BeginInvoke(new Action(Close));
                Player.Play(new Media(VLC, ActionParams["Source"]));
            }

            // Set after pictures and media are loaded, so loading time is not counted against
            // Duration.
            Start = DateTime.Now;
            Ticker.Interval = 100;
            Ticker.Tick += OnTick;
            Ticker.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // With Duration 0.5 and 0.2 s elapsed, SecondsLeft is 0.3.
            double SecondsLeft = Duration - (DateTime.Now - Start).TotalSeconds;
            if (!IsTimer)
            {
                if ((Duration >= 0) && (SecondsLeft <= 0))
                    Close();
                return;
            }
            // Timeout is checked before the end conditions, so it wins when both hold. Duration 5
            // with 2.5 s left sets the bar to 1000 * 2.5 / 5 = 500; a countdown with 0.3 s left
            // shows Math.Ceiling(0.3) = 1.
            if (SecondsLeft <= 0)
                Result = "Yes";
            else if ((EndConditions.Count > 0) && MyTools.AnyConditionHolds(GlobalVariables, EndConditions, Start))
                Result = "No";
            else if (Bar != null)
                Bar.Value = (int)(Bar.Maximum * SecondsLeft / Duration);
            else
                Message.Text = Math.Ceiling(SecondsLeft).ToString();
            if (Result != "")
                Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Timers end only by time or condition, so key presses are ignored.
            if (IsTimer)
                return;
            Result = e.KeyCode.ToString();
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Ticker.Stop();
            if (Player != null)
            {
                Player.Stop();
                Player.Dispose();
                // The LibVLC instance is disposed only after the player built on it.
                VLC.Dispose();
            }
            base.OnFormClosed(e);
        }
    }
}
