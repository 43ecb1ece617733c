/*
 * Holds the title, body and button text for a modal dialog, plus a Hide flag that is false unless
 * the constructor sets it.
 */
using System;

namespace SomeoneLikeMe
{
    public class ShowModalDialogEventArgs
    {
        public ShowModalDialogEventArgs(bool hide = false)
        {
            Hide = hide;
        }

        public String Title { get; set; }
        public String Body { get; set; }
        public String ButtonText { get; set; }
        public bool Hide { get; set; }
    }
}
