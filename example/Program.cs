// Does the host's part for TWPriceVolumeFree: runs it through the host's states in order, gives it bars made here,
// has OnBarUpdate run for each bar in turn and prints what it drew. Runs where WPF exists (Windows, .NET Framework
// 4.8); under Mono it stops at the first WPF type.
using System;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;

public static class Program
{
	public static void Main()
	{
		TWPriceVolumeFree indicator = new TWPriceVolumeFree();
		indicator.SetState(State.SetDefaults);
		indicator.ShowR1 = indicator.ShowR2 = indicator.ShowR3 = indicator.ShowR4 = true;
		indicator.ShowSpringUpthrust = indicator.ShowSosSow = true;
		indicator.UseLondon = indicator.UseNewYork = indicator.UseTokyo = true;
		indicator.ShowInsideBar = true;   // a locked premium input: it only shows the upgrade notice
		indicator.SetState(State.Configure);

		indicator.Bars = MakeBars();
		indicator.TickSize = 0.25;
		indicator.SetState(State.DataLoaded);
		for (int bar = 0; bar < indicator.Bars.Count; bar++)
			indicator.RunTo(bar);

		foreach (DrawingTool drawing in indicator.DrawObjects.Values)
			Console.WriteLine(drawing.Tag + "  " + drawing.Kind + "  " + drawing.Anchor);
		indicator.SetState(State.Terminated);
	}

	// Hourly bars over three days: waves, so that pivots confirm and break, and a volume spike every 17 bars.
	private static Bars MakeBars()
	{
		Bars bars = new Bars();
		double close = 4500;
		for (int i = 0; i < 72; i++)
		{
			double open = close;
			close = 4500 + 20 * Math.Sin(i / 4.0) + 6 * Math.Sin(i * 1.7);
			double high = Math.Max(open, close) + 1 + i % 3, low = Math.Min(open, close) - 1 - i % 2;
			bars.Add(new DateTime(2024, 3, 4).AddHours(i), open, high, low, close, i % 17 == 16 ? 9000 : 1000 + 40 * (i % 5));
		}
		return bars;
	}
}
