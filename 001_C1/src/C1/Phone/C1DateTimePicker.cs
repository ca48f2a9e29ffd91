using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media; // for Color
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace C1.Phone
{
	/// <summary>
	/// The <see cref="C1HslColor"/> rapresent colors in accordance by the HSL method
	/// (hue, saturation, luminosity) rather than by the RGB method.
	/// </summary>
	public struct C1HslColor
	{
		// constants used to calculate hsl and rgb colors
		private const float half = 0.5f;
		private const float oneThird = 0.333333333f;
		private const float twoThirds = 0.666666667f;
		private const float oneSixth = 0.166666667f;
		private const float one255th = 0.003921569f;

		// fields
		private float _h;
		private float _s;
		private float _l;
		private byte _a;

		/// <summary>
		/// Creates an instance of <see cref="C1HslColor"/> using the provided hue, saturation
		/// and luninosity and the maximum opacity.
		/// </summary>
		/// <param name="h">
		/// Color hue
		/// </param>
		/// <param name="s">
		/// Color saturation
		/// </param>
		/// <param name="l">
		/// Color luminosity
		/// </param>
		public C1HslColor(float h, float s, float l)
		{
			// The constructors store values as given. Only the property setters clamp hue,
			// saturation and luminance to 0..1.
			_h = h;
			_s = s;
			_l = l;

			_a = 255;
		}

		/// <summary>
		/// Creates an instance of <see cref="C1HslColor"/> using the provided alpha,
		/// hue, saturation and luninosity values.
		/// </summary>
		/// <param name="a">
		/// Color alpha value (opacity)
		/// </param>
		/// <param name="h">
		/// Color hue
		/// </param>
		/// <param name="s">
		/// Color saturation
		/// </param>
		/// <param name="l">
		/// Color luminosity
		/// </param>
		public C1HslColor(byte a, float h, float s, float l)
		{
			_h = h;
			_s = s;
			_l = l;

			_a = a;  // Don't need to clamp

		}
		/// <summary>
		/// Creates an instance of <see cref="C1HslColor"/> using the provided <see cref="Color"/>.
		/// </summary>
		/// <param name="rgbColor">
		/// Color
		/// </param>
		public C1HslColor(Color rgbColor)
		{
			// rgb color channels
			byte red, green, blue;
			// rgb color channels in float (from 0 to one)
			float r, g, b;
			// max and min from rgb color
			byte max, min;

			// rgb channels
			red = rgbColor.R;
			green = rgbColor.G;
			blue = rgbColor.B;

			r = red * one255th;
			g = green * one255th;
			b = blue * one255th;

			_a = rgbColor.A;

			// Find Max and Min
			min = red < green ? (red < blue ? red : blue) : (green < blue ? green : blue);
			max = red > green ? (red > blue ? red : blue) : (green > blue ? green : blue);

			// store the min and max
			float min255th = min * one255th;
			float max255th = max * one255th;

			// Grays (max == min) keep hue 0. Returning early below also leaves their saturation at
			// 0, which avoids dividing by max - min = 0.
			_h = 0;
			if (max != min)
			{
				if (max == red)
				{
					// Hue is first found in sixths of the colour wheel (0 to 6), then scaled to
					// 0..1 below. For pure red (255,0,0), red is the max and g - b = 0, so the hue
					// is 0. For pure green (0,255,0), it is 2 + 0 = 2, which becomes 2/6 ≈ 0.333.
					_h = (g - b) / (max255th - min255th);
				}
				else if (max == green)
				{
					_h = 2f + (b - r) / (max255th - min255th);
				}
				else if (max == blue)
				{
					_h = 4f + (r - g) / (max255th - min255th);
				}
			}

			// When red is the max and blue is above green, the hue comes out negative. Adding 6
			// wraps it back onto the wheel; for example, -0.5 becomes 5.5, which scales to about
			// 0.917.
			if (_h < 0)
			{
				_h += 6f;
			}
			_h *= oneSixth;

			// calculate luminosity
			_l = (min255th + max255th) * half;

			// Check to see if we are gray
			if (max == min)
			{
				_s = 0;
				return;
			}

			// Saturation uses a different denominator on each side of mid-lightness, so the result
			// stays within 0..1. For (255,128,128), l ≈ 0.751 and s = (1 - 0.502) / (2 - 1.502) =
			// 1.
			if (_l <= half)
			{
				_s = ((max255th) - (min255th)) / ((max255th) + (min255th));
			}
			else
			{
				_s = (max255th - min255th) / (2f - max255th - min255th);
			}
		}
		/// <summary>
		/// Get or set hue of the <see cref="C1HslColor"/>.
		/// </summary>
		public float Hue
		{
			get { return _h; }
			// This clamps to 0..1, the same range the RGB constructor produces.
			set { _h = Math.Max(0.0f, Math.Min(1.0f, value)); }
		}
		/// <summary>
		/// Get or set saturation of the <see cref="C1HslColor"/>.
		/// </summary>
		public float Saturation
		{
			get { return _s; }
			set { _s = Math.Max(0.0f, Math.Min(1.0f, value)); }
		}
		/// <summary>
		/// Get or set luminosity of the <see cref="C1HslColor"/>.
		/// </summary>
		public float Luminance
		{
			get { return _l; }
			set { _l = Math.Max(0.0f, Math.Min(1.0f, value)); }
		}

		/// <summary>
		/// Get or set alpha value (opacity) of the <see cref="C1HslColor"/>.
		/// </summary>
		public byte Alpha
		{
			get { return _a; }
			set { _a = value; }
		}

		/// <summary>
		///  Returns a lighter color or darker
		///  (value 0 produce the original color).
		/// </summary>
		/// <param name="percent">
		/// The percentage must be between -100 to 100 and producing lighter/darker colors
		/// accordingly.
		/// </param>
		/// <returns></returns>
		internal C1HslColor Lighter(int percent)
		{
			float luminosity = _l;

			// A positive percent moves luminosity toward 1 by that share of the remaining gap, and
			// a negative one scales it toward 0. With l = 0.4, 50 gives 0.4 + 0.6 * 0.5 = 0.7, and
			// -50 gives 0.4 - 0.2 = 0.2.
			if (percent < 0)
			{
				luminosity += (luminosity * percent * 0.01f);
			}
			else
			{
				luminosity += ((1.0f - luminosity) * percent * 0.01f);
			}

			// The three-argument constructor sets alpha to 255, so the result is always fully
			// opaque whatever _a was. ModifyLuminance keeps the alpha instead.
			return new C1HslColor(_h, _s, luminosity);
		}

		/// <summary>
		/// Returns a darker color or lighter
		/// (value 0 produce the original color).
		/// </summary>
		/// <param name="percent">
		/// The percentage must be between -100 to 100 and producing darker/lighter colors
		/// accordingly.
		/// </param>
		internal C1HslColor Darker(int percent)
		{
			float luminosity = _l;

			// This mirrors Lighter. With l = 0.4, 50 gives 0.2 and -50 gives 0.7. The result is
			// fully opaque, as in Lighter.
			if (percent < 0)
			{
				luminosity -= ((1.0f - luminosity) * percent * 0.01f);
			}
			else
			{
				luminosity -= (luminosity * percent * 0.01f);
			}

			return new C1HslColor(_h, _s, luminosity);
		}

		/// <summary>
		/// Modifies luminosity of the color by the given percentage.
		/// </summary>
		/// <param name="percent">
		/// Percentage from -1 to 1
		/// </param>
		/// <returns>
		/// New color.
		/// </returns>
		internal C1HslColor ModifyLuminance(float percent)
		{
			if (percent < -1.0f || percent > 1.0f)
				throw new ArgumentException("The percent parameter must be between -1 and 1");

			float luminosity = _l;

			// With l = 0.4, percent 0.5 gives 0.7 and percent -0.5 gives 0.2. Alpha is carried
			// over unchanged.
			if (percent > 0)
			{
				luminosity += ((1.0f - luminosity) * percent);
			}
			else
			{
				luminosity += (luminosity * percent);
			}

			return new C1HslColor(_a, _h, _s, luminosity);
		}

		/// <summary>
		/// Modifies saturation of the color by the given percentage.
		/// </summary>
		/// <param name="percent">
		/// Percentage from -1 to 1
		/// </param>
		/// <returns>
		/// New color.
		/// </returns>
		internal C1HslColor ModifySaturation(float percent)
		{
			if (percent < -1.0f || percent > 1.0f)
				throw new ArgumentException("The percent parameter must be between -1 and 1");

			float saturation = _s;


			if (percent > 0)
			{
				saturation += ((1.0f - saturation) * percent);
			}
			else
			{
				saturation += (saturation * percent);
			}

			return new C1HslColor(_a, _h, saturation, _l);
		}

		/// <summary>
		/// Modifies hue of the color by the given percentage.
		/// </summary>
		/// <param name="percent">
		/// Percentage from -1 to 1
		/// </param>
		/// <returns>
		/// New color.
		/// </returns>
		internal C1HslColor ModifyHue(float percent)
		{
			if (percent < -1.0f || percent > 1.0f)
				throw new ArgumentException("The percent parameter must be between -1 and 1");

			float hue = _h;

			// Hue is scaled toward 1 or toward 0 rather than rotated around the wheel. With h =
			// 0.5, percent 0.5 gives 0.75 and percent -0.5 gives 0.25.
			if (percent > 0)
			{
				hue += (1.0f - hue) * percent;
			}
			else
			{
				hue += hue * percent;
			}

			return new C1HslColor(_a, hue, _s, _l);
		}

		/// <summary>
		/// Converts <see cref="C1HslColor"/> to <see cref="Color"/>.
		/// </summary>
		/// <returns>
		/// Result color.
		/// </returns>
		internal Color ToColor()
		{
			return this.ToColor(Alpha);
		}

		/// <summary>
		/// Converts <see cref="C1HslColor"/> to <see cref="Color"/>.
		/// <param name="alpha">
		/// Alpha value (opacity)
		/// </param>
		/// </summary>
		/// <returns>
		/// Result color.
		/// </returns>
		internal Color ToColor(byte alpha)
		{
			// hue and luminosity
			float h, l;
			// constants using for calculate
			float magic, magicTwo;

			h = _h;
			l = _l;

			// magicTwo and magic are the upper and lower bounds that each channel moves between.
			// For h = 0, s = 1, l = 0.5, magicTwo = 1 and magic = 0, so red comes out as 255 and
			// green and blue as 0.
			magicTwo = l < half ? l * (_s + 1) : (l + _s) - (l * _s);

			magic = l + l - magicTwo;

			float tr, tg, tb;

			// Red sits one third of the wheel ahead of the hue and blue one third behind. Each is
			// wrapped back into 0..1 so that the same four-band lookup works for all three
			// channels.
			tr = h + oneThird;

			if (tr > 1)
			{
				tr = tr - 1;
			}
			tg = h;
			tb = h - oneThird;
			if (tb < 0)
			{
				tb = tb + 1;
			}

			// Each channel rises linearly below 1/6, stays at magicTwo up to 1/2, falls linearly
			// up to 2/3, and stays at magic after that.
			if (tr < oneSixth)
			{
				tr = ((magicTwo - magic) * tr * 6) + magic;
			}
			else if (tr < .5)
			{
				tr = magicTwo;
			}
			else if (tr < twoThirds)
			{
				tr = ((magicTwo - magic) * (twoThirds - tr) * 6) + magic;
			}
			else
			{
				tr = magic;
			}

			if (tg < oneSixth)
			{
				tg = ((magicTwo - magic) * tg * 6) + magic;
			}
			else if (tg < half)
			{
				tg = magicTwo;
			}
			else if (tg < twoThirds)
			{
				tg = ((magicTwo - magic) * (twoThirds - tg) * 6) + magic;
			}
			else
			{
				tg = magic;

			}

			if (tb < oneSixth)
			{
				tb = ((magicTwo - magic) * tb * 6) + magic;
			}
			else if (tb < half)
			{
				tb = magicTwo;
			}
			else if (tb < twoThirds)
			{
				tb = ((magicTwo - magic) * (twoThirds - tb) * 6) + magic;
			}
			else
			{
				tb = magic;
			}

			// Convert.ToByte rounds to the nearest byte and throws OverflowException for results
			// outside 0..255. The constructors do not clamp h, s or l, so only values kept within
			// 0..1 convert reliably.
			return Color.FromArgb(alpha, Convert.ToByte(tr * 255), Convert.ToByte(tg * 255), Convert.ToByte(tb * 255));
		}

		/// <summary>
		/// Converts the HSL colors to the <see cref="Color"/>.
		/// </summary>
		/// <param name="h">
		/// Color hue.
		/// </param>
		/// <param name="s">
		/// Color saturation.
		/// </param>
		/// <param name="l">
		/// Color luminosity.
		/// </param>
		/// <returns>
		/// Result color.
		/// </returns>
		internal static Color ToColor(float h, float s, float l)
		{
			C1HslColor hslColor = new C1HslColor(h, s, l);

			return hslColor.ToColor(255);
		}
	}
}
namespace C1.Phone
{
	/// <summary>Represents a control that allows the user to choose date or time.
	/// </summary> 
	[TemplatePart(Name = ButtonOKElementName, Type = typeof(Button))]
	[TemplatePart(Name = ButtonElementName, Type = typeof(Button))]
	[TemplatePart(Name = ButtonCancelElementName, Type = typeof(Button))]
	[TemplatePart(Name = TimeEditorElementName, Type = typeof(C1TimeSelector))]
	[TemplatePart(Name = SeparatorElementName, Type = typeof(FrameworkElement))]
	[TemplatePart(Name = DateLabelElementName, Type = typeof(TextBlock))]
	[TemplatePart(Name = PopupElementName, Type = typeof(C1Popup))]
	[TemplatePart(Name = DateEditorElementName, Type = typeof(C1DateSelector))]
	[TemplatePart(Name = TimeLabelElementName, Type = typeof(TextBlock))]
	public class C1DateTimePicker : Control, INotifyPropertyChanged
	{

		/// <summary>
		/// Names of template parts from .xaml file
		/// </summary>
		internal const string PopupElementName = "Popup";
		internal const string DateEditorElementName = "DateEditor";
		internal const string ButtonOKElementName = "ButtonOK";
		internal const string ButtonCancelElementName = "ButtonCancel";
		internal const string DateLabelElementName = "DateLabel";
		internal const string TimeLabelElementName = "TimeLabel";
		internal const string TimeEditorElementName = "TimeEditor";
		internal const string ButtonElementName = "Button";
		internal const string SeparatorElementName = "Separator";

		private bool _editingDate = true;
		internal bool _isLoaded = false;

		internal C1Popup _elementPopup;
		internal C1DateSelector _elementDateEditor;
		internal Button _elementButtonOK;
		internal Button _elementButtonCancel;
		internal TextBlock _elementDateLabel;
		internal TextBlock _elementTimeLabel;
		internal C1TimeSelector _elementTimeEditor;
		internal Button _elementButton;
		internal FrameworkElement _elementSeparator;

		/// <summary>Creates an instance of the <see cref="C1DateTimePicker"/> control.
		/// </summary>
		public C1DateTimePicker()
		{
			DefaultStyleKey = typeof(C1DateTimePicker);
			SetCustomDefaultValues();
		}

		#region internal methods

		private void SetCustomDefaultValues()
		{
			// This replaces the registered DateTime default, so a new picker shows the current
			// moment.
			SelectedDate = DateTime.Now;

			// The default time text drops seconds from the culture's long time pattern, so
			// "h:mm:ss tt" becomes "h:mm tt". This local value overrides the "t" default
			// registered for TimeFormat. It is taken once, from the culture current at
			// construction.
			string time = Culture.DateTimeFormat.LongTimePattern.Replace(":ss", "");
			this.TimeFormat = time;
		}

		private void OnAfterApplyTemplate()
		{
			this.UpdateEditMode();
		}

		private void OnEditModeChanged(C1DateTimePickerEditMode oldValue)
		{
			this.UpdateEditMode();
		}

		private void OnDateFormatChanged(string oldValue)
		{
			RaisePropertyChanged("SelectedDateString");
		}

		private void OnTimeFormatChanged(string oldValue)
		{
			RaisePropertyChanged("SelectedTimeString");
		}

		/// <summary>
		/// Culture information of this <see cref="C1DateTimePicker"/> control.
		/// </summary>
		private CultureInfo Culture
		{
			get
			{
				return CultureInfo.CurrentCulture;
			}
		}
		#endregion


		#region event handlers
		private void InitializeButtonPart()
		{
			_elementButton.Tap += (s, e) =>
			{
				// _editingDate records which editor the popup shows, so that the OK handler
				// commits the matching value. Time mode opens the time editor. Date and DateTime
				// modes open the date editor, unless in DateTime mode the tap lands directly on
				// the time label.
				_editingDate = (EditMode != C1DateTimePickerEditMode.Time);
				if (EditMode == C1DateTimePickerEditMode.DateTime && e.OriginalSource == _elementTimeLabel)
				{
					_editingDate = false;
				}

				// initialize 
				if (_elementDateEditor != null)
				{
					_elementDateEditor.Visibility = _editingDate ? Visibility.Visible : Visibility.Collapsed;
					// The editors are loaded from SelectedDate each time the popup opens, so
					// values left from a cancelled edit are discarded.
					_elementDateEditor.SelectedDate = SelectedDate;
				}
				if (_elementTimeEditor != null)
				{
					_elementTimeEditor.Visibility = _editingDate ? Visibility.Collapsed : Visibility.Visible;
					_elementTimeEditor.SelectedTime = SelectedDate.TimeOfDay;
				}

				// drop-down
				_elementPopup.IsOpen = true;
			};
		}

		private void InitializeButtonOKPart()
		{
			_elementButtonOK.Click += (s, e) =>
			{
				// Only the part being edited changes. Committing a date keeps the current hour and
				// minute, and committing a time keeps the current day. In both cases seconds and
				// anything finer are reset to 0.
				if (_editingDate)
				{
					DateTime date = _elementDateEditor.SelectedDate;
					SelectedDate = new DateTime(date.Year, date.Month, date.Day, SelectedDate.Hour, SelectedDate.Minute, 0);
				}
				else
				{
					TimeSpan time = _elementTimeEditor.SelectedTime;
					SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, time.Hours, time.Minutes, 0);
				}

				_elementPopup.IsOpen = false;
			};
		}

		private void InitializeButtonCancelPart()
		{
			// Cancel only closes the popup. SelectedDate is written only by OK, so it stays as it
			// was.
			_elementButtonCancel.Click += (s, e) =>
			{
				_elementPopup.IsOpen = false;
			};
		}


		private void OnSelectedDateChanged(DateTime oldValue)
		{
			// Both display strings are derived from SelectedDate, so both must be refreshed when
			// it changes.
			RaisePropertyChanged("SelectedDateString");
			RaisePropertyChanged("SelectedTimeString");
		}

		/// <summary>Selected date as string.
		/// </summary>
		public string SelectedDateString
		{
			// Formatting uses the current culture. The default "d" gives the culture's short date
			// pattern.
			get { return SelectedDate.ToString(DateFormat); }
		}

		/// <summary>Selected time as string.
		/// </summary>
		public string SelectedTimeString
		{
			get { return SelectedDate.ToString(TimeFormat); }
		}

		/// <summary>Raise PropertyChanged event.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so that a subscriber removed between the
			// null check and the call does not cause a null dereference.
			var handler = this.PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>This event occurs when you are changing properties of the control
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		private void UpdateEditMode()
		{
			if (_elementSeparator != null)
			{
				// The separator only shows in DateTime mode. Each label hides only in the mode
				// that excludes it. The labels and separator are optional template parts, hence
				// the null checks.
				_elementSeparator.Visibility = EditMode == C1DateTimePickerEditMode.DateTime ? Visibility.Visible : Visibility.Collapsed;
			}

			if (_elementTimeLabel != null)
			{
				_elementTimeLabel.Visibility = EditMode == C1DateTimePickerEditMode.Date ? Visibility.Collapsed : Visibility.Visible;
			}

			if (_elementDateLabel != null)
			{
				_elementDateLabel.Visibility = EditMode == C1DateTimePickerEditMode.Time ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		#region public properties

		/// <summary>Gets or sets selected date.
		/// </summary>
		public DateTime SelectedDate
		{
			get { return (DateTime)GetValue(SelectedDateProperty); }
			set { SetValue(SelectedDateProperty, value); }
		}

		/// <summary>Marks the <see cref="SelectedDate"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty SelectedDateProperty =
			DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(C1DateTimePicker), new PropertyMetadata(OnSelectedDatePropertyChanged));

		private static void OnSelectedDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateTimePicker dateTimePicker = d as C1DateTimePicker;
			DateTime oldV = (DateTime)e.OldValue;

			dateTimePicker.OnSelectedDateChanged(oldV);
		}

		/// <summary>Gets or sets the header of the control.
		/// </summary>
		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>Marks the <see cref="Header"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1DateTimePicker), null);

		/// <summary>Gets or sets the template that will be used to render the control's header.
		/// </summary>
		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		/// <summary>Marks the <see cref="HeaderTemplate"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(C1DateTimePicker), null);

		/// <summary>Gets or sets title of the control.
		/// </summary>
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>Marks the <see cref="Title"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(C1DateTimePicker), null);

		/// <summary>Gets or sets date format.
		/// </summary>
		public string DateFormat
		{
			get { return (string)GetValue(DateFormatProperty); }
			set { SetValue(DateFormatProperty, value); }
		}

		/// <summary>Marks the <see cref="DateFormat"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty DateFormatProperty =
			DependencyProperty.Register("DateFormat", typeof(string), typeof(C1DateTimePicker), new PropertyMetadata("d", OnDateFormatPropertyChanged));

		private static void OnDateFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateTimePicker dateTimePicker = d as C1DateTimePicker;
			string oldV = (string)e.OldValue;

			dateTimePicker.OnDateFormatChanged(oldV);
		}

		/// <summary>Gets or sets time format.
		/// </summary>
		public string TimeFormat
		{
			get { return (string)GetValue(TimeFormatProperty); }
			set { SetValue(TimeFormatProperty, value); }
		}

		/// <summary>Marks the <see cref="TimeFormat"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty TimeFormatProperty =
			DependencyProperty.Register("TimeFormat", typeof(string), typeof(C1DateTimePicker), new PropertyMetadata("t", OnTimeFormatPropertyChanged));

		private static void OnTimeFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateTimePicker dateTimePicker = d as C1DateTimePicker;
			string oldV = (string)e.OldValue;

			dateTimePicker.OnTimeFormatChanged(oldV);
		}

		/// <summary>Gets or sets mode of the editing.
		/// </summary>
		public C1DateTimePickerEditMode EditMode
		{
			get { return (C1DateTimePickerEditMode)GetValue(EditModeProperty); }
			set { SetValue(EditModeProperty, value); }
		}

		/// <summary>Marks the <see cref="EditMode"/> as a dependency property.
		/// </summary> 
		public static readonly DependencyProperty EditModeProperty =
			DependencyProperty.Register("EditMode",
									 typeof(C1DateTimePickerEditMode),
									 typeof(C1DateTimePicker),
									 new PropertyMetadata(C1DateTimePickerEditMode.DateTime, OnEditModePropertyChanged));

		private static void OnEditModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateTimePicker dateTimePicker = d as C1DateTimePicker;
			C1DateTimePickerEditMode oldV = (C1DateTimePickerEditMode)e.OldValue;

			dateTimePicker.OnEditModeChanged(oldV);
		}

		#endregion


		#region public methods

		/// <summary>When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="OnApplyTemplate"/> in Silverlight.
		/// </summary>
		public override void OnApplyTemplate()
		{
			string errors = string.Empty;
			base.OnApplyTemplate();
			// _isLoaded is set before the parts are looked up and reset to false if any required
			// part is missing or of the wrong type.
			_isLoaded = true;

			// Each lookup appends to errors rather than throwing, so one exception below can
			// report every missing part at once.
			_elementPopup = GetTemplateChild<C1Popup>(PopupElementName, true, ref errors);
			_elementDateEditor = GetTemplateChild<C1DateSelector>(DateEditorElementName, true, ref errors);
			_elementButtonOK = GetTemplateChild<Button>(ButtonOKElementName, true, ref errors);
			if (_elementButtonOK != null)
			{
				InitializeButtonOKPart();
			}
			_elementButtonCancel = GetTemplateChild<Button>(ButtonCancelElementName, true, ref errors);
			if (_elementButtonCancel != null)
			{
				InitializeButtonCancelPart();
			}
			// The labels and separator are optional. Missing ones are tolerated and skipped by
			// UpdateEditMode.
			_elementDateLabel = GetTemplateChild<TextBlock>(DateLabelElementName, false, ref errors);
			_elementTimeLabel = GetTemplateChild<TextBlock>(TimeLabelElementName, false, ref errors);
			_elementTimeEditor = GetTemplateChild<C1TimeSelector>(TimeEditorElementName, true, ref errors);
			_elementButton = GetTemplateChild<Button>(ButtonElementName, true, ref errors);
			if (_elementButton != null)
			{
				InitializeButtonPart();
			}
			_elementSeparator = GetTemplateChild<FrameworkElement>(SeparatorElementName, false, ref errors);

			if (!String.IsNullOrEmpty(errors))
			{
				_isLoaded = false;

				// In the designer a broken template does not throw. The control just stays
				// unloaded, and the edit mode is not applied.
				if (!DesignerProperties.GetIsInDesignMode(this))
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
																	  "Template cannot be applied to C1DateTimePicker.\nDetails: {0}", errors));
				}
			}
			else
			{
				// The edit mode is applied only after every required part was found.
				this.OnAfterApplyTemplate();
			}
		}


		/// <summary>Returns the required template part by the provided part name.
		/// Can return null if there is no template part with the given name.
		/// In such a case the method adds an error message to the errors parameter.
		/// </summary>
		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			DependencyObject element = GetTemplateChild(childName);
			// This records an error when a required part is absent or not of type T. The "as" cast
			// below then yields null.
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, element, required, ref errors);
			return element as T;
		}

		/// <summary>Returns a resource by the provided resource name.
		/// Can return null if there is no resource with the given name.
		/// In such a case the method adds an error message to the errors parameter.
		/// </summary>
		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors)
			where T : class
		{
			object element = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, element, required, ref errors);
			return element as T;
		}

		/// <summary>Returns a storyboard by the provided name.
		/// Can return null if there is no storyboard with the given name.
		/// In such a case the method adds an error message to the errors parameter.
		/// </summary>
		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}


		#endregion
	}
}
