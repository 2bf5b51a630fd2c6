// Small replacement for the Forms9Patch package (no registry serves it): only the members the app calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Forms9Patch
{
    /// <summary>
    /// A Xamarin.Forms button that raises Tapped (sender: the button) when clicked, e.g. through
    /// SendClicked(). OutlineColor is BorderColor and FontColor is TextColor.
    /// </summary>
    public class MaterialButton : Button
    {
        public event EventHandler Tapped;

        public MaterialButton()
        {
            Clicked += (sender, e) => Tapped?.Invoke(this, EventArgs.Empty);
        }

        public Color OutlineColor
        {
            get => BorderColor;
            set => BorderColor = value;
        }

        public Color FontColor
        {
            get => TextColor;
            set => TextColor = value;
        }
    }

    public enum GroupToggleBehavior { None, Radio, Multiselect }

    /// <summary>One segment of a MaterialSegmentedControl, shown as the MaterialButton VisualElement.</summary>
    public class Segment
    {
        readonly MaterialButton _button = new MaterialButton();

        public Segment()
        {
            _button.Tapped += (sender, e) => Control?.Tap(this);
        }

        internal MaterialSegmentedControl Control { get; set; }

        /// <summary>Raised when a tap selects this segment.</summary>
        public event EventHandler Selected;

        public Xamarin.Forms.ImageSource ImageSource
        {
            get => _button.ImageSource;
            set => _button.ImageSource = value;
        }

        public bool IsSelected { get; set; }

        public Color FontColor
        {
            get => _button.FontColor;
            set => _button.FontColor = value;
        }

        /// <summary>The MaterialButton that shows this segment.</summary>
        public VisualElement VisualElement => _button;

        internal void RaiseSelected() => Selected?.Invoke(this, EventArgs.Empty);
    }

    public class SegmentedControlEventArgs : EventArgs
    {
        public SegmentedControlEventArgs(int index, Segment segment)
        {
            Index = index;
            Segment = segment;
        }

        public int Index { get; }

        public Segment Segment { get; }
    }

    /// <summary>
    /// A row (or column) of segments, each shown as a MaterialButton in its content. A tap on a
    /// segment's button selects it (under Radio, only it), then raises the segment's Selected and
    /// SegmentSelected. Under Radio, a tap on the selected segment changes nothing.
    /// </summary>
    public class MaterialSegmentedControl : ContentView
    {
        readonly Xamarin.Forms.StackLayout _stack = new Xamarin.Forms.StackLayout { Spacing = 0 };
        double _fontSize = -1;

        public MaterialSegmentedControl()
        {
            Content = _stack;
            Segments.CollectionChanged += OnSegmentsChanged;
        }

        public event EventHandler<SegmentedControlEventArgs> SegmentSelected;

        public ObservableCollection<Segment> Segments { get; } = new ObservableCollection<Segment>();

        public GroupToggleBehavior GroupToggleBehavior { get; set; } = GroupToggleBehavior.Radio;

        public List<int> SelectedIndexes => Enumerable.Range(0, Segments.Count).Where(i => Segments[i].IsSelected).ToList();

        public List<Segment> SelectedSegments => Segments.Where(s => s.IsSelected).ToList();

        public double FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                foreach (Segment segment in Segments)
                    ApplyFontSize(segment);
            }
        }

        public StackOrientation Orientation
        {
            get => _stack.Orientation;
            set => _stack.Orientation = value;
        }

        public Color OutlineColor { get; set; } = Color.Default;

        public float OutlineWidth { get; set; }

        public float SeparatorWidth { get; set; }

        public float OutlineRadius { get; set; }

        public bool HasTightSpacing { get; set; }

        void ApplyFontSize(Segment segment)
        {
            if (_fontSize > 0)
                ((Button)segment.VisualElement).FontSize = _fontSize;
        }

        void OnSegmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (View button in _stack.Children.ToList())
                _stack.Children.Remove(button);
            foreach (Segment segment in Segments)
            {
                segment.Control = this;
                ApplyFontSize(segment);
                _stack.Children.Add((View)segment.VisualElement);
            }
            foreach (Segment segment in e.OldItems?.Cast<Segment>() ?? Enumerable.Empty<Segment>())
                if (!Segments.Contains(segment))
                    segment.Control = null;
        }

        internal void Tap(Segment segment)
        {
            int index = Segments.IndexOf(segment);
            if (index < 0)
                return;
            if (GroupToggleBehavior == GroupToggleBehavior.Radio)
            {
                if (segment.IsSelected)
                    return;
                foreach (Segment other in Segments)
                    other.IsSelected = other == segment;
            }
            else if (GroupToggleBehavior == GroupToggleBehavior.Multiselect)
            {
                segment.IsSelected = !segment.IsSelected;
            }
            segment.RaiseSelected();
            SegmentSelected?.Invoke(this, new SegmentedControlEventArgs(index, segment));
        }
    }
}
