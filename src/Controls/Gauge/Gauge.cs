/*
 * Draws a half-circle gauge as a background image with two thin needles and a round hub at their
 * base, placed with RelativeLayout constraints. NowValue and AvgValue each rotate one needle, and
 * IndicatorNowColor and IndicatorAVGColor color them. Values are clamped to 0–100 and mapped to a
 * rotation from -90 (pointing left) to 90 (pointing right), with 0 degrees straight up. Several
 * constraints depend on measured sizes, so each SizeChanged handler forces a new layout pass.
 */
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.Gauge
{
	public class Gauge : RelativeLayout
	{
		public Color IndicatorNowColor
		{
			get { return (Color)GetValue(IndicatorNowColorProperty); }
			set { SetValue(IndicatorNowColorProperty, value); }
		}

		public Color IndicatorAVGColor
		{
			get { return (Color)GetValue(IndicatorAVGColorProperty); }
			set { SetValue(IndicatorAVGColorProperty, value); }
		}

		public double NowValue
		{
			get { return (double)GetValue(NowValueProperty); }
			set { SetValue(NowValueProperty, value); }
		}

		public double AvgValue
		{
			get { return (double)GetValue(AvgValueProperty); }
			set { SetValue(AvgValueProperty, value); }
		}

		private BoxView _indicator;
		private BoxView _indicator2;
		/// <summary>
		/// Needle thickness, also used as the hub's stroke width.
		/// </summary>
		private int _indicatorWidth = 3;
		public Gauge()
		{
			{
				VerticalOptions = LayoutOptions.Start;

				var calibrationGauge = new Image()
				{
					Source = ImageSource.FromFile("gauge.png"),
					Aspect = Aspect.AspectFill
				};

				// AnchorY = 1 makes the needle pivot around its bottom end. The starting rotation
				// of -90 points it left, which matches a value of 0. The color is read from the
				// property because the change callback does not run for the default value.
				_indicator = new BoxView
				{
					AnchorY = 1,
					Rotation = -90,
					Color = IndicatorNowColor
				};

				_indicator2 = new BoxView
				{
					AnchorY = 1,
					Rotation = -90,
					Color = IndicatorAVGColor
				};

				var circle = new ShapeView()
				{
					ShapeType = ShapeType.Circle,
					StrokeColor = Color.Black,
					Color = Color.White,
					StrokeWidth = _indicatorWidth
				};

				// Centers the image horizontally at the top of the layout.
				Children.Add(
				   calibrationGauge,
				   Constraint.RelativeToParent(parent => parent.Width * 0.5 - calibrationGauge.Width * 0.5),
				   Constraint.RelativeToParent(parent => 0)
				);

				// The centering constraint uses the image's own width, which is known only after
				// measuring, so layout runs again once it changes.
				calibrationGauge.SizeChanged += (o, e) =>
				{
					ForceLayout();
				};

				// Both needles share the same placement and differ only in color and rotation.
				AddIndicator(_indicator, calibrationGauge);

				AddIndicator(_indicator2, calibrationGauge);

				// The hub's diameter is 20% of the needle height, and it is centered on the
				// needle's bottom center, the pivot point. It follows only _indicator, which has
				// the same placement as _indicator2.
				Children.Add(
					circle,
					Constraint.RelativeToView(_indicator, (parent, indicator) => indicator.X - circle.Width * 0.5 + indicator.Width * 0.5),
					Constraint.RelativeToView(_indicator, (parent, indicator) => indicator.Y + indicator.Height - circle.Height * 0.5),
					Constraint.RelativeToView(_indicator, (parent, indicator) => indicator.Height * 0.2),
					Constraint.RelativeToView(_indicator, (parent, indicator) => indicator.Height * 0.2));

				circle.SizeChanged += (o, e) =>
				{
					ForceLayout();
				};
			}
		}

		/// <summary>
		/// Places a needle 3 wide and 70% of the image height. It is centered horizontally on the
		/// image, with its bottom set half a needle width above the image's bottom edge.
		/// </summary>
		private void AddIndicator(BoxView indicator, Image calibrationGauge)
		{
			Children.Add(
				indicator,
				Constraint.RelativeToView(calibrationGauge, (parent, gauge) => gauge.X + (gauge.Width * 0.5) - indicator.Width * 0.5),
				Constraint.RelativeToView(calibrationGauge, (parent, gauge) => gauge.Y + gauge.Height - indicator.Height - indicator.Width * 0.5),
				Constraint.Constant(_indicatorWidth),
				Constraint.RelativeToView(calibrationGauge, (parent, gauge) => gauge.Height * 0.7));

			// Layout runs again when the needle's size changes, so the hub's constraints pick up
			// the new size.
			indicator.SizeChanged += (o, e) =>
			{
				ForceLayout();
			};
		}

		/// <summary>
		/// The change callback recolors the first needle. The default Green takes effect through
		/// the constructor's read of the property.
		/// </summary>
		public static readonly BindableProperty IndicatorNowColorProperty =
			BindableProperty.Create(
			propertyName: "IndicatorNowColor",
			returnType: typeof(Color),
			declaringType: typeof(Gauge),
			defaultValue: NornetixColor.Green,
			propertyChanged: (bindable, oldValue, newValue) => ((Gauge)bindable)._indicator.Color = (Color)newValue);

		public static readonly BindableProperty IndicatorAVGColorProperty =
			BindableProperty.Create(
			propertyName: "IndicatorAVGColor",
			returnType: typeof(Color),
			declaringType: typeof(Gauge),
			defaultValue: Color.Black,
			propertyChanged: (bindable, oldValue, newValue) => ((Gauge)bindable)._indicator2.Color = (Color)newValue);

		public static readonly BindableProperty NowValueProperty =
			BindableProperty.Create(
				propertyName: "NowValue",
				returnType: typeof(double),
				declaringType: typeof(Gauge),
				defaultValue: default(double),
				propertyChanged: HandleNowValueChanged);

		public static readonly BindableProperty AvgValueProperty =
			BindableProperty.Create(
				propertyName: "AvgValue",
				returnType: typeof(double),
				declaringType: typeof(Gauge),
				defaultValue: default(double),
				propertyChanged: HandleAvgValueChanged);

		/// <summary>
		/// Moves the first needle to the new value.
		/// </summary>
		private static void HandleNowValueChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var value = (double)newValue;
			var gauge = (Gauge)bindable;
			ValueChanged(gauge._indicator, value);
		}

		private static void HandleAvgValueChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var gauge = (Gauge)bindable;
			ValueChanged(gauge._indicator2, (double)newValue);
		}

		/// <summary>
		/// Clamps the value to 0–100 and animates the needle to the matching angle over 250 ms.
		/// </summary>
		private static void ValueChanged(BoxView indicator, double value)
		{
			if (value > 100.0)
			{
				value = 100.0;
			}

			if (value < 0)
			{
				value = 0;
			}

			// Maps 0–100 to -90..90 degrees: 0 gives -90, 50 gives 0, and 100 gives 90.
			var angle = (value * 1.8) - 90;

			var currentRotation = indicator.Rotation;

			// RelRotateTo turns by a relative amount, so the current rotation is subtracted. For
			// example, a needle at -90 given the value 25 (angle -45) turns by 45 degrees.
			indicator.RelRotateTo(angle - currentRotation, 250, Easing.CubicIn);
		}
	}
}
