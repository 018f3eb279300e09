// Stand-in for the host (the trading platform's API), written from this project's calls for building here.
// It is not the host: it has only the members that src/ uses. Logging, options, resources, brushes and fonts.
using System;
using System.Windows.Media;

namespace NinjaTrader.Cbi
{
	public enum LogLevel { Warning }
}

namespace NinjaTrader.Core
{
	public static class Globals
	{
		private static SharpDX.DirectWrite.Factory directWriteFactory;

		// The platform's options; its time zone is the one bar times are given in.
		public static readonly GeneralOptions GeneralOptions = new GeneralOptions();

		public static SharpDX.DirectWrite.Factory DirectWriteFactory
		{
			get
			{
				if (directWriteFactory == null)
					directWriteFactory = new SharpDX.DirectWrite.Factory();
				return directWriteFactory;
			}
		}
	}

	public class GeneralOptions
	{
		public GeneralOptions()
		{
			TimeZoneInfo = TimeZoneInfo.Local;
		}

		public TimeZoneInfo TimeZoneInfo { get; set; }
	}
}

namespace NinjaTrader.Custom
{
	// The host's text resources that SMA.cs reads.
	public static class Resource
	{
		public static string NinjaScriptIndicatorDescriptionSMA { get { return "Simple moving average: the mean of the last Period values of the input."; } }
		public static string NinjaScriptIndicatorNameSMA { get { return "SMA"; } }
		public static string NinjaScriptParameters { get { return "Parameters"; } }
		public static string Period { get { return "Period"; } }
	}
}

namespace NinjaTrader.Gui
{
	// Saves a brush as text and reads it back, for the settings file.
	public static class Serialize
	{
		public static string BrushToString(Brush brush)
		{
			return new BrushConverter().ConvertToInvariantString(brush);
		}

		public static Brush StringToBrush(string text)
		{
			Brush brush = (Brush)new BrushConverter().ConvertFromInvariantString(text);
			brush.Freeze();
			return brush;
		}
	}

	public static class DxExtensions
	{
		// A Direct2D brush of the same colour and opacity as the solid WPF brush.
		public static SharpDX.Direct2D1.Brush ToDxBrush(this Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget)
		{
			Color c = ((SolidColorBrush)brush).Color;
			return new SharpDX.Direct2D1.SolidColorBrush(renderTarget, new SharpDX.Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f * (float)brush.Opacity));
		}
	}
}

namespace NinjaTrader.Gui.Tools
{
	public class SimpleFont
	{
		public SimpleFont(string family, double size)
		{
		}

		public bool Bold { get; set; }
	}
}
