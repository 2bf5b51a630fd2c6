// Small replacement for the MR.Gestures package (no registry serves it): only the members the app calls.
using System;

namespace MR.Gestures
{
    public class TapEventArgs : EventArgs
    {
    }

    /// <summary>A Xamarin.Forms view cell whose tap (Cell.OnTapped, e.g. from ListView.NotifyRowTapped) also raises Tapped.</summary>
    public class ViewCell : Xamarin.Forms.ViewCell
    {
        public new event EventHandler<TapEventArgs> Tapped;

        protected override void OnTapped()
        {
            base.OnTapped();
            Tapped?.Invoke(this, new TapEventArgs());
        }
    }

    /// <summary>A Xamarin.Forms list view.</summary>
    public class ListView : Xamarin.Forms.ListView
    {
    }
}
