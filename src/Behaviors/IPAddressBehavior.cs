/*
 * On each text change, this behavior checks the Entry's text against an IPv4 pattern, publishes
 * the result through the read-only bindable IsValid, and colours invalid text red.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ZalleDex.Behaviors
{
    public class IPAddressBehavior : Behavior<Entry>
    {
        const string ipRegex = @"\A\s*(?:(?:25[0-5]|2[0-4]\d|[01]?\d?\d)\.){3}(?:25[0-5]|2[0-4]\d|[01]?\d?\d)(?::\d{1,5})?\s*\z";
        /// <summary>
        /// The key stays private, so only this class can set IsValid, while bindings read it
        /// through IsValidProperty. It defaults to false.
        /// </summary>
        static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(IPAddressBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text counts as invalid. If matching runs past 250 ms, Regex.IsMatch throws a
            // RegexMatchTimeoutException.
            IsValid = e.NewTextValue != null && Regex.IsMatch(e.NewTextValue, ipRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250));
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red; 
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
