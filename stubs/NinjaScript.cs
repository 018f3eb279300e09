// Stand-in for the host (the trading platform's API), written from this project's calls for building here.
// It is not the host: it has only the members that src/ uses, and SetState, Bars and RunTo, with which a
// program does the host's part (states in order, the bars, OnBarUpdate for each bar in turn).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript
{
	public enum State { SetDefaults, Configure, DataLoaded, Terminated }

	public enum Calculate { OnBarClose }

	public enum MaximumBarsLookBack { Infinite }

	[AttributeUsage(AttributeTargets.Property)]
	public class NinjaScriptPropertyAttribute : Attribute
	{
	}

	public static class NinjaScript
	{
		public static void Log(string message, LogLevel level)
		{
			Console.WriteLine(level + ": " + message);
		}
	}

	public interface ISeries<T>
	{
		// barsAgo counts back from the bar being processed: 0 is that bar, 1 the one before.
		T this[int barsAgo] { get; }
		T GetValueAt(int barIndex);
	}

	// A series read by bars ago from its owner's current bar: over a source by bar index, or over its own values.
	public class Series<T> : ISeries<T>
	{
		private readonly Indicators.Indicator owner;
		private readonly Func<int, T> source;
		private readonly List<T> values = new List<T>();

		public Series(Indicators.Indicator owner, Func<int, T> source)
		{
			this.owner = owner;
			this.source = source;
		}

		public T this[int barsAgo]
		{
			get { return GetValueAt(owner.CurrentBar - barsAgo); }
			set
			{
				int index = owner.CurrentBar - barsAgo;
				while (values.Count <= index)
					values.Add(default(T));
				values[index] = value;
			}
		}

		public T GetValueAt(int barIndex)
		{
			return source != null ? source(barIndex) : values[barIndex];
		}
	}
}

namespace NinjaTrader.NinjaScript.Indicators
{
	public class Indicator
	{
		private readonly Dictionary<Tuple<ISeries<double>, int>, SMA> smas = new Dictionary<Tuple<ISeries<double>, int>, SMA>();

		public Indicator()
		{
			CurrentBar = -1;
			Open = new Series<double>(this, delegate(int i) { return Bars.GetOpen(i); });
			High = new Series<double>(this, delegate(int i) { return Bars.GetHigh(i); });
			Low = new Series<double>(this, delegate(int i) { return Bars.GetLow(i); });
			Close = new Series<double>(this, delegate(int i) { return Bars.GetClose(i); });
			Volume = new Series<double>(this, delegate(int i) { return Bars.GetVolume(i); });
			Time = new Series<DateTime>(this, delegate(int i) { return Bars.GetTime(i); });
			Input = Close;
			DrawObjects = new Dictionary<string, DrawingTool>();
		}

		public State State { get; private set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public Calculate Calculate { get; set; }
		public MaximumBarsLookBack MaximumBarsLookBack { get; set; }
		public bool IsOverlay { get; set; }
		public bool DisplayInDataBox { get; set; }
		public bool DrawOnPricePanel { get; set; }
		public bool PaintPriceMarkers { get; set; }
		public bool IsSuspendedWhileInactive { get; set; }
		public bool IsAutoScale { get; set; }
		public ScaleJustification ScaleJustification { get; set; }
		public virtual string DisplayName { get { return Name; } }

		// What the host hands the script: its bars, the tick size and, while the chart paints, the chart.
		public Bars Bars { get; set; }
		public Bars[] BarsArray { get { return new[] { Bars }; } }
		public double TickSize { get; set; }
		public ChartPanel ChartPanel { get; set; }
		public ChartBars ChartBars { get; set; }
		public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }
		public bool IsInHitTest { get; set; }

		public int CurrentBar { get; private set; }
		// Each bar is processed once, at its close, so every update is the first of its bar.
		public bool IsFirstTickOfBar { get { return true; } }
		public ISeries<double> Open { get; private set; }
		public ISeries<double> High { get; private set; }
		public ISeries<double> Low { get; private set; }
		public ISeries<double> Close { get; private set; }
		public ISeries<double> Volume { get; private set; }
		public ISeries<DateTime> Time { get; private set; }
		public ISeries<double> Input { get; private set; }
		public Series<double> Value { get; private set; }
		public double this[int barsAgo] { get { return Value[barsAgo]; } }

		// The drawings made through Draw, by tag.
		public Dictionary<string, DrawingTool> DrawObjects { get; private set; }

		public void SetState(State state)
		{
			State = state;
			OnStateChange();
		}

		// Runs OnBarUpdate for each bar after CurrentBar up to barIndex, in order.
		public void RunTo(int barIndex)
		{
			while (CurrentBar < barIndex)
			{
				CurrentBar++;
				OnBarUpdate();
			}
		}

		protected virtual void OnStateChange()
		{
		}

		protected virtual void OnBarUpdate()
		{
		}

		protected virtual void OnRender(ChartControl chartControl, ChartScale chartScale)
		{
		}

		public virtual void OnRenderTargetChanged()
		{
		}

		protected void AddPlot(Brush brush, string name)
		{
			Value = new Series<double>(this, null);
		}

		public void Print(object value)
		{
			Console.WriteLine(value);
		}

		public void RemoveDrawObject(string tag)
		{
			DrawObjects.Remove(tag);
		}

		// The lowest of the last period values of the input, as of each bar.
		public ISeries<double> MIN(ISeries<double> input, int period)
		{
			return new Series<double>(this, delegate(int i) { return Extreme(input, i, period, Math.Min); });
		}

		// The highest of the last period values of the input, as of each bar.
		public ISeries<double> MAX(ISeries<double> input, int period)
		{
			return new Series<double>(this, delegate(int i) { return Extreme(input, i, period, Math.Max); });
		}

		private static double Extreme(ISeries<double> input, int barIndex, int period, Func<double, double, double> pick)
		{
			double extreme = input.GetValueAt(barIndex);
			for (int i = barIndex - 1; i > barIndex - period && i >= 0; i--)
				extreme = pick(extreme, input.GetValueAt(i));
			return extreme;
		}

		// This project's SMA on the input, set up once as the host does and brought up to the current bar.
		public SMA SMA(ISeries<double> input, int period)
		{
			Tuple<ISeries<double>, int> key = Tuple.Create(input, period);
			SMA sma;
			if (!smas.TryGetValue(key, out sma))
			{
				sma = new SMA();
				sma.Bars = Bars;
				sma.Input = new Series<double>(sma, input.GetValueAt);
				sma.SetState(State.SetDefaults);
				sma.Period = period;
				sma.SetState(State.Configure);
				smas[key] = sma;
			}
			sma.RunTo(CurrentBar);
			return sma;
		}
	}
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
	public enum TextPosition { BottomRight, Center }

	// One drawing: its tag, its kind and where it is anchored (absolute bar index and price, or a fixed position).
	public class DrawingTool
	{
		public DrawingTool(string tag, string kind, string anchor)
		{
			Tag = tag;
			Kind = kind;
			Anchor = anchor;
		}

		public string Tag { get; private set; }
		public string Kind { get; private set; }
		public string Anchor { get; private set; }
	}

	// Each call records a drawing under its tag on the owner, replacing one of the same tag.
	public static class Draw
	{
		public static void TriangleUp(Indicators.Indicator owner, string tag, bool isAutoScale, int barsAgo, double y, Brush brush)
		{
			Add(owner, tag, "TriangleUp", Point(owner, barsAgo, y));
		}

		public static void TriangleDown(Indicators.Indicator owner, string tag, bool isAutoScale, int barsAgo, double y, Brush brush)
		{
			Add(owner, tag, "TriangleDown", Point(owner, barsAgo, y));
		}

		public static void Rectangle(Indicators.Indicator owner, string tag, bool isAutoScale, int startBarsAgo, double startY, int endBarsAgo, double endY, Brush brush, Brush areaBrush, int areaOpacity)
		{
			Add(owner, tag, "Rectangle", Point(owner, startBarsAgo, startY) + " - " + Point(owner, endBarsAgo, endY));
		}

		public static void Text(Indicators.Indicator owner, string tag, bool isAutoScale, string text, int barsAgo, double y, int yPixelOffset, Brush textBrush, SimpleFont font, System.Windows.TextAlignment alignment, Brush outlineBrush, Brush areaBrush, int areaOpacity)
		{
			Add(owner, tag, "Text", Point(owner, barsAgo, y));
		}

		public static void TextFixed(Indicators.Indicator owner, string tag, string text, TextPosition textPosition, Brush textBrush, SimpleFont font, Brush outlineBrush, Brush areaBrush, int areaOpacity)
		{
			Add(owner, tag, "TextFixed", textPosition.ToString());
		}

		private static string Point(Indicators.Indicator owner, int barsAgo, double y)
		{
			return "bar " + (owner.CurrentBar - barsAgo) + " @ " + y;
		}

		private static void Add(Indicators.Indicator owner, string tag, string kind, string anchor)
		{
			owner.DrawObjects[tag] = new DrawingTool(tag, kind, anchor);
		}
	}
}
