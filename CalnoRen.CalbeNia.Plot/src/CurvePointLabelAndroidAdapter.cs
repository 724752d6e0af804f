/*
 * Keeps popup labels anchored to plot points on Android and lets the user drag one along the
 * selected curve to pick another point. Labels live in a dictionary from Marker to its view, where
 * a null view means the marker is registered but not shown. The generator's events rebuild, hide
 * or remove those views. A press on a label starts a 200 ms hold check; if the finger is still
 * down after it, drag mode adds a cursor and drop zones around each point of the selected curve,
 * Move replaces the labels with one for the point under the cursor, and Up selects that point.
 * View changes are posted to the UI thread, and touch work is gated by the generator's thread
 * manager lock and token.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using CalnoRen.CalbeNia.Plot.UIAdapters;

namespace CalnoRen.CalbeNia.Plot {
    /// <summary>
    /// SetCurvesGenerator must be called after construction and before any label is drawn or
    /// touched, since the drawing and touch paths read CurvesGenerator and its UIAdapter.
    /// </summary>
    public class CurvePointLabelAndroidAdapter : ICurvePointLabelAdapter<CurvesGeneratorAndroidUIAdapter> {
        /// <summary>
        /// Multiplies plot coordinates into container pixels and turns fixed sizes such as the
        /// 25-unit triangle into pixels; at 2.0 that triangle is 50 px.
        /// </summary>
        private float DPIScaleFactor;
        private CurvesGenerator<CurvesGeneratorAndroidUIAdapter> CurvesGenerator;
        private ViewGroup PlotContainer;
        private Activity UIActivity;

        /// <summary>
        /// Marker to label view; a key with a null value is registered but has no view, which is
        /// how hidden labels wait to be rebuilt on the next draw.
        /// </summary>
        private Dictionary<Marker, FrameLayout> CurvePointLabels;
        /// <summary>
        /// Unscaled screen position each label's view was built at, read by CurvePointLabelMoved to
        /// decide whether a redraw must rebuild the view.
        /// </summary>
        private Dictionary<Marker, System.Drawing.PointF> CurvePointLabelPositions = new Dictionary<Marker, System.Drawing.PointF>();
        /// <summary>
        /// True while the 200 ms hold window after a press is open; a release clears it, which ends
        /// the window early and makes the press a tap.
        /// </summary>
        private bool CheckingDragOrTap;
        /// <summary>
        /// Time of the press that opened the hold window; Up compares against it to tell a drop
        /// from a tap.
        /// </summary>
        private DateTime CurvePointLabelDownTime;

        /// <summary>
        /// Built when drag mode starts: one rectangle in container pixels per point of the selected
        /// curve, paired with that point's index; cleared when the release is processed.
        /// </summary>
        private List<Tuple<Android.Graphics.RectF, int>> DropZones;
        /// <summary>
        /// False while a release is being processed, so a new press cannot start a hold check
        /// meanwhile.
        /// </summary>
        private bool ReadyToAcceptTouch;

        /// <summary>
        /// MouseDownDetected marks a press that a later Up must handle; MouseDownDone is false from
        /// the start of a hold check until the tap is resolved or the drag cursor and drop zones
        /// exist, and Up and Move wait on it.
        /// </summary>
        public bool MouseDownDetected, MouseDownDone;

        /// <summary>
        /// Faint triangle that follows the finger in drag mode; while it is non-null the Move
        /// branch is active.
        /// </summary>
        private ImageView DragCursor;

        /// <summary>Labels are views added to plotContainer; the generator is given through SetCurvesGenerator.</summary>
        public CurvePointLabelAndroidAdapter(ViewGroup plotContainer, Activity activity, float dPIScaleFactor) {
            PlotContainer = plotContainer;
            UIActivity = activity;
            DPIScaleFactor = dPIScaleFactor;
            CurvePointLabels = new Dictionary<Marker, FrameLayout>();
            DropZones = new List<Tuple<Android.Graphics.RectF, int>>();
            ReadyToAcceptTouch = true;
            MouseDownDone = true;
        }

        /// <summary>
        /// Subscribes the four generator events that drive this adapter: clear removes all labels,
        /// draw rebuilds them, panning or zooming hides them, and a visibility change removes that
        /// curve's labels. Each call adds the handlers again.
        /// </summary>
        public void SetCurvesGenerator(CurvesGenerator<CurvesGeneratorAndroidUIAdapter> curvesGenerator) {
            CurvesGenerator = curvesGenerator;

            CurvesGenerator.PlotCleared += CurvesGeneratorOnPlotCleared;
            CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
            CurvesGenerator.DrawingWhilePanningOrZooming += CurvesGeneratorOnDrawingWhilePanningOrZooming;

            CurvesGenerator.CurveVisibilityChanged += CurvesGeneratorOnCurveVisibilityChanged;
        }

        /// <summary>
        /// Registers a marker without a view; it appears on the next draw. Dictionary.Add throws if
        /// the same marker is added twice.
        /// </summary>
        public void AddCurvePointLabel(Marker label) {
            CurvePointLabels.Add(label, null);
        }

        /// <summary>
        /// Matches labels by reference to the curve. Keys are collected first because removing from
        /// the dictionary while enumerating its keys would throw.
        /// </summary>
        public void RemoveCurvePointLabelsByCurve(CurveWithSettings curve) {
            List<Marker> temp_toremove = new List<Marker>();
            foreach (Marker label in CurvePointLabels.Keys) {
                if (label.Curve != curve) {
                    continue;
                }
                temp_toremove.Add(label);
            }
            // View removal is posted to the UI thread, but the dictionary entries go at once, so
            // later draws no longer see these markers.
            foreach (Marker toremove in temp_toremove) {
                if (CurvePointLabels[toremove] != null) {
                    FrameLayout pointLabel = CurvePointLabels[toremove];
                    UIActivity.RunOnUiThread(() => {
                        pointLabel.Touch -= CurvePointLabelOnTouch;
                        PlotContainer.RemoveView(pointLabel);
                    });
                }
                CurvePointLabels.Remove(toremove);
                CurvePointLabelPositions.Remove(toremove);
            }
        }

        /// <summary>
        /// Unhooks and removes each shown view on the UI thread, then forgets all markers and
        /// positions; unlike hiding, these labels do not come back on the next draw.
        /// </summary>
        public void RemoveAllCurvePointLabels() {
            foreach (Marker label in CurvePointLabels.Keys) {
                if (CurvePointLabels[label] == null) {
                    continue;
                }
                FrameLayout pointLabel = CurvePointLabels[label];
                UIActivity.RunOnUiThread(() => {
                    pointLabel.Touch -= CurvePointLabelOnTouch;
                    PlotContainer.RemoveView(pointLabel);
                });
            }
            CurvePointLabels.Clear();
            CurvePointLabelPositions.Clear();
        }

        /// <summary>
        /// Tears down views but keeps each marker with a null view, so the next Drawing event
        /// rebuilds them at their new positions. Loops over a copy of the keys because it writes
        /// values inside the loop.
        /// </summary>
        private void HideAllCurvePointLabels() {
            foreach (Marker label in new List<Marker>(CurvePointLabels.Keys)) {
                if (CurvePointLabels[label] != null) {
                    FrameLayout pointLabel = CurvePointLabels[label];
                    UIActivity.RunOnUiThread(() => {
                        pointLabel.Touch -= CurvePointLabelOnTouch;
                        PlotContainer.RemoveView(pointLabel);
                    });
                }
                CurvePointLabels[label] = null;
            }
        }

        /// <summary>
        /// Works on a snapshot of the keys since DrawCurvePointLabel writes each label's view back
        /// into the dictionary.
        /// </summary>
        public void DrawCurvePointLabels() {
            foreach (Marker label in new List<Marker>(CurvePointLabels.Keys)) {
                DrawCurvePointLabel(label);
            }
        }
        /// <summary>
        /// Example: stored (100, 50) and new (100.05, 50) is not a move; (100.2, 50) is; a label
        /// with no stored position also counts as moved.
        /// </summary>
        private bool CurvePointLabelMoved(Marker label, System.Drawing.PointF labelPosition) {
            System.Drawing.PointF storedPosition;
            return !CurvePointLabelPositions.TryGetValue(label, out storedPosition) || Math.Abs(storedPosition.X - labelPosition.X) > 0.1f || Math.Abs(storedPosition.Y - labelPosition.Y) > 0.1f;
        }
        /// <summary>
        /// The marker must already be a key, since the indexer throws otherwise, so callers add it
        /// first. Its axis values become unscaled screen coordinates, multiplied by DPIScaleFactor
        /// when the view is placed.
        /// </summary>
        public void DrawCurvePointLabel(Marker label) {
            System.Drawing.PointF labelPosition = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(label.X, label.Y, label.Xaxis, label.Yaxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset,
                        CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);

            // Rebuild only when the label has no view yet or the plot point moved more than 0.1 px
            // from the position stored when its view was built; redraws that leave a label in
            // place reuse its view.
            if (CurvePointLabels[label] == null || CurvePointLabelMoved(label, labelPosition)) {

                // Here a label that has a view has moved by more than 0.1 px, so it is torn down
                // and rebuilt below.
                if (CurvePointLabels[label] != null) {
                    Android.Util.Log.Debug("PSTouch", "Re-position point label");
                    FrameLayout oldPointLabel = CurvePointLabels[label];
                    UIActivity.RunOnUiThread(() => {
                        oldPointLabel.Touch -= CurvePointLabelOnTouch;
                        PlotContainer.RemoveView(oldPointLabel);
                    });
                    // Cleared at once so the label counts as viewless even if the new position
                    // turns out to lie outside the grid below.
                    CurvePointLabels[label] = null;
                }

                // No view is built for a point outside the plot grid or for empty text; the entry
                // then stays null and its stored position is left as it was, so each later draw
                // tries again.
                if (PlotGeneratorUtils.IsInsidePlotGridRectangle(labelPosition, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset,
                    CurvesGenerator.UIAdapter.BottomAxisOffset, CurvesGenerator.UIAdapter.Size.Width, CurvesGenerator.UIAdapter.Size.Height) && !string.IsNullOrEmpty(label.Text)) {

                    LinearLayout container = new LinearLayout(UIActivity);
                    container.Orientation = Orientation.Vertical;
                    container.SetBackgroundColor(AndroidResources.CurveColors[label.Curve.CurveColor]);

                    // Both "<br/>" and "|" separate lines; for example "3|1.5 s<br/>2 V" gives
                    // three white TextViews.
                    string[] lines = label.Text.Replace("<br/>", "|").Split('|');
                    for (int i = 0; i < lines.Length; i++) {
                        string line = lines[i];
                        TextView textView = new TextView(UIActivity);
                        textView.Text = line;
                        textView.SetTextColor(Android.Graphics.Color.White);
                        LinearLayout.LayoutParams textViewLayout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                        container.AddView(textView, textViewLayout);
                    }
                    // Padding of 7 left and right, 1 top and 4 bottom, each scaled and rounded.
                    container.SetPadding(Convert.ToInt32(Math.Round(7 * DPIScaleFactor)), Convert.ToInt32(Math.Round(1 * DPIScaleFactor)), Convert.ToInt32(Math.Round(7 * DPIScaleFactor)), Convert.ToInt32(Math.Round(4 * DPIScaleFactor)));
                    // Measured here, off the UI thread, so MeasuredWidth and MeasuredHeight can
                    // size the label and place the triangle and stroke under the text block.
                    container.Measure(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);


                    // Triangle pointer under the text block, tinted with the curve colour by
                    // multiplying it into the drawable.
                    ImageView imageView = new ImageView(UIActivity);
                    imageView.SetImageResource(Resource.Drawable.triangle);
                    imageView.SetColorFilter(AndroidResources.CurveColors[label.Curve.CurveColor], PorterDuff.Mode.Multiply);

                    float triagleWidth = 25 * DPIScaleFactor;
                    float triangleHeight = 25 * DPIScaleFactor;

                    LinearLayout.LayoutParams triangleLayout = new LinearLayout.LayoutParams(Convert.ToInt32(triagleWidth), Convert.ToInt32(triangleHeight));
                    LinearLayout innerContainer = new LinearLayout(UIActivity);
                    innerContainer.AddView(imageView, triangleLayout);


                    // Small square in the curve colour whose centre ends up on the plot point, as
                    // the placement example below shows.
                    float strokeHeight = 8 * DPIScaleFactor;
                    LinearLayout strokeView = new LinearLayout(UIActivity);
                    strokeView.SetBackgroundColor(AndroidResources.CurveColors[label.Curve.CurveColor]);

                    FrameLayout pointLabel = new FrameLayout(UIActivity);
                    // Stays invisible until the UI-thread block has positioned it, so it does not
                    // show at the container origin first.
                    pointLabel.Visibility = ViewStates.Invisible;

                    LinearLayout.LayoutParams parentLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

                    pointLabel.AddView(container, parentLayoutParams);
                    pointLabel.AddView(innerContainer, parentLayoutParams);

                    LinearLayout.LayoutParams strokeLayout = new LinearLayout.LayoutParams(Convert.ToInt32(strokeHeight), Convert.ToInt32(strokeHeight));
                    pointLabel.AddView(strokeView, strokeLayout);


                    pointLabel.Touch += CurvePointLabelOnTouch;

                    // Example at scale 2, point (100, 50), 120×60 text block: triangle 50, stroke
                    // 16, label height ceil(60 + 25 + 32) = 117, label X = 200 − 60 = 140, Y = 100
                    // − 117 + 8 = −9; the stroke sits at (52, 101) inside it, so its centre is
                    // (200, 100), the point in pixels.
                    UIActivity.RunOnUiThread(() => {
                        innerContainer.SetX((container.MeasuredWidth / 2f) - (triagleWidth / 2f));
                        innerContainer.SetY((container.MeasuredHeight));

                        strokeView.SetX((container.MeasuredWidth / 2f) - (strokeHeight / 2f));
                        strokeView.SetY(container.MeasuredHeight + triangleHeight / 2f + strokeHeight);

                        // Appended at the end of the child list so it draws above the earlier
                        // children; its height ends exactly at the bottom of the stroke (101 + 16
                        // = 117 in the example).
                        PlotContainer.AddView(pointLabel, PlotContainer.ChildCount, new FrameLayout.LayoutParams(container.MeasuredWidth, Convert.ToInt32(Math.Ceiling(container.MeasuredHeight + triangleHeight / 2f + strokeHeight * 2f))));
                        pointLabel.SetX(labelPosition.X * DPIScaleFactor - container.MeasuredWidth / 2f);
                        pointLabel.SetY(labelPosition.Y * DPIScaleFactor - (container.MeasuredHeight + triangleHeight / 2f + strokeHeight * 2f) + strokeHeight / 2f);

                        pointLabel.Visibility = ViewStates.Visible;
                    });
                    // The dictionary and stored position are updated right away, before the posted
                    // block runs, so a following draw at the same spot reuses this view.
                    CurvePointLabels[label] = pointLabel;
                    CurvePointLabelPositions[label] = labelPosition;
                }
            }
        }

        private void CurvePointLabelOnTouch(object sender, View.TouchEventArgs touchEventArgs) {
            if (touchEventArgs.Event.Action == MotionEventActions.Down) {
                // A new press is considered only after the previous hold check has finished. Under
                // the thread manager's lock a token is requested; only when it is granted is the
                // manager marked busy and the press handled, otherwise the press is dropped.
                if (MouseDownDone) {
                    object acquiredToken = new object();
                    bool lockTaken = false;
                    bool tokenAcquired = false;
                    try {
                        //Monitor - https://docs.microsoft.com/en-us/dotnet/api/system.threading.monitor?view=net-6.0
                        System.Threading.Monitor.Enter(CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock, ref lockTaken);

                        tokenAcquired = CurvesGenerator.UIAdapter.ThreadManager.RequestExecuteThread(acquiredToken);
                        if (tokenAcquired) {
                            CurvesGenerator.UIAdapter.ThreadManager.IsBusy = true;
                            Android.Util.Log.Debug("PSTouch", "Touch free");
                        }

                    }
                    finally {
                        if (lockTaken) {
                            System.Threading.Monitor.Exit(CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock);
                        }
                    }
                    if (tokenAcquired) {
                        (new Java.Lang.Thread(() => {

                            // A press is ignored while a hold check is running or a release is
                            // being processed.
                            if (!CheckingDragOrTap && ReadyToAcceptTouch) {
                                MouseDownDone = false;
                                MouseDownDetected = true;
                                CheckingDragOrTap = true;
                                CurvePointLabelDownTime = DateTime.Now;

                                (new Java.Lang.Thread(() => {
                                    // Spins for up to 200 ms after the press, leaving early if a
                                    // release clears CheckingDragOrTap.
                                    while ((DateTime.Now - CurvePointLabelDownTime).TotalMilliseconds < 200) {
                                        if (!CheckingDragOrTap) {
                                            break;
                                        }
                                    }
                                    // Still set means the finger was held 200 ms, so drag mode
                                    // begins; otherwise the press was a tap and only MouseDownDone
                                    // is restored.
                                    if (CheckingDragOrTap) {

                                        CheckingDragOrTap = false;
                                        UIActivity.RunOnUiThread(() => {

                                            ImageView dragCursor = new ImageView(UIActivity);
                                            RelativeLayout.LayoutParams dragCursorLayout = new RelativeLayout.LayoutParams(Convert.ToInt32(Math.Round(32 * DPIScaleFactor)), Convert.ToInt32(Math.Round(32 * DPIScaleFactor)));
                                            dragCursor.SetImageResource(Resource.Drawable.triangle);
                                            dragCursor.SetColorFilter(AndroidResources.CurveColors[CurvesGenerator.SelectedCurve.CurveColor], PorterDuff.Mode.Multiply);
                                            dragCursor.SetAlpha(50);

                                            // Inserted at child index 1 rather than appended, so
                                            // labels appended later draw above it; any earlier
                                            // cursor is removed so the container keeps one.
                                            PlotContainer.AddView(dragCursor, 1, dragCursorLayout);
                                            if (DragCursor != null) {
                                                PlotContainer.RemoveView(DragCursor);
                                            }
                                            DragCursor = dragCursor;

                                            ((FrameLayout)sender).Visibility = ViewStates.Invisible;
                                            // The touched label is hidden and each point of the
                                            // selected curve gets a drop zone 10 units wide, from
                                            // 36 above to 18 below it. At scale 2, point (100, 50)
                                            // gives pixel rectangle x 190–210, y 28–136.
                                            for (int i = 0; i < CurvesGenerator.SelectedCurve.NPoints; i++) {
                                                System.Drawing.PointF position = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(CurvesGenerator.SelectedCurve.GetXValue(i), CurvesGenerator.SelectedCurve.GetYValue(i),
                                                CurvesGenerator.SelectedCurve.XAxis, CurvesGenerator.SelectedCurve.YAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset,
                                                CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);

                                                Android.Graphics.RectF dropZone = new Android.Graphics.RectF((position.X * DPIScaleFactor) - 5 * DPIScaleFactor, (position.Y * DPIScaleFactor) - 36 * DPIScaleFactor, (position.X * DPIScaleFactor) + 5 * DPIScaleFactor, (position.Y * DPIScaleFactor) + 18 * DPIScaleFactor);


                                                DropZones.Add(new Tuple<RectF, int>(dropZone, i));
                                            }
                                            // Set only after the drop zones are complete, which is
                                            // what Up and Move wait for.
                                            MouseDownDone = true;
                                        });
                                    }
                                    else {
                                        MouseDownDone = true;
                                    }
                                })).Start();
                            }
                            // Busy is cleared as soon as the hold-check thread has been started,
                            // not when it ends.
                            lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock) {
                                CurvesGenerator.UIAdapter.ThreadManager.IsBusy = false;
                            }
                        })).Start();
                    }
                }
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up) {
                if (MouseDownDetected) {
                    MouseDownDetected = false;
                    // The event's coordinates are relative to the label view; adding the view's X
                    // and Y gives container coordinates, the space the drop zones use.
                    System.Drawing.PointF releasePosition = new System.Drawing.PointF(touchEventArgs.Event.GetX() + ((FrameLayout)sender).GetX(), touchEventArgs.Event.GetY() + ((FrameLayout)sender).GetY());
                    // Queued on the thread manager: it blocks new presses, ends any open hold
                    // window so a short press resolves as a tap, and removes the drag cursor.
                    CurvesGenerator.UIAdapter.ThreadManager.QueueThread(() => {
                        ReadyToAcceptTouch = false;
                        CheckingDragOrTap = false;
                        UIActivity.RunOnUiThread(() => {
                            PlotContainer.RemoveView(DragCursor);
                            DragCursor = null;
                        });
                        // Only a press held longer than 200 ms is treated as a drop; a tap leaves
                        // the labels as they are.
                        if ((DateTime.Now - CurvePointLabelDownTime).TotalMilliseconds > 200) {

                            // Waits until drag mode has finished building the drop zones.
                            while (!MouseDownDone) {
                            }

                            CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();

                            int dropZone = -1;
                            System.Drawing.PointF cursorPosition = releasePosition;
                            // Tests the point 64 units above the finger, the drag cursor's top
                            // edge; the first zone hit wins. At scale 2, a release at (200, 200)
                            // tests (200, 72), inside the zone x 190–210, y 28–136 from the
                            // example above.
                            foreach (Tuple<RectF, int> dZone in DropZones) {
                                if (dZone.Item1.Contains(cursorPosition.X, cursorPosition.Y - 64 * DPIScaleFactor)) {
                                    dropZone = dZone.Item2;
                                    break;
                                }
                            }
                            // No hit leaves no labels, since all were removed above; a hit selects
                            // that point and redraws the labels.
                            if (dropZone > -1) {
                                CurvesGenerator.SelectCurvePointOrLineAdapter.SelectPoint(dropZone, CurvesGenerator.SelectedCurve, CurvesGenerator.SelectedCurveIsSecondaryYAxis);
                                CurvesGenerator.CurvePointLabelAdapter.DrawCurvePointLabels();
                            }
                        }
                        // Runs for taps and drops alike, readying the next press.
                        DropZones.Clear();
                        ReadyToAcceptTouch = true;
                    }, enumThreadType.Miscellaneous, true);
                }
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Move) {
                // Acts only in drag mode, after the hold has created a cursor; the same
                // lock-and-token gate as Down drops moves while the manager is busy.
                if (!(DragCursor is null)) {
                    object acquiredToken = new object();
                    bool lockTaken = false;
                    bool tokenAcquired = false;
                    try {
                        //Monitor - https://docs.microsoft.com/en-us/dotnet/api/system.threading.monitor?view=net-6.0
                        System.Threading.Monitor.Enter(CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock, ref lockTaken);

                        tokenAcquired = CurvesGenerator.UIAdapter.ThreadManager.RequestExecuteThread(acquiredToken);
                        if (tokenAcquired) {
                            CurvesGenerator.UIAdapter.ThreadManager.IsBusy = true;
                        }
                    }
                    finally {
                        if (lockTaken) {
                            System.Threading.Monitor.Exit(CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock);
                        }
                    }
                    if (tokenAcquired) {
                        System.Drawing.PointF movePosition = new System.Drawing.PointF(touchEventArgs.Event.GetX() + ((FrameLayout)sender).GetX(), touchEventArgs.Event.GetY() + ((FrameLayout)sender).GetY());
                        (new Java.Lang.Thread(() => {
                            // Waits for drag mode setup to finish so DropZones is complete.
                            while (!MouseDownDone) {
                            }

                            // Places the 32-unit cursor centred horizontally on the finger with
                            // its top 64 units above it.
                            UIActivity.RunOnUiThread(() => {
                                System.Drawing.PointF cursorPosition = movePosition;
                                UIActivity.RunOnUiThread(() => {
                                    DragCursor.SetX(cursorPosition.X - 16 * DPIScaleFactor);
                                    DragCursor.SetY(cursorPosition.Y - 64 * DPIScaleFactor);
                                    DragCursor.Visibility = ViewStates.Visible;
                                });

                                // Removes the view of each label except the one being dragged,
                                // which was hidden when the drag began, then forgets all markers,
                                // so at most the label for the point under the cursor remains.
                                foreach (Marker label in CurvePointLabels.Keys) {
                                    if (CurvePointLabels[label] != null && !ReferenceEquals(CurvePointLabels[label], sender)) {
                                        FrameLayout pointLabel = CurvePointLabels[label];
                                        UIActivity.RunOnUiThread(() => {
                                            pointLabel.Touch -= CurvePointLabelOnTouch;
                                            PlotContainer.RemoveView(pointLabel);
                                        });
                                    }
                                }
                                CurvePointLabels.Clear();
                                CurvePointLabelPositions.Clear();

                                // The first zone containing the point 64 units above the finger
                                // gets a new marker, added and drawn at once, and the cursor is
                                // hidden while that label marks the spot. With no hit, no label is
                                // shown and the cursor stays visible.
                                foreach (Tuple<RectF, int> dZone in DropZones) {
                                    if (dZone.Item1.Contains(cursorPosition.X, cursorPosition.Y - 64 * DPIScaleFactor)) {
                                        int pointIndex = dZone.Item2;
                                        double xValue = CurvesGenerator.SelectedCurve.GetXValue(pointIndex);
                                        double yValue = CurvesGenerator.SelectedCurve.GetYValue(pointIndex);
                                        // The text is the 1-based point index followed by the X
                                        // and Y values with their units, each on its own line.
                                        Marker marker = new Marker(string.Format("{0}", pointIndex + 1) + "|" + string.Format("{0} {1}", xValue, CurvesGenerator.SelectedCurve.XAxis.Unit2) + "|" + string.Format("{0} {1}", yValue, CurvesGenerator.SelectedCurve.YAxis.Unit2),
                                            xValue, yValue, CurvesGenerator.SelectedCurve.XAxis, CurvesGenerator.SelectedCurve.YAxis, CurvesGenerator.SelectedCurve);
                                        CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(marker);
                                        CurvesGenerator.CurvePointLabelAdapter.DrawCurvePointLabel(marker);
                                        UIActivity.RunOnUiThread(() => {
                                            if (DragCursor != null && DragCursor.Visibility != ViewStates.Invisible) {
                                                DragCursor.Visibility = ViewStates.Invisible;
                                            }
                                        });
                                        break;
                                    }
                                }

                                // Busy is cleared from inside the UI-thread block, after this
                                // move's label has been rebuilt.
                                lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock) {
                                    CurvesGenerator.UIAdapter.ThreadManager.IsBusy = false;
                                }
                            });
                        })).Start();
                    }
                }
            }
        }

        /// <summary>
        /// A cleared plot drops all markers, not just their views.
        /// </summary>
        private void CurvesGeneratorOnPlotCleared() {
            RemoveAllCurvePointLabels();
        }
        /// <summary>
        /// Each generator draw rebuilds labels that have no view or whose point moved.
        /// </summary>
        private void CurvesGeneratorOnDrawing() {
            DrawCurvePointLabels();
        }
        /// <summary>
        /// Labels of a curve whose visibility changed are removed outright, not hidden.
        /// </summary>
        private void CurvesGeneratorOnCurveVisibilityChanged(CurveWithSettings curve) {
            RemoveCurvePointLabelsByCurve(curve);
        }
        /// <summary>
        /// During panning or zooming the views are torn down but markers kept, so the next draw
        /// brings them back at their new places.
        /// </summary>
        private void CurvesGeneratorOnDrawingWhilePanningOrZooming() {
            HideAllCurvePointLabels();
        }
    }
}
