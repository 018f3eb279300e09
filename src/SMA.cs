/*
 * Computes a simple moving average of Input over Period bars and plots it over price. When the
 * bars type supports removing the last bar, each value is rebuilt from the previous plotted
 * average; otherwise a running sum is kept across ticks.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators
{
	public class SMA : Indicator
	{
		private double	priorSum;
		private double	sum;
		
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description					= NinjaTrader.Custom.Resource.NinjaScriptIndicatorDescriptionSMA;
				Name						= NinjaTrader.Custom.Resource.NinjaScriptIndicatorNameSMA;
				IsOverlay					= true;
				IsSuspendedWhileInactive	= true;
				Period						= 14;

				AddPlot(Brushes.Goldenrod, NinjaTrader.Custom.Resource.NinjaScriptIndicatorNameSMA);
			}
			else if (State == State.Configure)
			{
				priorSum	= 0;
				sum			= 0;
			}
		}

		protected override void OnBarUpdate()
		{
			if (BarsArray[0].BarsType.IsRemoveLastBarSupported)
			{
				if (CurrentBar == 0)
				{
					Value[0] = Input[0];
					return;
				}

				// Rebuilds the previous window sum as average times window size. With Period 14 at
				// bar 20 it adds Input[0], drops Input[14] and divides by 14; at bar 3 the window
				// is still growing, so it divides by 4.
				double sumOfValues = Value[1] * Math.Min(CurrentBar, Period);
				Value[0] = CurrentBar >= Period ? (sumOfValues + Input[0] - Input[Period]) / Math.Min(CurrentBar, Period) : (sumOfValues + Input[0]) / (Math.Min(CurrentBar, Period) + 1);
			}
			else
			{
				// priorSum is fixed at the first tick so later ticks of the same bar recompute
				// from the same base instead of adding each tick again.
				if (IsFirstTickOfBar)
					    priorSum = sum;

				sum	= priorSum + Input[0] - (CurrentBar >= Period ? Input[Period] : 0);
				Value[0] =  sum / (CurrentBar < Period ? CurrentBar + 1 : Period);
			}
		}

		#region Properties

		[NinjaScriptProperty]
		[Range(1, int.MaxValue)]
		[Display(ResourceType = typeof(NinjaTrader.Custom.Resource), Name = "Period", GroupName = "NinjaScriptParameters", Order = 0)]
		public int Period { get; set; }

		#endregion
	}
}
