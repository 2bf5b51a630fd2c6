using System;
using Xamarin.Forms;
using ZalleDex.Renderers;

namespace ZalleDex.Controls.NornetixFrame
{
    /// <summary>
    /// The app's bordered card (a CustomFrame). Tapped is a handler that callers assign; once one
    /// is assigned, a tap on the frame calls it with the frame as sender. A frame without a handler
    /// leaves taps to what holds it, such as a list row.
    /// </summary>
    public class NornetixFrame : CustomFrame
    {
        private EventHandler _tapped;
        private TapGestureRecognizer _tapGestureRecognizer;

        public EventHandler Tapped
        {
            get { return _tapped; }
            set
            {
                if (_tapGestureRecognizer == null)
                {
                    _tapGestureRecognizer = new TapGestureRecognizer();
                    _tapGestureRecognizer.Tapped += (s, e) => _tapped?.Invoke(this, e);
                    GestureRecognizers.Add(_tapGestureRecognizer);
                }
                _tapped = value;
            }
        }
    }
}
