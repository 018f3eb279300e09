// Stand-in for the host (the trading platform's API), written from this project's calls for building here.
// It is not the host: it has only the members that src/ uses. Bars and the chart that shows them; the
// chart's rendering is the host's and is not rebuilt.
using System;
using System.Collections.Generic;

namespace NinjaTrader.Data
{
	// The bars of one series, oldest first, with bar times in the platform's time zone.
	public class Bars
	{
		private readonly List<DateTime> times = new List<DateTime>();
		private readonly List<double[]> prices = new List<double[]>();

		public Bars()
		{
			TradingHours = new TradingHours();
			BarsType = new BarsType();
		}

		public TradingHours TradingHours { get; private set; }
		public BarsType BarsType { get; private set; }
		public int Count { get { return times.Count; } }

		public void Add(DateTime time, double open, double high, double low, double close, double volume)
		{
			times.Add(time);
			prices.Add(new[] { open, high, low, close, volume });
		}

		public DateTime GetTime(int index) { return times[index]; }
		public double GetOpen(int index) { return prices[index][0]; }
		public double GetHigh(int index) { return prices[index][1]; }
		public double GetLow(int index) { return prices[index][2]; }
		public double GetClose(int index) { return prices[index][3]; }
		public double GetVolume(int index) { return prices[index][4]; }
	}

	public class TradingHours
	{
		// The exchange's time zone; null where the series has no trading hours.
		public TimeZoneInfo TimeZoneInfo { get; set; }
	}

	public class BarsType
	{
		public bool IsRemoveLastBarSupported { get; set; }
	}
}

namespace NinjaTrader.Gui.Chart
{
	public enum ScaleJustification { Right }

	public enum YAxisRangeType { Automatic, Fixed }

	// The chart: one slot a bar, BarDistance pixels apart, the last painted slot at the right edge.
	public class ChartControl : System.Windows.Controls.Control
	{
		private readonly NinjaTrader.Data.Bars bars;

		public ChartControl(NinjaTrader.Data.Bars bars)
		{
			this.bars = bars;
			Properties = new ChartControlProperties();
		}

		public ChartControlProperties Properties { get; private set; }
		public double BarWidth { get; set; }
		public int LastSlotPainted { get; set; }
		public int SlotsPainted { get; set; }

		public int GetXByBarIndex(ChartBars chartBars, int barIndex)
		{
			return (int)Math.Round(ActualWidth - (LastSlotPainted - barIndex + 0.5) * Properties.BarDistance);
		}

		// The slot of the last bar at or before the time.
		public double GetSlotIndexByTime(DateTime time)
		{
			int slot = 0;
			while (slot + 1 < bars.Count && bars.GetTime(slot + 1) <= time)
				slot++;
			return slot;
		}

		public DateTime GetTimeBySlotIndex(int slot)
		{
			return bars.GetTime(Math.Max(0, Math.Min(slot, bars.Count - 1)));
		}
	}

	public class ChartControlProperties
	{
		public float BarDistance { get; set; }
	}

	public class ChartBars
	{
		public NinjaTrader.Data.Bars Bars { get; set; }
		public int FromIndex { get; set; }
		public int ToIndex { get; set; }
	}

	public class ChartPanel
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int W { get; set; }
		public int H { get; set; }
	}

	// The price axis of a panel: MinValue at the panel's bottom, MaxValue at its top.
	public class ChartScale
	{
		private readonly ChartPanel panel;

		public ChartScale(ChartPanel panel)
		{
			this.panel = panel;
			Properties = new ChartScaleProperties();
		}

		public ChartScaleProperties Properties { get; private set; }
		public double MinValue { get; set; }
		public double MaxValue { get; set; }

		public int GetYByValue(double value)
		{
			return (int)Math.Round(panel.Y + (MaxValue - value) / (MaxValue - MinValue) * panel.H);
		}
	}

	public class ChartScaleProperties
	{
		public YAxisRangeType YAxisRangeType { get; set; }
		public double FixedScaleMin { get; set; }
		public double FixedScaleMax { get; set; }
	}
}
