using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace App.Printing
{
	/// <summary>
	/// A caption on the page. Its box is stored relative to the page: X and Y (the top-left
	/// corner) in fractions of the page width and height, the box width and the font size in
	/// fractions of the page width, so it looks the same in the preview and the export.
	/// </summary>
	internal class StyledText
	{
		public string Text;
		public Color Color;
		public Color BackgroundColor;
		public double BackgroundOpacity;
		public bool DrawShadow;
		public double ShadowXOffset;
		public double ShadowYOffset;
		public double ShadowBlur;
		public string FontFamilyName;
		public FontWeight FontWeight;
		public FontStyle FontStyle;
		public FontStretch FontStretch;
		public TextAlignment Alignment;
		public double X;
		public double Y;
		public double Width;
		public double FontSize;

		public StyledText()
		{
			Text = "Text";
			Color = Color.FromArgb(255, 0, 0, 0);
			BackgroundColor = Color.FromArgb(255, 255, 255, 255);
			// An opacity of 0 skips the background entirely, so the white default stays unseen.
			BackgroundOpacity = 0.0;
			DrawShadow = false;
			ShadowXOffset = 1.0;
			ShadowYOffset = 1.0;
			ShadowBlur = 1.0;
			FontFamilyName = "Arial";
			FontWeight = FontWeights.Normal;
			FontStyle = FontStyles.Normal;
			FontStretch = FontStretches.Normal;
			Alignment = TextAlignment.Center;
			X = 0.2;
			Y = 0.42;
			Width = 0.6;
			FontSize = 0.05;
		}

		/// <summary>The text laid out for a page of the given width.</summary>
		public FormattedText Format(double pageWidth)
		{
			// The floor keeps the em size at least 1 pixel even when FontSize or the page width is
			// 0. The default is 0.05 × 2400 = 120 on a 2400-wide page.
			double size = Math.Max(FontSize * pageWidth, 1.0);
			FontFamily family = new FontFamily(string.IsNullOrEmpty(FontFamilyName) ? "Arial" : FontFamilyName);
			FormattedText text = new FormattedText(Text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(family, FontStyle, FontWeight, FontStretch), size, new SolidColorBrush(Color), 1.0);
			// The wrap width never falls below one em, so a zero Width still lays out. The default
			// is 0.6 × 2400 = 1440.
			text.MaxTextWidth = Math.Max(Width * pageWidth, size);
			text.TextAlignment = Alignment;
			return text;
		}

		/// <summary>The caption's box on a w x h page: the laid-out text with a margin around it.</summary>
		public Rect GetBounds(FormattedText text, double width, double height)
		{
			// The margin is 0.15 em, so 0.15 × 0.05 × 2400 = 18 pixels by default.
			double margin = 0.15 * FontSize * width;
			// The box is at least one em high, so empty text still has a box to click.
			double textHeight = Math.Max(text.Height, FontSize * width);
			// The box uses MaxTextWidth, the full wrap width, rather than the measured line width,
			// so alignment never changes it. With the defaults on a 2400 by 1800 page it starts at
			// 462, 738 and is 1476 wide.
			return new Rect(X * width - margin, Y * height - margin, text.MaxTextWidth + 2.0 * margin, textHeight + 2.0 * margin);
		}

		public bool Contains(Point point, double width, double height)
		{
			// The layout is rebuilt on every call, so hit testing uses the same box that is drawn.
			return GetBounds(Format(width), width, height).Contains(point);
		}

		/// <summary>
		/// Adds the caption to target: its background at BackgroundOpacity, the text, its shadow
		/// (scaled like the photos' shadows) and, when selected, the selection frame.
		/// </summary>
		public void Render(ContainerVisual target, double width, double height, bool highQuality, bool selected)
		{
			FormattedText text = Format(width);
			Rect bounds = GetBounds(text, width, height);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				if (BackgroundOpacity > 0.0)
				{
					SolidColorBrush background = new SolidColorBrush(BackgroundColor);
					background.Opacity = BackgroundOpacity;
					dc.DrawRectangle(background, null, bounds);
				}
				dc.DrawText(text, new Point(X * width, Y * height));
			}
			if (DrawShadow)
			{
				DropShadowEffect shadow = new DropShadowEffect();
				// Blur and offsets scale with width / 2400, so a value of 1 means 30 pixels on a
				// 2400-wide page and 15 on a 1200-wide one.
				shadow.BlurRadius = ShadowBlur * 30.0 * (width / 2400.0);
				shadow.Opacity = 0.7;
				double shadowX = ShadowXOffset * (width / 2400.0) * 30.0;
				double shadowY = ShadowYOffset * (width / 2400.0) * 30.0;
				// Y is negated because Direction counts angles counterclockwise with y pointing
				// up. Offsets of 1, 1 give -45 degrees (down and to the right) and a depth of
				// √(30² + 30²) ≈ 42.4.
				shadow.Direction = Math.Atan2(-shadowY, shadowX) * 180.0 / Math.PI;
				shadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
				shadow.RenderingBias = highQuality ? RenderingBias.Quality : RenderingBias.Performance;
				// The effect covers the whole visual, so the background box casts the shadow too.
				// The selection frame is a separate visual and has none.
				visual.Effect = shadow;
			}
			target.Children.Add(visual);
			if (selected)
			{
				DrawingVisual frame = new DrawingVisual();
				using (DrawingContext dc = frame.RenderOpen())
				{
					// A wider white stroke sits under the blue one, so the frame shows on both
					// dark and light photos.
					dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), bounds);
					dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), bounds);
				}
				target.Children.Add(frame);
			}
		}

		public Dictionary<object, object> ToDictionary()
		{
			Dictionary<object, object> dict = new Dictionary<object, object>();
			// These keys must match the ones ReadState looks for.
			dict.Add("text", Text);
			dict.Add("color", BusyIndicator.ColorToDictionary(Color));
			dict.Add("backgroundColor", BusyIndicator.ColorToDictionary(BackgroundColor));
			dict.Add("backgroundOpacity", BackgroundOpacity);
			dict.Add("drawShadow", DrawShadow);
			dict.Add("shadowXOffset", ShadowXOffset);
			dict.Add("shadowYOffset", ShadowYOffset);
			dict.Add("shadowBlur", ShadowBlur);
			dict.Add("fontFamily", FontFamilyName);
			// Weight and stretch are stored as OpenType numbers, style as an invariant string and
			// alignment as its enum integer, so the saved values do not depend on the locale.
			dict.Add("fontWeight", FontWeight.ToOpenTypeWeight());
			dict.Add("fontStyle", new FontStyleConverter().ConvertToInvariantString(FontStyle));
			dict.Add("fontStretch", FontStretch.ToOpenTypeStretch());
			dict.Add("alignment", (int)Alignment);
			dict.Add("x", X);
			dict.Add("y", Y);
			dict.Add("width", Width);
			dict.Add("fontSize", FontSize);
			return dict;
		}

		/// <summary>Reads what ToDictionary wrote; a missing key keeps the default.</summary>
		public void ReadState(Dictionary<object, object> dict)
		{
			// Invariant culture makes stored numbers read the same under any locale.
			if (dict.ContainsKey("text")) Text = Convert.ToString(dict["text"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("color")) Color = BusyIndicator.ColorFromDictionary(DrawingView.ReadDictionary(dict["color"]));
			if (dict.ContainsKey("backgroundColor")) BackgroundColor = BusyIndicator.ColorFromDictionary(DrawingView.ReadDictionary(dict["backgroundColor"]));
			if (dict.ContainsKey("backgroundOpacity")) BackgroundOpacity = Convert.ToDouble(dict["backgroundOpacity"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("drawShadow")) DrawShadow = Convert.ToBoolean(dict["drawShadow"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("shadowXOffset")) ShadowXOffset = Convert.ToDouble(dict["shadowXOffset"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("shadowYOffset")) ShadowYOffset = Convert.ToDouble(dict["shadowYOffset"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("shadowBlur")) ShadowBlur = Convert.ToDouble(dict["shadowBlur"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("fontFamily")) FontFamilyName = Convert.ToString(dict["fontFamily"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("fontWeight")) FontWeight = FontWeight.FromOpenTypeWeight(Convert.ToInt32(dict["fontWeight"], CultureInfo.InvariantCulture));
			if (dict.ContainsKey("fontStyle")) FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(Convert.ToString(dict["fontStyle"], CultureInfo.InvariantCulture));
			if (dict.ContainsKey("fontStretch")) FontStretch = FontStretch.FromOpenTypeStretch(Convert.ToInt32(dict["fontStretch"], CultureInfo.InvariantCulture));
			if (dict.ContainsKey("alignment")) Alignment = (TextAlignment)Convert.ToInt32(dict["alignment"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("x")) X = Convert.ToDouble(dict["x"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("y")) Y = Convert.ToDouble(dict["y"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("width")) Width = Convert.ToDouble(dict["width"], CultureInfo.InvariantCulture);
			if (dict.ContainsKey("fontSize")) FontSize = Convert.ToDouble(dict["fontSize"], CultureInfo.InvariantCulture);
		}
	}
}
