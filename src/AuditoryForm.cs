using System;
using System.Media;

namespace UniExpComponents
{
    /// <summary>
    /// Plays an auditory message once and waits for the participant's key, or for Duration
    /// </summary>
    public class AuditoryForm : CommonActionForm
    {
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            new SoundPlayer(ActionParams["Source"]).Play();
        }
    }
}
