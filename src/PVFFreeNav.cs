/*
 * Adds three chart interactions: dragging the price panel vertically pans the price scale, the
 * mouse wheel changes bar spacing, and the horizontal wheel scrolls through bars. A static map
 * keyed by ChartControl gives each chart one owning instance, and any other instance's render
 * prologue returns early. On each render the owner records the panel and bars, subscribes the
 * mouse handlers and the window message hook once, and then applies any pending pan. The mouse
 * handlers only record drag state and invalidate the chart, so the scale itself changes in
 * ApplyPan on the next render. OnTerminated releases the claim and unsubscribes on the owning
 * dispatcher.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion
namespace NinjaTrader.NinjaScript
{
	public sealed class PVFFreeNav
	{
		private readonly string tag;
		private readonly Action<string, LogLevel> log;
		/// <summary>
		/// s_gate guards s_driver, which maps each chart control to the single instance allowed to
		/// act on it.
		/// </summary>
		private static readonly object s_gate = new object();
		private static readonly Dictionary<ChartControl, PVFFreeNav> s_driver = new Dictionary<ChartControl, PVFFreeNav>();
		/// <summary>
		/// Labels already reported by UiErr; cleared in OnConfigure so each label logs at most once
		/// per configuration.
		/// </summary>
		private readonly HashSet<string> uiErrSeen = new HashSet<string>();

		private bool enabled;

		private bool panSubscribed;
		private ChartControl panCC;
		private ChartPanel panPanel;
		private Bars panBars;
		private bool panDragging;
		/// <summary>
		/// Set on mouse down and cleared at the first applied movement, when the visible range is
		/// copied into the fixed min/max.
		/// </summary>
		private bool panSeed;
		/// <summary>
		/// Set by a double click and consumed by the next ApplyPan.
		/// </summary>
		private bool panResetAuto;
		/// <summary>
		/// Device-pixel Y offsets within the panel; their difference is the drag distance not yet
		/// applied to the scale.
		/// </summary>
		private double panPrevY;
		private double panCurrY;
		/// <summary>
		/// Multiplied by panDpiScale and applied only before the seed, so small jitter after a
		/// click does not switch the scale to fixed.
		/// </summary>
		private const double PAN_DEADZONE = 4.0;
		private static PropertyInfo piScaleButton;

		/// <summary>
		/// Accumulated horizontal wheel delta that makes one slot of scrolling.
		/// </summary>
		private const int HWHEEL_UNIT = 40;
		private bool hwndHooked;
		private System.Windows.Interop.HwndSource hwndSrc;
		private System.Windows.Interop.HwndSourceHook hwndHook;
		private int hwheelAccum;

		private bool wheelBaseSet;
		/// <summary>
		/// BarWidth divided by BarDistance, captured at the first wheel event so bar bodies keep
		/// their proportion as spacing changes.
		/// </summary>
		private double wheelBodyRatio;
		private static MethodInfo miScrollToTime;

		private double panDpiScale = 1.0;

		public PVFFreeNav(string tag, Action<string, LogLevel> log)
		{
			this.tag = string.IsNullOrEmpty(tag) ? "TW" : tag;
			this.log = log;
		}
		public bool Enabled { get { return enabled; } set { enabled = value; } }

		public void OnConfigure()
		{
			panResetAuto = panSeed = panDragging = false;
			wheelBaseSet = false;
			wheelBodyRatio = 0.0;
			lock (uiErrSeen) uiErrSeen.Clear();
		}
		/// <summary>
		/// Releases the claim first so another instance can own the chart. The control is copied to
		/// a local because panCC is cleared before the delegate runs, and handlers are removed on
		/// the control's dispatcher, with a direct attempt if that fails.
		/// </summary>
		public void OnTerminated()
		{
			ReleaseDriver();
			if (panCC != null && panSubscribed)
			{
				panSubscribed = false;
				ChartControl cc = panCC;
				panCC = null;
				Action a = delegate()
				{
					try
					{
						cc.PreviewMouseLeftButtonDown -= OnPanMouseDown;
						cc.PreviewMouseMove -= OnPanMouseMove;
						cc.PreviewMouseLeftButtonUp -= OnPanMouseUp;
						cc.PreviewMouseWheel -= OnPanMouseWheel;
					}
					catch { }
				};
				try
				{
					if (cc.CheckAccess()) a();
					else cc.Dispatcher.Invoke(a);
				}
				catch { try { a(); } catch { } }
			}
			if (hwndHooked && hwndSrc != null)
			{
				try
				{
					if (hwndSrc.CheckAccess()) UnhookHWheel();
					else hwndSrc.Dispatcher.Invoke(new Action(UnhookHWheel));
				}
				catch { try { UnhookHWheel(); } catch { } }
			}
			panPanel = null;
			panBars = null;
		}
		public void OnRenderPrologue(ChartControl chartControl, ChartScale chartScale, ChartPanel chartPanel, Bars bars)
		{
			try
			{
				if (!enabled || chartControl == null || chartScale == null || chartPanel == null)
					return;
				// Instances that do not own this chart stop here, so only the owner subscribes or
				// pans.
				if (!ClaimDriver(chartControl))
					return;
				panPanel = chartPanel;
				panBars = bars;
				if (!panSubscribed)
					EnsurePanSubscribed(chartControl);
				if (!hwndHooked)
					TryHookHWheel(chartControl);
				ApplyPan(chartScale, chartPanel);
			}
			catch (Exception ex) { UiErr("render (prólogo)", ex); }
		}

		/// <summary>
		/// Registers this instance when the chart has no entry or a null one; otherwise returns
		/// true only if this instance is already the owner and never replaces another owner.
		/// </summary>
		private bool ClaimDriver(ChartControl cc)
		{
			lock (s_gate)
			{
				PVFFreeNav cur;
				if (!s_driver.TryGetValue(cc, out cur) || cur == null)
				{
					s_driver[cc] = this;
					return true;
				}
				return object.ReferenceEquals(cur, this);
			}
		}
		/// <summary>
		/// Keys are collected first because removing entries while enumerating a Dictionary throws.
		/// </summary>
		private void ReleaseDriver()
		{
			lock (s_gate)
			{
				List<ChartControl> drop = null;
				foreach (KeyValuePair<ChartControl, PVFFreeNav> kv in s_driver)
					if (object.ReferenceEquals(kv.Value, this))
					{
						if (drop == null) drop = new List<ChartControl>();
						drop.Add(kv.Key);
					}
				if (drop != null)
					foreach (ChartControl cc in drop)
						s_driver.Remove(cc);
			}
		}

		/// <summary>
		/// Logs only the first exception for each label and drops later ones; the outer catch keeps
		/// a logging failure from escaping into event handlers.
		/// </summary>
		private void UiErr(string where, Exception ex)
		{
			try
			{
				lock (uiErrSeen) { if (!uiErrSeen.Add(where)) return; }
				if (log != null)
					log(tag + ": error interno en " + where + " (" + ex.Message + "). Se ignora y el gráfico sigue; este aviso no se repite para " + where + ".", LogLevel.Warning);
			}
			catch { }
		}

		private void EnsurePanSubscribed(ChartControl cc)
		{
			if (panSubscribed || cc == null) return;
			try
			{
				cc.PreviewMouseLeftButtonDown += OnPanMouseDown;
				cc.PreviewMouseMove += OnPanMouseMove;
				cc.PreviewMouseLeftButtonUp += OnPanMouseUp;
				cc.PreviewMouseWheel += OnPanMouseWheel;
				panCC = cc;
				panSubscribed = true;
			}
			catch { }
		}

		private void OnPanMouseDown(object sender, MouseButtonEventArgs e)
		{
			try { OnPanMouseDownCore(sender, e); }
			catch (Exception ex) { UiErr("ratón (botón)", ex); }
		}
		private void OnPanMouseDownCore(object sender, MouseButtonEventArgs e)
		{
			// Clicks with Alt or Ctrl held are left to the chart.
			if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) != 0)
				return;
			if (!enabled || panPanel == null || panCC == null)
				return;
			// A double click asks for the automatic scale, and invalidating forces the render in
			// which ApplyPan carries this out.
			if (e.ClickCount == 2)
			{
				panResetAuto = true;
				panDragging = false;
				panCC.InvalidateVisual();
				return;
			}
			double px, py;
			if (!PanCursorPx(e, out px, out py))
				return;
			// Device-pixel cursor position is made relative to the panel; clicks outside its
			// bounds do not start a drag.
			double rx = px - panPanel.X;
			double ry = py - panPanel.Y;
			if (rx < 0 || rx > panPanel.W || ry < 0 || ry > panPanel.H)
				return;
			// Both are set equal so the first render after the click sees zero movement.
			panPrevY = panCurrY = ry;
			panDragging = true;
			panSeed = true;
		}
		private void OnPanMouseMove(object sender, MouseEventArgs e)
		{
			try { OnPanMouseMoveCore(sender, e); }
			catch (Exception ex) { UiErr("ratón (movimiento)", ex); }
		}
		private void OnPanMouseMoveCore(object sender, MouseEventArgs e)
		{
			if (!panDragging) return;
			// Ends the drag when the button was released without a MouseUp reaching this handler.
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				panDragging = false;
				return;
			}
			if (panPanel == null || panCC == null)
				return;
			double px, py;
			if (!PanCursorPx(e, out px, out py))
				return;
			panCurrY = py - panPanel.Y;
			panCC.InvalidateVisual();
		}
		private void OnPanMouseUp(object sender, MouseButtonEventArgs e)
		{
			panDragging = false;
		}
		/// <summary>
		/// Takes the position in DIPs relative to the control and scales it by the device
		/// transform, e.g. at M22 = 1.5 a DIP Y of 100 becomes 150. Without a presentation source
		/// it leaves DIPs unscaled; it returns false only when panCC is null.
		/// </summary>
		private bool PanCursorPx(MouseEventArgs e, out double px, out double py)
		{
			px = 0; py = 0;
			if (panCC == null) return false;
			System.Windows.Point dip = e.GetPosition(panCC);
			px = dip.X;
			py = dip.Y;
			try
			{
				System.Windows.PresentationSource src = System.Windows.PresentationSource.FromVisual(panCC);
				if (src != null && src.CompositionTarget != null)
				{
					System.Windows.Media.Matrix m = src.CompositionTarget.TransformToDevice;
					px = dip.X * m.M11;
					py = dip.Y * m.M22;
					if (m.M22 > 0.0) panDpiScale = m.M22;
				}
			}
			catch { }
			return true;
		}

		private void OnPanMouseWheel(object sender, MouseWheelEventArgs e)
		{
			try { OnPanMouseWheelCore(sender, e); }
			catch (Exception ex) { UiErr("ratón (rueda)", ex); }
		}
		/// <summary>
		/// Uses only the sign of Delta: each notch multiplies or divides BarDistance by 1.15,
		/// clamped to 0.5..1000, e.g. 10 becomes 11.5 or about 8.70. A missing width ratio falls
		/// back to 0.6. Handled is set even when the clamp leaves the distance unchanged.
		/// </summary>
		private void OnPanMouseWheelCore(object sender, MouseWheelEventArgs e)
		{
			if (!enabled || panCC == null)
				return;
			ChartControlProperties props = panCC.Properties;
			if (props == null) return;
			float dist = props.BarDistance;
			if (dist <= 0) return;
			if (!wheelBaseSet)
			{
				double w0 = panCC.BarWidth;
				wheelBodyRatio = (w0 > 0 && dist > 0) ? (w0 / dist) : 0.6;
				wheelBaseSet = true;
			}
			float target = e.Delta > 0 ? dist * 1.15f : dist / 1.15f;
			if (target < 0.5f) target = 0.5f;
			else if (target > 1000f) target = 1000f;
			if (target != dist)
			{
				props.BarDistance = target;
				// Width is derived from the value read back from the property rather than from
				// target.
				float nd = props.BarDistance;
				panCC.BarWidth = nd * wheelBodyRatio;
				panCC.InvalidateVisual();
			}
			e.Handled = true;
		}

		/// <summary>
		/// Adds HWheelHook to the message chain of the control's HwndSource; if the control has
		/// none, hwndHooked stays false and the next render tries again.
		/// </summary>
		private void TryHookHWheel(ChartControl cc)
		{
			if (hwndHooked || cc == null) return;
			try
			{
				System.Windows.Interop.HwndSource src = System.Windows.PresentationSource.FromVisual(cc) as System.Windows.Interop.HwndSource;
				if (src == null) return;
				hwndSrc = src;
				hwndHook = new System.Windows.Interop.HwndSourceHook(HWheelHook);
				src.AddHook(hwndHook);
				hwndHooked = true;
			}
			catch { }
		}
		private void UnhookHWheel()
		{
			if (!hwndHooked) return;
			try
			{
				if (hwndSrc != null && hwndHook != null)
					hwndSrc.RemoveHook(hwndHook);
			}
			catch { }
			hwndHooked = false;
			hwndSrc = null;
			hwndHook = null;
		}

		/// <summary>
		/// Reads the signed high word of wParam, adds it to a running total and scrolls whole
		/// 40-unit steps, keeping the remainder: 30 then 30 gives 60, so one slot with 20 left,
		/// while -50 gives -1 slot with -10 left, since integer division truncates toward zero.
		/// </summary>
		private IntPtr HWheelHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			try
			{
				if (msg != 0x20E || !enabled)
					return IntPtr.Zero;
				ChartControl cc = panCC;
				if (cc == null || !cc.IsMouseOver)
					return IntPtr.Zero;
				short wheel = (short)((wParam.ToInt64() >> 16) & 0xFFFF);
				if (wheel == 0)
					return IntPtr.Zero;
				hwheelAccum += wheel;
				int slots = hwheelAccum / HWHEEL_UNIT;
				if (slots != 0)
				{
					hwheelAccum -= slots * HWHEEL_UNIT;
					try { ScrollHorizontalSlots(slots); } catch { }
				}
				handled = true;
			}
			catch (Exception ex) { UiErr("rueda lateral", ex); }
			return IntPtr.Zero;
		}
		/// <summary>
		/// Moves LastSlotPainted by slots, capped at the last bar's slot plus max(1, SlotsPainted -
		/// 3), e.g. 500 and 80 allow up to 577, with a floor of 1. Targets within the bars go
		/// through ScrollToTime, found by reflection and cached; targets past the last bar set
		/// LastSlotPainted directly.
		/// </summary>
		private void ScrollHorizontalSlots(int slots)
		{
			ChartControl cc = panCC;
			if (cc == null || slots == 0) return;
			try
			{
				int cur = cc.LastSlotPainted;
				int target = cur + slots;
				int lastBarSlot = int.MaxValue;
				Bars b = panBars;
				if (b != null && b.Count > 0)
					lastBarSlot = (int)System.Math.Round(cc.GetSlotIndexByTime(b.GetTime(b.Count - 1)));
				// With no bars the cap equals target, so only the floor of 1 applies.
				int max = (lastBarSlot == int.MaxValue) ? target : lastBarSlot + System.Math.Max(1, cc.SlotsPainted - 3);
				if (target > max) target = max;
				if (target < 1) target = 1;
				if (target == cur) return;
				if (target <= lastBarSlot)
				{
					if (miScrollToTime == null)
						miScrollToTime = cc.GetType().GetMethod("ScrollToTime",
							System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
							null, new Type[] { typeof(DateTime), typeof(bool) }, null);
					if (miScrollToTime != null)
					{
						miScrollToTime.Invoke(cc, new object[] { cc.GetTimeBySlotIndex(target), true });
						return;
					}
				}
				cc.LastSlotPainted = target;
				cc.InvalidateVisual();
			}
			catch { }
		}

		/// <summary>
		/// On the first movement past the deadzone, e.g. 4 × 1.5 = 6 px, the visible min and max
		/// become a fixed range. Both bounds then shift by range per pixel times the pixel delta:
		/// 100 over 400 px with a 20 px drag adds 5 to each. panPrevY advances only when a shift is
		/// applied, so smaller moves add up until they count.
		/// </summary>
		private void ApplyPan(ChartScale chartScale, ChartPanel chartPanel)
		{
			if (!enabled || chartScale == null || chartPanel == null)
				return;
			ChartScaleProperties props = chartScale.Properties;
			if (props == null)
				return;
			if (panResetAuto)
			{
				props.YAxisRangeType = YAxisRangeType.Automatic;
				SetNativeFixedScaleButton(chartScale, false);
				panResetAuto = false;
				panDragging = false;
			}
			else if (panDragging)
			{
				double pixY = chartPanel.H;
				double dyPix = panCurrY - panPrevY;
				if (panSeed && System.Math.Abs(dyPix) < PAN_DEADZONE * panDpiScale)
					dyPix = 0.0;
				if (pixY > 0 && dyPix != 0)
				{
					if (panSeed)
					{
						props.FixedScaleMin = chartScale.MinValue;
						props.FixedScaleMax = chartScale.MaxValue;
						props.YAxisRangeType = YAxisRangeType.Fixed;
						panSeed = false;
					}
					double dValue = (props.FixedScaleMax - props.FixedScaleMin) / pixY * dyPix;
					props.FixedScaleMax += dValue;
					props.FixedScaleMin += dValue;
					panPrevY = panCurrY;
				}
			}
			// Shows the scale's button whenever the range is fixed, including when it was fixed by
			// other means.
			if (props.YAxisRangeType == YAxisRangeType.Fixed)
				SetNativeFixedScaleButton(chartScale, true);
		}
		/// <summary>
		/// Finds a property named Button on ChartScale by reflection, caches it statically, and
		/// changes Visibility only when it differs; failures are ignored.
		/// </summary>
		private void SetNativeFixedScaleButton(ChartScale cs, bool visible)
		{
			try
			{
				if (piScaleButton == null)
					piScaleButton = typeof(ChartScale).GetProperty("Button",
						System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				System.Windows.UIElement btn = (piScaleButton == null) ? null : (piScaleButton.GetValue(cs, null) as System.Windows.UIElement);
				if (btn != null)
				{
					System.Windows.Visibility v = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
					if (btn.Visibility != v) btn.Visibility = v;
				}
			}
			catch { }
		}
	}
}
