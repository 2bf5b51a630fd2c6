/*
 * Wraps an aspect-fit image in a tappable view and forwards each tap as Click, with the button
 * itself as sender and empty event args.
 */
using System;
using Xamarin.Forms;

namespace ZalleDex.Controls.Navigation
{
    /// <summary>
    /// An image button of the TitleBar: a tap raises Click.
    /// </summary>
    public class TitleBarButton : ContentView
    {
        private readonly Image _image = new Image { Aspect = Aspect.AspectFit };

        public event EventHandler Click;

        public ImageSource Source
        {
            get => _image.Source;
            set => _image.Source = value;
        }

        public TitleBarButton()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Click stays null until a page subscribes, so a tap before then does nothing.
            tapGestureRecognizer.Tapped += (s, e) => Click?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tapGestureRecognizer);
            Content = _image;
        }
    }
}
