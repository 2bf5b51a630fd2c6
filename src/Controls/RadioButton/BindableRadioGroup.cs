using System;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.RadioButton
{
    /// <summary>
    /// A group of CustomRadioButtons of which one at a time is checked. A tap on a button checks it,
    /// unchecks the others and raises CheckedChanged with the button as sender and its index.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        public int SelectedIndex { get; private set; } = -1;

        public event EventHandler<int> CheckedChanged;

        public BindableRadioGroup(BindableRadioGroupOrientation orientation)
        {
            Orientation = orientation == BindableRadioGroupOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal;
        }

        public void Add(CustomRadioButton button)
        {
            button.Id = Children.Count;
            button.Tapped += (s, e) =>
            {
                Check(button.Id);
                CheckedChanged?.Invoke(button, button.Id);
            };
            Children.Add(button);
        }

        public void Check(int index)
        {
            SelectedIndex = index;
            foreach (CustomRadioButton button in Children)
                button.Checked = button.Id == index;
        }
    }
}
