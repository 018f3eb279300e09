/*
 * Draws a NinjaTrader chart overlay that finds confirmed swing highs and lows, draws a dotted line
 * from each one to the bar that breaks it, marks up to six candle patterns per side with a
 * triangle and text, and draws boxes for three time-of-day sessions. OnBarUpdate runs once per
 * closed bar: it updates the session boxes through native Draw objects, then, after a warm-up,
 * records pivots and broken segments and adds signal labels to bounded queues. OnRender later
 * reads those queues under the shared lock and paints them with SharpDX, using resources that
 * OnRenderTargetChanged creates and DisposeDxResources releases. Several inputs are locked and
 * only make a centred notice appear. The same file also holds the enums and the property-grid
 * converter for the navigation mode.
 */
#region Using declarations
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
// NinjaTrader 8 core references
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

namespace NinjaTrader.NinjaScript.Indicators
{
    /// <summary>
    /// TW Price &amp; Volume - FREE (free edition): broken LTF pivot lines, six signal patterns and session boxes.
    /// Premium inputs are locked and only show an upgrade notice.
    /// </summary>
    public class TWPriceVolumeFree : Indicator
    {
        /// <summary>
        /// Unbroken pivot highs inside the lookback window; each entry holds a price and an
        /// absolute bar index, and it leaves the list when broken or when it ages past
        /// PivotLookback.
        /// </summary>
        private readonly List<PivotLevel> arrUp = new List<PivotLevel>();  // resistance levels (highs)
        private readonly List<PivotLevel> arrDn = new List<PivotLevel>();  // support levels (lows)
        /// <summary>
        /// Kept within MaxBrokenLines by EnqueueBrokenSeg; each segment stores absolute bar
        /// indexes, so it stays valid as the chart scrolls and is mapped to pixels only in
        /// OnRender.
        /// </summary>
        private readonly Queue<BrokenSeg> brokenSegs = new Queue<BrokenSeg>();  // broken pivot segments
        /// <summary>
        /// Kept within MaxSigLabels; entries hold an absolute bar index and an anchor price, and
        /// pixel positions are worked out only at render time.
        /// </summary>
        private readonly Queue<SigLabel> sigLabels = new Queue<SigLabel>();   // signal labels (triangle + text) for SharpDX render
        /// <summary>
        /// Configure clears, ProcessPivotsLtf fills and both render methods iterate the queues
        /// while holding this lock, and EnqueueSigLabel takes it itself, so a queue is never
        /// changed while it is being enumerated.
        /// </summary>
        private readonly object dataLock = new object();   // guards the queues (OnBarUpdate vs OnRender)
        /// <summary>
        /// Absolute bar where the current London, New York or Tokyo box began; -1 means no box is
        /// open, which UpdateSession uses to detect the first bar of a new session.
        /// </summary>
        private int lonStart = -1, nyStart = -1, tokStart = -1;
        private int seqBrk = 0;

        // Render-target resources (SharpDX): pivot line brushes cached per color.
        private bool renderErrLogged = false;
        /// <summary>
        /// Direct2D brushes for broken high and low lines, rebuilt by PivDx when the configured
        /// colour's packed ARGB no longer matches the value stored beside them.
        /// </summary>
        private SharpDX.Direct2D1.Brush pivUpDx, pivDnDx;
        /// <summary>
        /// Packed ARGB each cached pivot brush was built from; it is reset to zero whenever the
        /// brushes are disposed, and a null brush forces a rebuild in any case.
        /// </summary>
        private uint pivUpArgb = 0, pivDnArgb = 0;
        /// <summary>
        /// Stays null if creation fails; DrawLine then receives a null stroke style and draws solid
        /// lines.
        /// </summary>
        private SharpDX.Direct2D1.StrokeStyle dotStroke;   // pivot lines dotted 1-on/5-off (Direct2D1)
        private SharpDX.DirectWrite.TextFormat signalTf;
        /// <summary>
        /// One Direct2D brush per distinct label colour, created lazily by SigBrush and disposed
        /// together with the other device resources.
        /// </summary>
        private readonly Dictionary<uint, SharpDX.Direct2D1.Brush> sigBrushCache = new Dictionary<uint, SharpDX.Direct2D1.Brush>();
        /// <summary>
        /// Measured size per distinct label text; cleared whenever the resources are disposed,
        /// because the size depends on signalTf.
        /// </summary>
        private readonly Dictionary<string, SharpDX.Size2F> sigSizeCache = new Dictionary<string, SharpDX.Size2F>();

        private const int MaxBrokenLines = 500;
        private const int MaxSigLabels = 1500;
        /// <summary>
        /// Lower limit on CurrentBar before pivots and signals run; the pattern helpers read up to
        /// 12 bars back (the median window behind bar 2) and also use a 20-bar volume average.
        /// </summary>
        private const int MinBarsForSignals = 25;
        /// <summary>
        /// Distance in ticks from the bar extreme to the centre of the signal text, before the
        /// minimum gap from the triangle is applied.
        /// </summary>
        private const int SignalLabelOffsT = 26;
        private static readonly SimpleFont sessionLabelFont = new SimpleFont("Arial", 10);
        private static readonly SimpleFont nagFont = new SimpleFont("Arial", 14) { Bold = true };
        private static readonly SimpleFont watermarkFont = new SimpleFont("Arial", 11);
        /// <summary>
        /// Ticks below the running session low at which the session name is drawn.
        /// </summary>
        private const int SessionLabelOffsT = 6;
        /// <summary>
        /// Passed as the end bars-ago of the session rectangles and as the pixel offset of the
        /// session labels; being 0, it ends boxes at the current bar and leaves labels unshifted.
        /// </summary>
        private const int CB = 0;

        // Session ranges and drawing tags.
        private double lonHi, lonLo, nyHi, nyLo, tokHi, tokLo;
        /// <summary>
        /// Draw-object tags for the current box of each session, built from a base tag plus the
        /// start bar, so every session activation keeps its own box and label.
        /// </summary>
        private string lonTag, nyTag, tokTag;

        // Colors.
        private System.Windows.Media.Brush colLondon, colNewYork, colTokyo;
        private System.Windows.Media.Brush cSpring, cUpthrust, cSos, cSow, cR1, cR2, cR3, cR4, cBullDef, cBearDef;
        private System.Windows.Media.Brush nagText, nagArea, wmText, wmArea;

        // UiMode navigation: native NT vs free navigation.
        private NinjaTrader.NinjaScript.PVFFreeNav freeNav;

        /// <summary>
        /// Returning Name makes the chart label show the plain name without the list of parameter
        /// values.
        /// </summary>
        public override string DisplayName { get { return Name; } }

        /// <summary>
        /// Sets defaults in SetDefaults, rebuilds per-run state in Configure and releases
        /// navigation and DirectX resources in Terminated; because Configure clears all pivot and
        /// label state, a reload starts from empty.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = "TW Price & Volume - FREE (versión gratuita). Pivotes LTF, 6 patrones de señal y sesiones. Versión superior en vendor.example/indicador-price-volume.";
                Name = "TW Price & Volume - FREE";
                // Pivots and signals are evaluated once per closed bar, so every pattern reads
                // only completed candles.
                Calculate = Calculate.OnBarClose;
                MaximumBarsLookBack = MaximumBarsLookBack.Infinite;
                IsOverlay = true;
                DisplayInDataBox = false;
                DrawOnPricePanel = true;
                PaintPriceMarkers = false;
                IsSuspendedWhileInactive = false;
                ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;

                // Pivots
                PivotLookback = 50;
                PivotBars = 2;
                ShowPivotHigh = true;
                ShowPivotLow = true;
                PivotWidth = 1;
                PivotHighColor = Brushes.Red;
                PivotLowColor = Brushes.Green;
                ShowLivePivots = false;

                // Signals: LTF only in the free edition (no higher-timeframe pivot pair)
                Side = PVFSignalSide.Ambos;
                ShowR1 = ShowR2 = ShowR3 = ShowR4 = false;
                ShowSpringUpthrust = false;
                ShowSosSow = false;
                ShowSignalText = true;
                // Premium extended engine — locked in free version
                ShowInsideBar = false;
                ShowEngulfing = false;
                ShowPinbar = false;
                ShowTwoB = false;
                ShowIbsReversal = false;
                ShowVolumeShakeout = false;
                ShowVolumeBreakout = false;
                UseConfluence = false;

                // Sessions
                UseLondon = false;
                UseNewYork = false;
                UseTokyo = false;
                colLondon = MakeBrush(41, 98, 255);
                colNewYork = MakeBrush(8, 153, 129);
                colTokyo = MakeBrush(255, 152, 0);

                // Premium — locked in free version
                UseVWAP_M = UseVWAP_W = UseVWAP_D = false;
                ShowPM = ShowPW = ShowPD = false;

                // Filters (premium)
                EnableFilters = false;

                UpgradeUrl = "https://vendor.example/indicador-price-volume/";

                // Signal colors
                cSpring = Brushes.Fuchsia;
                cUpthrust = Brushes.Fuchsia;
                cSos = MakeBrush(181, 224, 55);
                cSow = Brushes.Orange;
                cR1 = Brushes.Green;
                cR2 = Brushes.Blue;
                cR3 = Brushes.Red;
                cR4 = Brushes.Purple;
                cBullDef = Brushes.Green;
                cBearDef = Brushes.Red;

                nagText = Brushes.White;
                nagArea = MakeBrush(120, 40, 160);
                wmText = MakeBrushO(Colors.White, 0.85);
                wmArea = MakeBrushO(Colors.Black, 0.55);

                UiMode = PVFUiMode.Libre;
            }
            else if (State == State.Configure)
            {
                // The navigation helper is created once per instance; its log callback swallows
                // any exception raised while logging.
                if (freeNav == null)
                    freeNav = new PVFFreeNav("TW Price & Volume - FREE", delegate (string m, LogLevel l) { try { NinjaScript.Log(m, l); } catch { } });
                // Free navigation is on only in Libre mode, and NinjaTrader's own auto scaling is
                // switched off whenever it is on.
                freeNav.Enabled = (UiMode == PVFUiMode.Libre);
                IsAutoScale = !freeNav.Enabled;
                freeNav.OnConfigure();
                // Cleared under the lock because the render thread may be iterating the queues at
                // the same moment.
                lock (dataLock) { arrUp.Clear(); arrDn.Clear(); brokenSegs.Clear(); sigLabels.Clear(); }
                seqBrk = 0;
                lonStart = nyStart = tokStart = -1;
            }
            else if (State == State.Terminated)
            {
                if (freeNav != null) freeNav.OnTerminated();
                DisposeDxResources();   // SharpDX brushes/stroke/format MUST be disposed (DX11 device leak)
            }
        }

        // Pivot lines + signal text/triangles are drawn with SharpDX straight into the NT8 render target.
        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            base.OnRender(chartControl, chartScale);
            // Hit-test passes return early, so no SharpDX drawing runs during mouse hit testing.
            if (RenderTarget == null || IsInHitTest) return;
            // The navigation prologue runs on each render before any custom drawing, but only when
            // the panel, the control and the scale all exist.
            if (freeNav != null && ChartPanel != null && chartControl != null && chartScale != null)
                freeNav.OnRenderPrologue(chartControl, chartScale, ChartPanel, Bars);
            // Only the first render exception is printed (renderErrLogged stays true); later
            // frames keep trying and fail silently.
            try { RenderPivotLines(chartControl, chartScale); RenderSignalLabels(chartControl, chartScale); }
            catch (Exception ex) { if (!renderErrLogged) { renderErrLogged = true; Print("TW Price & Volume - FREE: render SharpDX ignorado: " + ex.Message); } }
        }

        /// <summary>
        /// Device resources belong to one render target, so all of them are released and the stroke
        /// style and text format are recreated here; brushes are rebuilt lazily on the next draw.
        /// </summary>
        public override void OnRenderTargetChanged()
        {
            DisposeDxResources();
            if (RenderTarget != null)
            {
                try
                {
                    // Direct2D custom dash lengths are measured in stroke widths, so the dot
                    // spacing grows with PivotWidth.
                    dotStroke = new StrokeStyle(RenderTarget.Factory, new StrokeStyleProperties
                    {
                        DashStyle = SharpDX.Direct2D1.DashStyle.Custom,
                        DashCap = CapStyle.Round,
                        StartCap = CapStyle.Round,
                        EndCap = CapStyle.Round
                    },
                        new float[] { 0.5f, 2.5f });
                }
                catch { dotStroke = null; }
                pivUpArgb = pivDnArgb = 0;
                // NoWrap keeps labels that combine several patterns, such as "R1 + Spring", on one
                // line, which the measuring and collision code depend on.
                signalTf = new TextFormat(Globals.DirectWriteFactory, "Arial", 12f) { WordWrapping = WordWrapping.NoWrap };
            }
        }

        /// <summary>
        /// Each resource is set to null after disposal, so a render-target change followed by
        /// termination never disposes the same object twice.
        /// </summary>
        private void DisposeDxResources()
        {
            if (pivUpDx != null) { pivUpDx.Dispose(); pivUpDx = null; }
            if (pivDnDx != null) { pivDnDx.Dispose(); pivDnDx = null; }
            if (dotStroke != null) { dotStroke.Dispose(); dotStroke = null; }
            if (signalTf != null) { signalTf.Dispose(); signalTf = null; }
            foreach (KeyValuePair<uint, SharpDX.Direct2D1.Brush> kv in sigBrushCache)
                if (kv.Value != null) kv.Value.Dispose();
            sigBrushCache.Clear();
            sigSizeCache.Clear();
            pivUpArgb = pivDnArgb = 0;
        }

        /// <summary>
        /// Order on each bar: sessions on every bar, then pivots and signals only after the
        /// warm-up, then the watermark near the right end of the data.
        /// </summary>
        protected override void OnBarUpdate()
        {
            if (CurrentBar < 0) return;
            ProcessSessions();
            // Warm-up: with the default PivotBars 2 this is max(25, 5) = 25; PivotBars 20 raises
            // it to 41, so IsPivotHigh can read 2*PivotBars bars back.
            int minBars = Math.Max(MinBarsForSignals, 2 * PivotBars + 1);
            if (CurrentBar >= minBars)
            {
                lock (dataLock) { ProcessPivotsLtf(); }
                ProcessSignals();
            }
            // Only the last two bars of the series redraw the watermark and the notice, instead of
            // every historical bar.
            if (CurrentBar >= Bars.Count - 2) DrawLockAndWatermark();
        }

        // ---------- Pivots (strict max right / non-strict max left) ----------
        private bool IsPivotHigh(int lr)
        {
            // lr is both the bars-ago of the candidate and the number of bars on each side: with
            // lr 2, High[2] must be strictly above High[1] and High[0] (newer) and no lower than
            // High[3] and High[4] (older), so a tie with an older bar still confirms.
            double pvt = High[lr];
            for (int k = 1; k <= lr; k++) { if (High[lr + k] > pvt) return false; if (High[lr - k] >= pvt) return false; }
            return true;
        }
        private bool IsPivotLow(int lr)
        {
            // Mirror of IsPivotHigh: newer lows must be strictly higher, while older lows may
            // equal the candidate.
            double pvt = Low[lr];
            for (int k = 1; k <= lr; k++) { if (Low[lr + k] < pvt) return false; if (Low[lr - k] <= pvt) return false; }
            return true;
        }

        // ---------- LTF line-break pivots, independent high/low ----------
        private void ProcessPivotsLtf()
        {
            int cb = CurrentBar;

            // Pivot High: confirmed level.
            if (ShowPivotHigh && IsPivotHigh(PivotBars))
            {
                // Confirmation lags by PivotBars: on bar 100 with PivotBars 2 the candidate is bar
                // 98, stored with that absolute index so its age and its drawing do not depend on
                // the current bar.
                int barAbs = cb - PivotBars;
                double val = High[PivotBars];
                arrUp.Add(new PivotLevel { Val = val, Bar = barAbs });
                DrawPivotMarker(true, barAbs, val);
            }
            // Levels older than PivotLookback bars are dropped before the break test, so an old
            // level that is broken now never produces a segment. The lookback check in the break loop
            // below is therefore always true on that path.
            for (int i = arrUp.Count - 1; i >= 0; i--) if (cb - arrUp[i].Bar > PivotLookback) arrUp.RemoveAt(i);
            // A pivot added on this bar cannot break here, because confirmation already required
            // High[0] to be strictly below it; looping from the end lets RemoveAt run inside the
            // loop.
            for (int i = arrUp.Count - 1; i >= 0; i--)
            {
                var lv = arrUp[i];
                if (High[0] > lv.Val)   // broken when strictly above
                {
                    if (ShowPivotHigh && cb - lv.Bar <= PivotLookback)
                        EnqueueBrokenSeg(lv.Val, lv.Bar, cb, true, PivotWidth);
                    arrUp.RemoveAt(i);
                }
            }

            // Pivot Low: confirmed level.
            if (ShowPivotLow && IsPivotLow(PivotBars))
            {
                int barAbs = cb - PivotBars;
                double val = Low[PivotBars];
                arrDn.Add(new PivotLevel { Val = val, Bar = barAbs });
                DrawPivotMarker(false, barAbs, val);
            }
            // Same age pruning as for highs: with PivotLookback 50, a low at bar 98 is dropped on
            // bar 149; a lookback of 0 drops every pivot on the bar it is confirmed, since its age
            // is already PivotBars.
            for (int i = arrDn.Count - 1; i >= 0; i--) if (cb - arrDn[i].Bar > PivotLookback) arrDn.RemoveAt(i);
            for (int i = arrDn.Count - 1; i >= 0; i--)
            {
                var lv = arrDn[i];
                if (Low[0] < lv.Val)    // broken when strictly below
                {
                    if (ShowPivotLow && cb - lv.Bar <= PivotLookback)
                        EnqueueBrokenSeg(lv.Val, lv.Bar, cb, false, PivotWidth);
                    arrDn.RemoveAt(i);
                }
            }
        }

        // Pivot markers use NT8's native Draw objects, tagged PVF*.
        private void DrawPivotMarker(bool isHigh, int barAbs, double val)
        {
            // The marker sits at the pivot's own bar, two ticks beyond its extreme.
            int barsAgo = CurrentBar - barAbs;
            // The tag contains the absolute bar, so each pivot keeps its own marker and drawing
            // the same pivot again replaces it instead of adding a copy.
            string tag = (isHigh ? "PVFmkU" : "PVFmkD") + barAbs;
            if (isHigh) Draw.TriangleDown(this, tag, false, barsAgo, val + 2 * TickSize, PivotHighColor);
            else Draw.TriangleUp(this, tag, false, barsAgo, val - 2 * TickSize, PivotLowColor);
        }

        /// <summary>
        /// Once there are more than MaxBrokenLines segments, the oldest are dropped first; the
        /// caller already holds dataLock.
        /// </summary>
        private void EnqueueBrokenSeg(double price, int originBar, int endBar, bool isHigh, float width)
        {
            brokenSegs.Enqueue(new BrokenSeg { Price = price, OriginBar = originBar, EndBar = endBar, IsHigh = isHigh, Width = width });
            while (brokenSegs.Count > MaxBrokenLines) brokenSegs.Dequeue();
        }

        // Cached SharpDX brush per pivot color (resolved lazily, refreshed only when the color changes).
        private SharpDX.Direct2D1.Brush PivDx(bool isHigh)
        {
            if (RenderTarget == null) return null;
            System.Windows.Media.SolidColorBrush mb = (isHigh ? PivotHighColor : PivotLowColor) as System.Windows.Media.SolidColorBrush;
            // A colour that is not a solid brush falls back to gray.
            Color c = (mb != null) ? mb.Color : Colors.Gray;
            // Packs A, R, G and B into one uint, so opaque red (255, 255, 0, 0) becomes 0xFFFF0000
            // and a colour change is caught by a single integer compare.
            uint argb = ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | (uint)c.B;
            if (isHigh)
            {
                // The old Direct2D brush is disposed before it is replaced; a frozen WPF brush is
                // converted with ToDxBrush for the current render target.
                if (pivUpDx == null || pivUpArgb != argb)
                {
                    if (pivUpDx != null) pivUpDx.Dispose();
                    System.Windows.Media.SolidColorBrush nc = new System.Windows.Media.SolidColorBrush(c);
                    nc.Freeze();
                    pivUpDx = nc.ToDxBrush(RenderTarget);
                    pivUpArgb = argb;
                }
                return pivUpDx;
            }
            if (pivDnDx == null || pivDnArgb != argb)
            {
                if (pivDnDx != null) pivDnDx.Dispose();
                System.Windows.Media.SolidColorBrush nc = new System.Windows.Media.SolidColorBrush(c);
                nc.Freeze();
                pivDnDx = nc.ToDxBrush(RenderTarget);
                pivDnArgb = argb;
            }
            return pivDnDx;
        }

        // Render-target broken-level lines, dotted, with the configured width.
        private void RenderPivotLines(ChartControl cc, ChartScale cs)
        {
            if (RenderTarget == null || cc == null || cs == null || ChartBars == null) return;
            Bars bars = ChartBars.Bars;
            if (bars == null || bars.Count == 0) return;
            int fromIdx = ChartBars.FromIndex, toIdx = ChartBars.ToIndex;
            // Min/Max accepts the scale limits in either order; lines whose price lies outside the
            // visible range are skipped.
            double pMin = Math.Min(cs.MinValue, cs.MaxValue), pMax = Math.Max(cs.MinValue, cs.MaxValue);
            // The previous antialias mode is saved here and restored after drawing.
            AntialiasMode oldAa = RenderTarget.AntialiasMode;
            RenderTarget.AntialiasMode = AntialiasMode.PerPrimitive;
            lock (dataLock)
            {
                SharpDX.Direct2D1.Brush upB = PivDx(true), dnB = PivDx(false);
                foreach (BrokenSeg s in brokenSegs)
                {
                    if (s.Price < pMin || s.Price > pMax) continue;
                    // Overlap test: a segment is kept if any part of its origin-to-end bar span
                    // lies within the visible FromIndex to ToIndex range.
                    if (s.EndBar < fromIdx || s.OriginBar > toIdx) continue;
                    SharpDX.Direct2D1.Brush br = s.IsHigh ? upB : dnB;
                    if (br == null) continue;
                    float x0 = cc.GetXByBarIndex(ChartBars, s.OriginBar);
                    float x1 = cc.GetXByBarIndex(ChartBars, s.EndBar);
                    float y = cs.GetYByValue(s.Price);
                    // Each segment is horizontal at the broken price, from the pivot bar to the
                    // breaking bar.
                    RenderTarget.DrawLine(new SharpDX.Vector2(x0, y), new SharpDX.Vector2(x1, y), br, s.Width, dotStroke);
                }
            }
            RenderTarget.AntialiasMode = oldAa;
        }

        /// <summary>
        /// Uses the same packing as PivDx, but a brush that is not solid falls back to white; the
        /// result serves as the label colour cache key.
        /// </summary>
        private static uint BrushArgb(System.Windows.Media.Brush b)
        {
            System.Windows.Media.SolidColorBrush sb = b as System.Windows.Media.SolidColorBrush;
            Color c = (sb != null) ? sb.Color : Colors.White;
            return ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | (uint)c.B;
        }

        // ---------- Signal labels: enqueue from OnBarUpdate, resolve bar -> chart pixels in OnRender ----------
        private void EnqueueSigLabel(int bar, double anchor, bool bull, string text, System.Windows.Media.Brush color)
        {
            // Takes dataLock itself because ProcessSignals runs outside the lock held for pivot
            // processing.
            lock (dataLock)
            {
                sigLabels.Enqueue(new SigLabel
                {
                    Bar = bar, Anchor = anchor, Bull = bull, Text = text, Argb = BrushArgb(color)
                });
                while (sigLabels.Count > MaxSigLabels) sigLabels.Dequeue();
            }
        }

        /// <summary>
        /// Turns the key back into a WPF colour; each distinct colour is converted once and reused
        /// until the render target changes.
        /// </summary>
        private SharpDX.Direct2D1.Brush SigBrush(uint argb)
        {
            if (RenderTarget == null) return null;
            SharpDX.Direct2D1.Brush b;
            if (sigBrushCache.TryGetValue(argb, out b) && b != null) return b;
            System.Windows.Media.SolidColorBrush nc = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            nc.Freeze();
            b = nc.ToDxBrush(RenderTarget);
            sigBrushCache[argb] = b;
            return b;
        }

        private SharpDX.Size2F MeasureSig(string text)
        {
            SharpDX.Size2F sz;
            if (sigSizeCache.TryGetValue(text, out sz)) return sz;
            // Measured in a 1000 by 100 layout box; with NoWrap the width is the natural
            // single-line width, including trailing whitespace.
            using (TextLayout tl = new TextLayout(Globals.DirectWriteFactory, text, signalTf, 1000f, 100f))
                sz = new SharpDX.Size2F(tl.Metrics.WidthIncludingTrailingWhitespace, tl.Metrics.Height);
            sigSizeCache[text] = sz;
            return sz;
        }

        // Filled triangle: tip toward the bar, half base hw, height th.
        private void FillTriangle(float cx, float tipY, float hw, float th, bool up, SharpDX.Direct2D1.Brush br)
        {
            if (RenderTarget == null || br == null) return;
            SharpDX.Vector2 p0, p1, p2;
            if (up)
            {   // below the bar: tip pointing up, base below
                p0 = new SharpDX.Vector2(cx, tipY);
                p1 = new SharpDX.Vector2(cx - hw, tipY + th);
                p2 = new SharpDX.Vector2(cx + hw, tipY + th);
            }
            else
            {   // above the bar: tip pointing down, base above
                p0 = new SharpDX.Vector2(cx, tipY);
                p1 = new SharpDX.Vector2(cx - hw, tipY - th);
                p2 = new SharpDX.Vector2(cx + hw, tipY - th);
            }
            // The geometry is disposed in finally even if building or filling throws; errors are
            // swallowed so one failed triangle does not stop the remaining labels.
            SharpDX.Direct2D1.PathGeometry geo = null;
            try
            {
                geo = new SharpDX.Direct2D1.PathGeometry(RenderTarget.Factory);
                using (GeometrySink sink = geo.Open())
                {
                    sink.BeginFigure(p0, FigureBegin.Filled);
                    sink.AddLine(p1);
                    sink.AddLine(p2);
                    sink.EndFigure(FigureEnd.Closed);
                    sink.Close();
                }
                RenderTarget.FillGeometry(geo, br);
            }
            catch { }
            finally { if (geo != null) geo.Dispose(); }
        }

        // True when the candle's high/low range crosses the vertical band [top, bottom] on screen (chart pixels).
        private bool CandCrossesBand(ChartScale cs, Bars bars, int j, float top, float bottom)
        {
            float yHigh = cs.GetYByValue(bars.GetHigh(j));
            float yLow = cs.GetYByValue(bars.GetLow(j));
            // Screen y grows downward, so the high maps to the smaller y and this is an
            // interval-overlap test; for example a band at 100..114 and a candle at 110..150
            // overlap.
            return yHigh <= bottom && yLow >= top;
        }

        // Renders signal triangles and texts: visible history viewport + 3-bar overscan for neighbour collision detection.
        private void RenderSignalLabels(ChartControl cc, ChartScale cs)
        {
            // signalTf is required, so no labels are drawn between the loss of a render target and
            // the next OnRenderTargetChanged.
            if (RenderTarget == null || cc == null || cs == null || ChartBars == null || ChartPanel == null || signalTf == null) return;
            Bars bars = ChartBars.Bars;
            if (bars == null || bars.Count == 0) return;
            int fromIdx = ChartBars.FromIndex, toIdx = ChartBars.ToIndex;
            int lastIdx = bars.Count - 1;
            // A 20-pixel margin above and below the panel still lets triangles and labels draw
            // just outside its edges.
            float panelTop = ChartPanel.Y - 20, panelBottom = ChartPanel.Y + ChartPanel.H + 20;
            // Half the candle width plus one pixel, at least 2, used as the horizontal half-extent
            // of each neighbouring candle.
            float halfW = (float)cc.BarWidth * 0.5f + 1f; if (halfW < 2f) halfW = 2f;
            // A tick size of zero or less is replaced by a tiny positive value before any tick
            // offsets are computed.
            double ts = TickSize; if (ts <= 0) ts = 0.00000001;
            AntialiasMode oldAa = RenderTarget.AntialiasMode;
            RenderTarget.AntialiasMode = AntialiasMode.PerPrimitive;
            lock (dataLock)
            {
                foreach (SigLabel sl in sigLabels)
                {
                    if (sl.Bar < fromIdx - 3 || sl.Bar > toIdx + 3) continue;
                    SharpDX.Direct2D1.Brush br = SigBrush(sl.Argb);
                    if (br == null) continue;
                    float cx = cc.GetXByBarIndex(ChartBars, sl.Bar);
                    // Bull marks hang below the low and bear marks sit above the high; the tip
                    // starts two ticks beyond the extreme and is moved 10 px further out, e.g. a
                    // bull tip at y 300 gives triY 310.
                    float triTip = cs.GetYByValue(sl.Bull ? sl.Anchor - (2 * ts) : sl.Anchor + (2 * ts));
                    float triY = sl.Bull ? triTip + 10f : triTip - 10f;
                    if (triY >= panelTop && triY <= panelBottom)
                        FillTriangle(cx, triY, 5f, 9f, sl.Bull, br);
                    if (!ShowSignalText) continue;

                    // Natural text size via DirectWrite TextLayout, cached per distinct text
                    SharpDX.Size2F txtSz = MeasureSig(sl.Text);
                    float tw = txtSz.Width;
                    float th = txtSz.Height;
                    float halfH = th * 0.5f;

                    // Label centre SignalLabelOffsT ticks from the bar, but at least 4 px beyond the triangle base.
                    float triCenter = sl.Bull ? triY + 9f : triY - 9f;
                    float labelAnchor = cs.GetYByValue(sl.Bull ? sl.Anchor - (SignalLabelOffsT * ts) : sl.Anchor + (SignalLabelOffsT * ts));
                    // Bull example: triY 310 puts the triangle base at 319; with text height 14
                    // (halfH 7) the centre must be at least 319 + 4 + 7 = 330, so a tick-based
                    // anchor at 325 is pushed down to 330.
                    float centerY = sl.Bull ? Math.Max(labelAnchor, triCenter + 4 + halfH) : Math.Min(labelAnchor, triCenter - 4 - halfH);
                    // A label whose centre falls outside the padded panel is skipped, although its
                    // triangle may already have been drawn.
                    if (centerY < panelTop || centerY > panelBottom) continue;
                    // The vertical band the text fills; only candles that cross this band count as
                    // obstacles.
                    float bandTop = centerY - halfH, bandBottom = centerY + halfH;

                    // Horizontal collision with neighbours: nearest crossing candle edge
                    // leftwards / rightwards; when no free space exists, the text stays centred.
                    float txtLeft = cx - tw / 2f, txtRight = cx + tw / 2f;
                    float wallLeft = float.NegativeInfinity, wallRight = float.PositiveInfinity;
                    // Scans left from the signal bar until candles lie more than one text width
                    // past the text's left edge.
                    for (int j = sl.Bar - 1; j >= 0; j--)
                    {
                        float jr = cc.GetXByBarIndex(ChartBars, j);
                        if (jr + halfW <= txtLeft - tw) break;   // far behind: left wall already final
                        if (CandCrossesBand(cs, bars, j, bandTop, bandBottom))
                        {
                            // The left wall is a crossing candle's right edge plus 2 px; the
                            // largest such value belongs to the nearest obstacle.
                            float wall = jr + halfW + 2f;
                            if (wall > wallLeft) wallLeft = wall;   // nearest crossing candle edge
                        }
                    }
                    for (int j = sl.Bar + 1; j <= lastIdx; j++)
                    {
                        float jr = cc.GetXByBarIndex(ChartBars, j);
                        // The right scan stops once candles lie more than one text width beyond
                        // the text's right edge.
                        if (jr - halfW >= txtRight + tw) break;
                        if (CandCrossesBand(cs, bars, j, bandTop, bandBottom))
                        {
                            // The right wall is stored as the largest allowed left edge for the
                            // text: the candle's left edge minus 2 px minus the text width.
                            float wall = jr - halfW - 2f - tw;
                            if (wall < wallRight) wallRight = wall;   // nearest crossing candle edge
                        }
                    }
                    // Clamps the centred left edge between the walls: cx 100 and tw 40 give
                    // txtLeft 80, and walls at 85 and 120 yield 85, shifting the text 5 px right;
                    // if the walls cross, e.g. 95 and 90, the text stays at 80.
                    float txtX = wallLeft > wallRight ? txtLeft : Math.Max(wallLeft, Math.Min(txtLeft, wallRight));
                    // The layout rectangle adds 4 px of width and 2 px of height to the measured
                    // size, so text at its measured width is not clipped.
                    RenderTarget.DrawText(sl.Text, signalTf, new SharpDX.RectangleF(txtX, bandTop, tw + 4f, th + 2f), br);
                }
            }
            RenderTarget.AntialiasMode = oldAa;
        }

        // Candle helpers for the signal patterns.
        private bool BullCandle(int ago) { return Close[ago] > Open[ago]; }
        private bool BearCandle(int ago) { return Close[ago] < Open[ago]; }
        private double Rng(int ago) { return High[ago] - Low[ago]; }
        /// <summary>
        /// Median range over period bars starting startAgo bars back; with period 10, m is 5 and
        /// the result is the mean of sorted w[4] and w[5], while an odd period returns the middle
        /// element.
        /// </summary>
        private double MedianHL(int period, int startAgo)
        {
            double[] w = new double[period];
            for (int i = 0; i < period; i++) w[i] = High[startAgo + i] - Low[startAgo + i];
            Array.Sort(w);
            int m = period / 2;
            return (period % 2 != 0) ? w[m] : (w[m - 1] + w[m]) / 2.0;
        }
        /// <summary>
        /// Compares this bar's range with the median of the 10 bars before it, excluding the bar
        /// itself.
        /// </summary>
        private bool WideRange(int ago) { return Rng(ago) > MedianHL(10, ago + 1); }
        /// <summary>
        /// Volume must exceed 1.75 times its 20-bar simple average, which includes the tested bar;
        /// an average of 1000 needs more than 1750.
        /// </summary>
        private bool HighVolume(int ago) { return Volume[ago] > SMA(Volume, 20)[ago] * 1.75; }
        /// <summary>
        /// On a zero-range bar both third tests are false, since Close then equals Low.
        /// </summary>
        private bool CloseLowerThird(int ago) { return Close[ago] < Low[ago] + Rng(ago) / 3.0; }
        private bool CloseUpperThird(int ago) { return Close[ago] > Low[ago] + Rng(ago) * 2.0 / 3.0; }
        /// <summary>
        /// SOS: a wide, high-volume bull candle closing in its top third and above the previous
        /// high; SowBar is the mirror, closing below the previous low.
        /// </summary>
        private bool SosBar(int ago) { return WideRange(ago) && HighVolume(ago) && BullCandle(ago) && CloseUpperThird(ago) && Close[ago] > High[ago + 1]; }
        private bool SowBar(int ago) { return WideRange(ago) && HighVolume(ago) && BearCandle(ago) && CloseLowerThird(ago) && Close[ago] < Low[ago + 1]; }

        /// <summary>
        /// Joins pattern names with " + ", so R1 followed by Spring gives "R1 + Spring".
        /// </summary>
        private static string AddName(string txt, string name) { return txt == "" ? name : txt + " + " + name; }

        private void ProcessSignals()
        {
            // LTF pattern library (free edition); confluence excluded.
            bool isBull = Side != PVFSignalSide.Bajistas;
            bool isBear = Side != PVFSignalSide.Alcistas;
            double r0 = Rng(0);
            // bull_1: the bar undercuts the previous low yet opens and closes in the top quarter
            // of its own range; with high 10 and low 6 the threshold is 9, so open 9.2 and close
            // 9.8 qualify.
            bool bull_1 = Low[0] < Low[1] && Open[0] > High[0] - r0 / 4 && Close[0] > High[0] - r0 / 4;
            // bull_2: a wide bearish bar, then a bullish bar that takes out its low and closes
            // above its high minus a quarter of its range.
            bool bull_2 = BearCandle(1) && WideRange(1) && Close[0] > High[1] - Rng(1) / 4 && BullCandle(0) && Low[0] < Low[1];
            // bull_3: a wide bearish bar closing in its lower third, then a bearish bar with a
            // lower low, then a bullish close above the first bar's midpoint.
            bool bull_3 = WideRange(2) && BearCandle(2) && CloseLowerThird(2) && BearCandle(1) && Low[1] < Low[2] && Close[0] > (High[2] + Low[2]) / 2.0 && BullCandle(0);
            // bull_4: the previous bar is a SOW bar and the current bullish bar closes above its
            // high.
            bool bull_4 = SowBar(1) && BullCandle(0) && Close[0] > High[1];
            // bull_5: MIN(Low, 10)[1] is the lowest low of the 10 bars before this one, so the bar
            // must set a new 10-bar low while closing above the previous close.
            bool bull_5 = Low[0] < MIN(Low, 10)[1] && Close[0] > Close[1] && BullCandle(0);
            // bull_6: the current bar itself is a SOS bar.
            bool bull_6 = SosBar(0);

            // The bear patterns follow the bull ones with highs and lows swapped.
            bool bear_1 = High[0] > High[1] && Open[0] < Low[0] + r0 / 4 && Close[0] < Low[0] + r0 / 4;
            bool bear_2 = BullCandle(1) && WideRange(1) && Close[0] < Low[1] + Rng(1) / 4 && BearCandle(0) && High[0] > High[1];
            // bear_3 is not an exact mirror of bull_3: it needs a close below bar 2's low instead
            // of beyond its midpoint, and sets no candle-colour condition on bar 1.
            bool bear_3 = WideRange(2) && BullCandle(2) && CloseUpperThird(2) && High[1] > High[2] && Close[0] < Low[2] && BearCandle(0);
            bool bear_4 = SosBar(1) && BearCandle(0) && Close[0] < Low[1];
            // bear_5: a new high above the 10 previous highs with a close below the previous
            // close.
            bool bear_5 = High[0] > MAX(High, 10)[1] && Close[0] < Close[1] && BearCandle(0);
            bool bear_6 = SowBar(0);

            // Signal flags = side filter && pattern toggle && pattern.
            bool bRT_1 = isBull && ShowR1 && bull_1;
            bool bRT_2 = isBull && ShowR2 && bull_2;
            bool bRT_3 = isBull && ShowR3 && bull_3;
            bool bRT_4 = isBull && ShowR4 && bull_4;
            bool bRT_5 = isBull && ShowSpringUpthrust && bull_5;
            bool bRT_6 = isBull && ShowSosSow && bull_6;
            bool sRT_1 = isBear && ShowR1 && bear_1;
            bool sRT_2 = isBear && ShowR2 && bear_2;
            bool sRT_3 = isBear && ShowR3 && bear_3;
            bool sRT_4 = isBear && ShowR4 && bear_4;
            bool sRT_5 = isBear && ShowSpringUpthrust && bear_5;
            bool sRT_6 = isBear && ShowSosSow && bear_6;

            // Names are added in the fixed order R1 to R4, Spring, SOSbar, so the text lists every
            // pattern that fired on the bar.
            string bText = "";
            if (bRT_1) bText = AddName(bText, "R1");
            if (bRT_2) bText = AddName(bText, "R2");
            if (bRT_3) bText = AddName(bText, "R3");
            if (bRT_4) bText = AddName(bText, "R4");
            if (bRT_5) bText = AddName(bText, "Spring");
            if (bRT_6) bText = AddName(bText, "SOSbar");
            string sText = "";
            if (sRT_1) sText = AddName(sText, "R1");
            if (sRT_2) sText = AddName(sText, "R2");
            if (sRT_3) sText = AddName(sText, "R3");
            if (sRT_4) sText = AddName(sText, "R4");
            if (sRT_5) sText = AddName(sText, "Upthrust");
            if (sRT_6) sText = AddName(sText, "SOWbar");

            // At most one bull and one bear label per bar, and both can appear on the same bar.
            bool hasB = bText != "", hasS = sText != "";

            // Label color precedence chain.
            System.Windows.Media.Brush bCol = bRT_5 ? cSpring : bRT_6 ? cSos : bRT_1 ? cR1 : bRT_2 ? cR2 : bRT_3 ? cR3 : bRT_4 ? cR4 : cBullDef;
            System.Windows.Media.Brush sCol = sRT_5 ? cUpthrust : sRT_6 ? cSow : sRT_1 ? cR1 : sRT_2 ? cR2 : sRT_3 ? cR3 : sRT_4 ? cR4 : cBearDef;

            // Labels anchor on the bar's low (bull) or high (bear) at the absolute CurrentBar
            // index.
            if (hasB) EnqueueSigLabel(CurrentBar, Low[0], true, bText, bCol);
            if (hasS) EnqueueSigLabel(CurrentBar, High[0], false, sText, sCol);
        }

        // ---------- Sessions (time of day in the trading-hours time zone) ----------
        private void CurrentSessions(out bool inLon, out bool inNY, out bool inTok)
        {
            // Bar time is converted from the platform time zone to the instrument exchange time
            // before comparison with the session windows.
            TimeZoneInfo exchTz = (Bars != null && Bars.TradingHours != null && Bars.TradingHours.TimeZoneInfo != null)
                ? Bars.TradingHours.TimeZoneInfo : Globals.GeneralOptions.TimeZoneInfo;
            // Time[0] is taken in the configured general time zone; without a trading-hours zone
            // both zones match and the time is unchanged.
            DateTime exchTime = TimeZoneInfo.ConvertTime(Time[0], Globals.GeneralOptions.TimeZoneInfo, exchTz);
            TimeSpan tod = exchTime.TimeOfDay;
            // Bounds end at :59 seconds, so adjacent windows never share a boundary second.
            inLon = tod >= new TimeSpan(2, 0, 0) && tod <= new TimeSpan(8, 29, 59);
            inNY = tod >= new TimeSpan(8, 30, 0) && tod <= new TimeSpan(16, 59, 59);
            // Tokyo wraps past midnight, hence OR instead of AND.
            inTok = tod >= new TimeSpan(17, 0, 0) || tod <= new TimeSpan(1, 59, 59);
        }

        // One box + name label per session activation; the box grows with the session range.
        private void ProcessSessions()
        {
            bool inLon, inNY, inTok;
            CurrentSessions(out inLon, out inNY, out inTok);
            // Each session keeps its own start, range and tag through ref parameters, so one
            // routine serves all three.
            UpdateSession(UseLondon, inLon, ref lonStart, ref lonHi, ref lonLo, ref lonTag, "PVFboxLon", "London", colLondon);
            UpdateSession(UseNewYork, inNY, ref nyStart, ref nyHi, ref nyLo, ref nyTag, "PVFboxNY", "New York", colNewYork);
            UpdateSession(UseTokyo, inTok, ref tokStart, ref tokHi, ref tokLo, ref tokTag, "PVFboxTok", "Tokio", colTokyo);
        }

        /// <summary>
        /// Per bar: a disabled session only resets its start; inside the window the box is opened
        /// on the first bar or extended on later ones; the first bar outside closes it.
        /// </summary>
        private void UpdateSession(bool on, bool inSes, ref int startBar, ref double hi, ref double lo, ref string tag, string baseTag, string name, System.Windows.Media.Brush col)
        {
            // A disabled session keeps startBar at -1 and draws nothing.
            if (!on) { startBar = -1; return; }
            if (inSes)
            {
                if (startBar < 0)
                {
                    // Session start: open the box and print the name below the low.
                    startBar = CurrentBar;
                    hi = High[0]; lo = Low[0];
                    // The tag carries the start bar, so every activation gets a new box and
                    // earlier boxes stay on the chart.
                    tag = baseTag + "_" + CurrentBar.ToString();
                }
                else
                {
                    double nHi = Math.Max(hi, High[0]), nLo = Math.Min(lo, Low[0]);
                    // If the range is unchanged, only the rectangle is redrawn so its right edge
                    // follows the current bar; the label keeps its place.
                    if (nHi == hi && nLo == lo)
                    {
                        Draw.Rectangle(this, tag, false, CurrentBar - startBar, hi, CB, lo, Brushes.Transparent, col, 14);
                        return;
                    }
                    hi = nHi; lo = nLo;
                }
                // A box started at bar 200 and now at bar 215 gives ago 15, so the rectangle spans
                // bars 200 to 215 between the running high and low.
                int ago = CurrentBar - startBar;
                Draw.Rectangle(this, tag, false, ago, hi, CB, lo, Brushes.Transparent, col, 14);
                // The name sits at the session's start bar, SessionLabelOffsT ticks below the
                // running low, and moves down whenever the low extends; the "L" suffix keeps its
                // tag apart from the box.
                Draw.Text(this, tag + "L", false, name, ago, lo - SessionLabelOffsT * TickSize, CB, col, sessionLabelFont, System.Windows.TextAlignment.Left, null, null, 0);
            }
            else if (startBar >= 0)
            {
                // Resetting to -1 lets the next bar inside the window open a new box under a new
                // tag.
                startBar = -1;   // session end: box and label stay as drawn
            }
        }

        // ---------- Watermark + premium lock ----------
        private void DrawLockAndWatermark()
        {
            // Fixed-position objects with constant tags, so each call replaces the earlier
            // watermark and notice instead of adding new ones.
            Draw.TextFixed(this, "PVFwm", "TW Price & Volume - FREE", TextPosition.BottomRight, wmText, watermarkFont, Brushes.Transparent, wmArea, 55);
            // Any locked input set to true shows the notice; when all of them are false it is
            // removed.
            bool showNag = ShowLivePivots || ShowInsideBar || ShowEngulfing || ShowPinbar || ShowTwoB || ShowIbsReversal
                || ShowVolumeShakeout || ShowVolumeBreakout || UseConfluence || UseVWAP_D || UseVWAP_W || UseVWAP_M
                || ShowPD || ShowPW || ShowPM || EnableFilters;
            if (showNag)
            {
                string nag = "🔒 Función disponible en la versión superior\nDesbloquea más patrones de entrada, confluencia, VWAPs, niveles previos H/L,\nmodo filtros, semáforo, alertas, todos los pivotes vivos y pivotes en timeframe superior.\nActualiza en vendor.example/indicador-price-volume";
                Draw.TextFixed(this, "PVFnag", nag, TextPosition.Center, nagText, nagFont, Brushes.Transparent, nagArea, 90);
            }
            else RemoveDrawObject("PVFnag");
        }

        /// <summary>
        /// Frozen, so the brush can be read from threads other than the one that created it.
        /// </summary>
        private static System.Windows.Media.Brush MakeBrush(byte r, byte g, byte b)
        {
            System.Windows.Media.SolidColorBrush sb = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
            sb.Freeze();
            return sb;
        }

        /// <summary>
        /// Opacity is set before Freeze because a frozen brush can no longer be changed.
        /// </summary>
        private static System.Windows.Media.Brush MakeBrushO(System.Windows.Media.Color c, double opacity)
        {
            System.Windows.Media.SolidColorBrush sb = new System.Windows.Media.SolidColorBrush(c); sb.Opacity = opacity; sb.Freeze(); return sb;
        }

        #region Nested

        /// <summary>
        /// A class, so the pivot lists hold references to entries instead of copies.
        /// </summary>
        private class PivotLevel { public double Val; public int Bar; }
        /// <summary>
        /// Queued broken segment: Price is the broken level, and OriginBar and EndBar are absolute
        /// bar indexes.
        /// </summary>
        private struct BrokenSeg { public double Price; public int OriginBar; public int EndBar; public bool IsHigh; public float Width; }
        /// <summary>
        /// Argb is the packed colour used as the SigBrush cache key.
        /// </summary>
        private struct SigLabel { public int Bar; public double Anchor; public bool Bull; public string Text; public uint Argb; }

        #endregion

        #region Properties

        [NinjaScriptProperty]
        [Display(Name = "Versión superior (enlace)", Description = "Copia y pega en tu navegador para ver la versión superior.", Order = 1, GroupName = "07. ℹ️ Información")]
        public string UpgradeUrl { get; set; }

        // UiMode configures the chart navigation (Interfaz); Libre turns NT's auto scale off. Default Libre.
        [TypeConverter(typeof(NinjaTrader.NinjaScript.PVFUiModeConverter))]
        [Display(Name = "Interfaz", Description = "Modo de navegación del gráfico. «Interfaz nativa de NinjaTrader»: comportamiento estándar de NT. «Interfaz libre» (recomendado): la escala de precio se ajusta solo a las velas (los niveles lejanos no estiran el eje), arrastre vertical libre sin Ctrl (doble clic = escala automática), la rueda del ratón hace zoom, el grosor de las velas se mantiene proporcional al zoom y la rueda lateral (tilt) desplaza el gráfico en el tiempo. Default: Interfaz libre.", Order = 0, GroupName = "00. Configuración")]
        public PVFUiMode UiMode { get; set; }

        /// <summary>
        /// Age limit in bars for unbroken pivots, applied by the pruning in ProcessPivotsLtf.
        /// </summary>
        [NinjaScriptProperty]
        [Range(0, int.MaxValue), Display(Name = "Velas atrás (lookback)", Description = "Máximo de barras hacia atrás en las que se dibujan líneas al romper un pivote.", Order = 1, GroupName = "01. Pivotes")]
        public int PivotLookback { get; set; }

        /// <summary>
        /// Bars on each side of a pivot; it also raises the warm-up to 2*PivotBars+1 when that
        /// exceeds 25.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, int.MaxValue), Display(Name = "Velas pivote (L = R)", Description = "Barras a izquierda y derecha para confirmar un pivote.", Order = 2, GroupName = "01. Pivotes")]
        public int PivotBars { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Mostrar Pivot High", Description = "Dibuja líneas al romper un pivote de máximos confirmado.", Order = 3, GroupName = "01. Pivotes")]
        public bool ShowPivotHigh { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Mostrar Pivot Low", Description = "Dibuja líneas al romper un pivote de mínimos confirmado.", Order = 4, GroupName = "01. Pivotes")]
        public bool ShowPivotLow { get; set; }

        /// <summary>
        /// Passed as the stroke width of the broken-level lines.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, 3), Display(Name = "Grosor de línea", Order = 5, GroupName = "01. Pivotes")]
        public int PivotWidth { get; set; }

        /// <summary>
        /// XmlIgnore because a WPF brush does not serialize; the hidden string property below
        /// stores it through Serialize.BrushToString and StringToBrush.
        /// </summary>
        [XmlIgnore, Display(Name = "Color Pivot High", Order = 6, GroupName = "01. Pivotes")]
        public System.Windows.Media.Brush PivotHighColor { get; set; }
        [Browsable(false)]
        public string PivotHighColorSerialize { get { return Serialize.BrushToString(PivotHighColor); } set { PivotHighColor = Serialize.StringToBrush(value); } }

        [XmlIgnore, Display(Name = "Color Pivot Low", Order = 7, GroupName = "01. Pivotes")]
        public System.Windows.Media.Brush PivotLowColor { get; set; }
        [Browsable(false)]
        public string PivotLowColorSerialize { get { return Serialize.BrushToString(PivotLowColor); } set { PivotLowColor = Serialize.StringToBrush(value); } }

        /// <summary>
        /// Locked: setting it only makes DrawLockAndWatermark show the notice.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "🔒 Mostrar todos los pivotes vivos", Description = "🔒 Disponible en la versión superior. Traza una línea desde CADA pivote confirmado y la mantiene viva hasta que se rompe (no solo al romperse, como aquí). En esta versión solo dispara el aviso de actualización.", Order = 8, GroupName = "01. Pivotes")]
        public bool ShowLivePivots { get; set; }

        /// <summary>
        /// Read in ProcessSignals to drop the bull or the bear side before any label is built.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Patrones (lado)", Description = "Filtra el lado de las señales: solo alcistas, solo bajistas o ambos.", Order = 1, GroupName = "02. Señales")]
        public PVFSignalSide Side { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Reversal 1", Description = "R1: una vela barre el extremo de la previa y se da la vuelta cerrando a favor del nivel.", Order = 2, GroupName = "02. Señales")]
        public bool ShowR1 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Reversal 2", Description = "R2: vela de intencionalidad + vela de reversión que niega buena parte del rango de la primera.", Order = 3, GroupName = "02. Señales")]
        public bool ShowR2 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Reversal 3", Description = "R3: intencionalidad + transición + reversión (tres velas).", Order = 4, GroupName = "02. Señales")]
        public bool ShowR3 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Reversal 4", Description = "R4: intencionalidad + reversión total tipo envolvente.", Order = 5, GroupName = "02. Señales")]
        public bool ShowR4 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Spring / Upthrust", Description = "Barrido de un extremo relevante con vuelta y cierre a favor del nivel.", Order = 6, GroupName = "02. Señales")]
        public bool ShowSpringUpthrust { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "SOSbar / SOWbar", Description = "Vela de intencionalidad: rango amplio, volumen alto y cierre en el extremo.", Order = 7, GroupName = "02. Señales")]
        public bool ShowSosSow { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Mostrar texto de señal", Order = 8, GroupName = "02. Señales")]
        public bool ShowSignalText { get; set; }

        // Premium inputs: locked in the free edition, they only trigger the upgrade notice.
        [NinjaScriptProperty]
        [Display(Name = "Inside Bar", Description = "🔒 Disponible en la versión superior.", Order = 1, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowInsideBar { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Envolvente", Description = "🔒 Disponible en la versión superior.", Order = 2, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowEngulfing { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Pinbar (Hammer/Shooting)", Description = "🔒 Disponible en la versión superior.", Order = 3, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowPinbar { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "2B", Description = "🔒 Disponible en la versión superior.", Order = 4, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowTwoB { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "IBS Reversal", Description = "🔒 Disponible en la versión superior.", Order = 5, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowIbsReversal { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Sacudida con volumen", Description = "🔒 Disponible en la versión superior.", Order = 6, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowVolumeShakeout { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Ruptura con volumen", Description = "🔒 Disponible en la versión superior.", Order = 7, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool ShowVolumeBreakout { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Confluencia", Description = "🔒 Disponible en la versión superior.", Order = 8, GroupName = "03. 🔒 Señales extra (versión superior)")]
        public bool UseConfluence { get; set; }

        /// <summary>
        /// The windows are checked in exchange time by CurrentSessions.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "London", Description = "Sesión de Londres (02:00–08:29 hora del exchange).", Order = 1, GroupName = "04. Sesiones")]
        public bool UseLondon { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "New York", Description = "Sesión de Nueva York (08:30–16:59 hora del exchange).", Order = 2, GroupName = "04. Sesiones")]
        public bool UseNewYork { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Tokio", Description = "Sesión de Tokio (17:00–01:59 hora del exchange).", Order = 3, GroupName = "04. Sesiones")]
        public bool UseTokyo { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "VWAP Diario", Description = "🔒 Disponible en la versión superior.", Order = 1, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool UseVWAP_D { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "VWAP Semanal", Description = "🔒 Disponible en la versión superior.", Order = 2, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool UseVWAP_W { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "VWAP Mensual", Description = "🔒 Disponible en la versión superior.", Order = 3, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool UseVWAP_M { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Previo Máx/Mín Diario", Description = "🔒 Disponible en la versión superior.", Order = 4, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool ShowPD { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Previo Máx/Mín Semanal", Description = "🔒 Disponible en la versión superior.", Order = 5, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool ShowPW { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "Previo Máx/Mín Mensual", Description = "🔒 Disponible en la versión superior.", Order = 6, GroupName = "05. 🔒 Niveles relevantes (versión superior)")]
        public bool ShowPM { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "Activar modo filtros", Description = "🔒 Disponible en la versión superior.", Order = 1, GroupName = "06. 🔒 Modo Filtros (versión superior)")]
        public bool EnableFilters { get; set; }

        #endregion
    }
}

namespace NinjaTrader.NinjaScript
{
    // Chart navigation modes for UiMode: the host's native behaviour, or the free navigation (PVFFreeNav).
    public enum PVFUiMode { Nativa, Libre }

    // Side filter for the signal patterns.
    public enum PVFSignalSide { Alcistas, Bajistas, Ambos }

    /// <summary>
    /// Shows each UiMode as its text in the property grid and turns each text back into its mode.
    /// </summary>
    public class PVFUiModeConverter : TypeConverter
    {
        /// <summary>
        /// These display texts are the only strings ConvertFrom maps itself;
        /// GetStandardValuesExclusive limits the grid to these two.
        /// </summary>
        private const string NativaText = "Interfaz nativa de NinjaTrader";
        private const string LibreText = "Interfaz libre";

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { NativaText, LibreText });
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == NativaText) return PVFUiMode.Nativa;
            if (text == LibreText) return PVFUiMode.Libre;
            // Any other string is passed to the base converter.
            return base.ConvertFrom(context, culture, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Any mode other than Libre is shown with the native text.
            if (destinationType == typeof(string) && value is PVFUiMode)
                return (PVFUiMode)value == PVFUiMode.Libre ? LibreText : NativaText;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
