/*
 * Turns a layout of tab header images and matching content panes into a swipeable tab strip that
 * shows one pane at a time. The first measure pass finds the headers and panes from a fixed child
 * structure, pairs them by position, hides all panes but the first and wires touch handlers.
 * Tapping a header, or dragging mostly sideways on a pane's first two children, calls SwitchTab.
 * SwitchTab repaints the header backgrounds, reorders the panes inside the content container and
 * plays a 500 ms set of slide animations on that container. The four nested Animation classes move
 * a pane by changing its X position, width and right margin directly on the view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Util;
using Android.Widget;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Expects one ViewGroup child holding two rows: the header row at index 0 and the pane
    /// container at index 1, with headers and panes in matching order.
    /// </summary>
    class SwipeyTabLayout 
        : LinearLayout
    {
        #region Fields

            /// <summary>
            /// Width in pixels of the header row, raised to the width of any still-unmeasured pane
            /// that measures wider during setup.
            /// </summary>
            private int WidestRowWidth;
            /// <summary>
            /// Position in TabsByNumber of the pane on screen; starts at 0, matching the first pane
            /// that OnMeasure shows, and SwitchTab updates it before choosing the slide direction.
            /// </summary>
            private int CurrentTabNumber;
            private Context Context;
            private List<ImageView> TabImageViews = new List<ImageView>();
            private List<ViewGroup> TabContainers = new List<ViewGroup>();
            /// <summary>
            /// Maps a header image to its pane for header taps; Dictionary.Add throws if the same
            /// ImageView appears twice.
            /// </summary>
            private Dictionary<ImageView, ViewGroup> TabImageViewsAndContainers = new Dictionary<ImageView, ViewGroup>();
            /// <summary>
            /// Position-to-pair lookup used by swipes to find the next or previous tab, and by
            /// SwitchTab to turn a pane back into its position.
            /// </summary>
            private Dictionary<int, KeyValuePair<ImageView, ViewGroup>> TabsByNumber = new Dictionary<int, KeyValuePair<ImageView, ViewGroup>>();
            private int ScreenHeight;
            private int ScreenWidth;
            private ViewGroup TabImageViewContainer;
            private ViewGroup TabContainer;
            /// <summary>
            /// Pair whose pane is currently shown; SwitchTab reads it as the outgoing tab before
            /// replacing it.
            /// </summary>
            private KeyValuePair<ImageView, ViewGroup> SelectedTab;
            private Android.App.Activity HostActivity;
            /// <summary>
            /// Raw screen coordinates of the last Down, or of the last Move that passed the drag
            /// threshold; swipe distances are measured from here.
            /// </summary>
            private PointF LastTouchLocation;
            /// <summary>
            /// Minimum travel in pixels on some axis before a Move counts; set by Initialize.
            /// </summary>
            private int DragThreshHold;

        #endregion

            /// <summary>
            /// Used when the runtime wraps an existing Java object; there is no Context argument,
            /// so null is stored in the Context field.
            /// </summary>
            public SwipeyTabLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
                Initialize(null);
            }

            public SwipeyTabLayout(Context context)
                : base(context)
            {
                Initialize(context);
            }

            public SwipeyTabLayout(Context context, IAttributeSet attrs)
                : base(context, attrs)
            {
                Initialize(context);
            }

            public SwipeyTabLayout(Context context, IAttributeSet attrs, int defStyle)
                : base(context, attrs, defStyle)
            {
                Initialize(context);
            }

            /// <summary>
            /// Stores the context and derives the drag threshold from screen density: density
            /// divided by 1.5, never below 1, times 25 px. Density 3.0 gives factor 2 and 50 px;
            /// density 1.0 gives 0.67, raised to 1, so 25 px; density 2.0 gives 33.3, rounded to
            /// 33.
            /// </summary>
            void Initialize(Context context)
            {
                this.Context = context;
                var f = Resources.DisplayMetrics.Density / 1.5f;
                if (f < 1f)
                    f = 1f;
                DragThreshHold = (Convert.ToInt32(Math.Round((25f * f))));
            }

            /// <summary>
            /// Runs the one-time setup on the first measure pass, while both container fields are
            /// still null, then always defers to LinearLayout's own measuring.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                if (TabImageViewContainer == null && TabContainer == null)
                {
                    // Any other nesting makes these casts fail, so setup depends on the layout's
                    // exact shape.
                    TabImageViewContainer = (ViewGroup)((ViewGroup)GetChildAt(0)).GetChildAt(0);
                    TabContainer = (ViewGroup)((ViewGroup)GetChildAt(0)).GetChildAt(1);
                    // Headers and panes are paired by position, so unequal counts stop setup with
                    // an exception.
                    if (TabImageViewContainer.ChildCount != TabContainer.ChildCount)
                        throw new Exception("Number of tab ImageViews is not equal to number of tab containers");

                    for (int i = 0; i < TabImageViewContainer.ChildCount; i++)
                    {
                        // Each header is itself a ViewGroup whose first child is the ImageView;
                        // SwitchTab later gives that wrapper the active or inactive background.
                        var im = (ImageView)((ViewGroup)TabImageViewContainer.GetChildAt(i)).GetChildAt(0);
                        var container = (ViewGroup)TabContainer.GetChildAt(i);
                        TabImageViews.Add(im);
                        TabContainers.Add(container);
                        TabImageViewsAndContainers.Add(im, container);
                        // Position i is paired with the entry just added, so TabsByNumber and both
                        // lists share one ordering.
                        TabsByNumber.Add(i, TabImageViewsAndContainers.Last());
                    }

                    foreach (ImageView i in TabImageViews)
                        i.Touch += TabImageViewOnTouch;

                    // The display size in pixels is read from the window manager through the
                    // stored Context. It is the fallback size for children that are not measured
                    // yet.
                    var displayMetrics = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
                    Point displaySize = new Point();
                    displayMetrics.GetSize(displaySize);
                    ScreenWidth = displaySize.X;
                    ScreenHeight = displaySize.Y;

                    // Before the first layout the header row can report width 0; it is then
                    // measured against the screen size to get a usable width.
                    WidestRowWidth = TabImageViewContainer.MeasuredWidth;
                    if (WidestRowWidth == 0)
                    {
                        TabImageViewContainer.Measure(ScreenWidth, ScreenHeight);
                        WidestRowWidth = TabImageViewContainer.MeasuredWidth;
                    }

                    // Only panes that are still unmeasured get measured here and can widen
                    // WidestRowWidth; every pane is then hidden, so none takes space until it is
                    // selected.
                    foreach (ViewGroup v in TabContainers)
                    {
                        if (v.MeasuredWidth == 0)
                        {
                            v.Measure(ScreenWidth, ScreenHeight);
                            if (v.MeasuredWidth > WidestRowWidth)
                                WidestRowWidth = v.MeasuredWidth;
                        }
                        
                        v.Visibility = ViewStates.Gone;
                    }

                    // The first dictionary entry becomes the visible tab, matching
                    // CurrentTabNumber 0; with no tabs, First throws InvalidOperationException.
                    SelectedTab = TabImageViewsAndContainers.First();
                    SelectedTab.Value.Visibility = ViewStates.Visible;
                    // Swipes are detected on each pane's first two children, which must both be
                    // ViewGroups, not on the pane itself.
                    for (int i = 0; i < TabContainers.Count; i++)
                    {
                        ((ViewGroup)TabContainers[i].GetChildAt(0)).Touch += TabContainerOnTouch;
                        ((ViewGroup)TabContainers[i].GetChildAt(1)).Touch += TabContainerOnTouch;
                    }
                }

                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }

            /// <summary>
            /// Switches only when the finger lifts over a header that is not already selected, so
            /// tapping the current header does nothing.
            /// </summary>
            private void TabImageViewOnTouch(Object sender, View.TouchEventArgs touchEventArgs)
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Up && (ImageView)sender != SelectedTab.Key)
                {
                    SwitchTab((ImageView)sender, TabImageViewsAndContainers[(ImageView)sender]);
                }
            }

            /// <summary>
            /// Turns drags on pane content into tab switches and passes the other movement to
            /// ScrollView senders so they can still scroll.
            /// </summary>
            private void TabContainerOnTouch(object sender, View.TouchEventArgs touchEventArgs)
            {
                if(touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);

                    //scrollviews do not scroll unless they handle the touch event; if swiping to right/left does not work 
                    //we need to handle the scrollview's touch event as well
                    if(sender as ScrollView != null)
                        ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                }
                
                // A Move is ignored until the finger has travelled at least DragThreshHold pixels
                // from LastTouchLocation on either axis.
                if(touchEventArgs.Event.Action == MotionEventActions.Move)
                {
                    if (LastTouchLocation.X >= touchEventArgs.Event.RawX + DragThreshHold ||
                        LastTouchLocation.X <= touchEventArgs.Event.RawX - DragThreshHold ||
                        LastTouchLocation.Y >= touchEventArgs.Event.RawY + DragThreshHold ||
                        LastTouchLocation.Y <= touchEventArgs.Event.RawY - DragThreshHold)
                    {
                        // The finger moved left by more than the threshold, and more sideways than
                        // up or down, so the next tab is shown, wrapping from last to first. With
                        // threshold 25 and Down at X 300, a Move to X 270 with 10 px vertical
                        // travel qualifies, since 300 > 295 and 30 > 10.
                        if(LastTouchLocation.X > touchEventArgs.Event.RawX + DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        { 
                            int nextTabNum = CurrentTabNumber + 1;
                            if(nextTabNum >= TabImageViewsAndContainers.Count)
                                nextTabNum = 0;
                            SwitchTab(TabsByNumber[nextTabNum].Key, TabsByNumber[nextTabNum].Value);
                        }
                        else if(LastTouchLocation.X < touchEventArgs.Event.RawX - DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            // The mirror case, a rightward move, shows the previous tab and wraps
                            // from first to last.
                            int nextTabNum = CurrentTabNumber - 1;
                            if (nextTabNum < 0)
                                nextTabNum = TabImageViewsAndContainers.Count - 1;
                            SwitchTab(TabsByNumber[nextTabNum].Key, TabsByNumber[nextTabNum].Value);
                        }
                        else
                        {
                            // A mainly vertical drag is forwarded only when the ScrollView's
                            // content is taller than the ScrollView, so there is something to
                            // scroll.
                            if (sender as ScrollView != null && ((ScrollView)sender).Height < ((ScrollView)sender).GetChildAt(0).Height)
                                ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                        }

                        // The next step is measured from here, so one long drag can cause more
                        // than one switch.
                        LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                    }
                }
                //scrollviews do not scroll unless they handle the touch event
                else if (touchEventArgs.Event.Action == MotionEventActions.Up &&
                    sender as ScrollView != null)
                {
                    ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                }
            }

            /// <summary>
            /// Makes the given pair the shown tab. It swaps header backgrounds, rebuilds the child
            /// order of the pane container, updates CurrentTabNumber and SelectedTab, and animates
            /// the outgoing and incoming panes in the matching direction.
            /// </summary>
            private void SwitchTab(ImageView tabToSwitchToTabImageView, ViewGroup tabToSwitchToTabContainer)
            {
                foreach (ImageView im in TabImageViews)
                    ((ViewGroup)im.Parent).SetBackgroundResource(Resource.Drawable.tabinactive);

                ((ViewGroup)tabToSwitchToTabImageView.Parent).SetBackgroundResource(Resource.Drawable.tabactive);

                // The current children are copied before RemoveAllViews so the panes not involved
                // can be added back after the animated pair.
                List<ViewGroup> otherTabs = new List<ViewGroup>();
                for (int i = 0; i < TabContainer.ChildCount; i++)
                    otherTabs.Add((ViewGroup)TabContainer.GetChildAt(i));

                TabContainer.RemoveAllViews();

                // Left is the default, so when the old and new positions are equal neither branch
                // below runs and the pair is not added back to the container.
                enumLeftOrRight LeftOrRight = enumLeftOrRight.Left;
                int previousTabNumber = CurrentTabNumber;
                // The position is found by pane reference; Single throws unless exactly one entry
                // holds that pane.
                CurrentTabNumber = TabsByNumber.Single(a => a.Value.Value == tabToSwitchToTabContainer).Key;

                //determine whether to slide the current tab to the left or to the right
                if ((previousTabNumber > CurrentTabNumber && 
                    !(previousTabNumber == TabImageViewsAndContainers.Count - 1 && CurrentTabNumber == 0)) ||
                    (previousTabNumber == 0 && CurrentTabNumber == TabImageViewsAndContainers.Count - 1))
                {
                    // Right covers a move to a lower position and the wrap from first to last.
                    // With four tabs, 2 to 1 and 0 to 3 go Right, while 3 to 0 and 1 to 2 go Left.
                    // With two tabs, 0 to 1 is Right and 1 to 0 is Left, because the wrap rules
                    // win.
                    LeftOrRight = enumLeftOrRight.Right;

                    //reorder the views in the tab viewgroup so that the old tab ends up at the far left
                    TabContainer.AddView(tabToSwitchToTabContainer);
                    // In this branch the incoming pane is added first and the outgoing pane
                    // second.
                    TabContainer.AddView(SelectedTab.Value);
                }
                else if ((previousTabNumber < CurrentTabNumber &&
                    !(previousTabNumber == 0 && CurrentTabNumber == TabImageViewsAndContainers.Count - 1)) ||
                    (previousTabNumber == TabImageViewsAndContainers.Count - 1 && CurrentTabNumber == 0))
                {
                    LeftOrRight = enumLeftOrRight.Left;

                    //reorder the views in the tab viewgroup so that the new tab ends up at the far left and the old tab is to its right
                    TabContainer.AddView(SelectedTab.Value);
                    TabContainer.AddView(tabToSwitchToTabContainer);
                }

                // Every other pane is hidden and appended after the animated pair, in its previous
                // relative order.
                foreach (ViewGroup v in otherTabs)
                {
                    if (v != tabToSwitchToTabContainer && v != SelectedTab.Value)
                    {
                        v.Visibility = ViewStates.Gone;
                        TabContainer.AddView(v);
                    }
                }

                // The outgoing pair is captured before SelectedTab changes, because the animation
                // callbacks below still need its pane.
                var currentSelectedTab = SelectedTab;
                SelectedTab = TabImageViewsAndContainers.Single(a => a.Key == tabToSwitchToTabImageView);

                if (LeftOrRight == enumLeftOrRight.Left)
                {
                    TabContainer.ClearAnimation();
                    // Left slide: the incoming pane moves from the right edge to X 0, while the
                    // outgoing pane moves from 0 to minus its width. The distance is the outgoing
                    // pane's measured width. The incoming pane becomes visible when its animation
                    // starts, and the outgoing one is hidden when its animation ends.
                    var swipeLeftFadeInAnimation = new SwipeLeftFadeInAnimation(tabToSwitchToTabContainer, currentSelectedTab.Value.MeasuredWidth);
                    swipeLeftFadeInAnimation.AnimationStart += (object sender, Animation.AnimationStartEventArgs args) => { tabToSwitchToTabContainer.Visibility = ViewStates.Visible; };
                    swipeLeftFadeInAnimation.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) => { };
                    var swipeLeftFadeOutAnimation = new SwipeLeftFadeOutAnimation(currentSelectedTab.Value, currentSelectedTab.Value.MeasuredWidth);
                    swipeLeftFadeOutAnimation.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) => { currentSelectedTab.Value.Visibility = ViewStates.Gone; };

                    // AnimationSet(true) gives both slides the set's interpolator, and the 500 ms
                    // duration set on the set applies to both of them.
                    var animationSet = new AnimationSet(true);
                    animationSet.Duration = 500;
                    animationSet.AddAnimation(swipeLeftFadeOutAnimation);
                    animationSet.AddAnimation(swipeLeftFadeInAnimation);
                    TabContainer.StartAnimation(animationSet);
                }
                else if (LeftOrRight == enumLeftOrRight.Right)
                {
                    TabContainer.ClearAnimation();
                    // The Right slide mirrors this: the incoming pane starts one width to the left
                    // and moves to 0, while the outgoing pane's negative right margin grows to its
                    // full width.
                    var swipeRightFadeInAnimation = new SwipeRightFadeInAnimation(tabToSwitchToTabContainer, currentSelectedTab.Value.MeasuredWidth);
                    swipeRightFadeInAnimation.AnimationStart += (object sender, Animation.AnimationStartEventArgs args) => { tabToSwitchToTabContainer.Visibility = ViewStates.Visible; };
                    swipeRightFadeInAnimation.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) => { };
                    var swipeRightFadeOutAnimation = new SwipeRightFadeOutAnimation(currentSelectedTab.Value, currentSelectedTab.Value.MeasuredWidth);
                    swipeRightFadeOutAnimation.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) => { currentSelectedTab.Value.Visibility = ViewStates.Gone; };

                    var animationSet = new AnimationSet(true);
                    animationSet.Duration = 500;
                    animationSet.AddAnimation(swipeRightFadeOutAnimation);
                    animationSet.AddAnimation(swipeRightFadeInAnimation);
                    TabContainer.StartAnimation(animationSet);
                }

            }

            /// <summary>
            /// Direction chosen in SwitchTab for the slide animations; Left is the default value.
            /// </summary>
            public enum enumLeftOrRight
            {
                Left = 0,
                Right = 1
            }

            /// <summary>
            /// Slides a pane in from the right. Its width is fixed at widestRowWidth pixels with a
            /// right margin of minus that width, and its X moves from that width down to 0.
            /// </summary>
            public class SwipeLeftFadeInAnimation : Animation
            {
                int mNewX;
                int mStartX;
                int mStartMarginRight;
                View mView;

                public SwipeLeftFadeInAnimation(View view, int widestRowWidth)
                {
                    mNewX = 0;
                    mStartX = widestRowWidth;
                    mView = view;
                    mStartMarginRight = ((ViewGroup.MarginLayoutParams)view.LayoutParameters).RightMargin;
                }

                protected override void ApplyTransformation(float interpolatedTime, Transformation t)
                {
                    mView.LayoutParameters.Width = mStartX;

                    // Linear interpolation with truncation: for width 1080 at time 0.5, x = 1080 +
                    // (int)(-540) = 540. Because of the truncation, x reaches 0 only at time 1.
                    var x = mStartX + (int)((mNewX - mStartX) * interpolatedTime);

                    int rightMargin = -mStartX;

                    mView.SetX(x);
                    ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = rightMargin;

                    // On the last frame the original right margin comes back unless FillAfter is
                    // set, and the width returns to MatchParent.
                    if (x == mNewX)
                    {
                        if (!FillAfter)
                            ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = mStartMarginRight;

                        mView.LayoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
                    }

                    // Position and layout parameters are changed on the view itself rather than
                    // through the Transformation, so a layout pass is requested every frame.
                    mView.RequestLayout();
                }

                /// <summary>
                /// Tells the framework that the view's bounds change while this runs.
                /// </summary>
                public override bool WillChangeBounds()
                {
                    return true;
                }
            }

            /// <summary>
            /// Slides the outgoing pane left from X 0 to minus widestRowWidth, without touching its
            /// size or margins.
            /// </summary>
            public class SwipeLeftFadeOutAnimation : Animation
            {
                int mNewX;
                int mStartX;
                View mView;

                public SwipeLeftFadeOutAnimation(View view, int widestRowWidth)
                {
                    mNewX = -widestRowWidth;
                    mStartX = 0;
                    mView = view;
                }

                protected override void ApplyTransformation(float interpolatedTime, Transformation t)
                {
                    var x = mStartX + (int)((mNewX - mStartX) * interpolatedTime);

                    //make sure mView is at the left edge of the screen after the animation has finished
                    mView.SetX(x);
                    // Truncation keeps x above the target until the time reaches 1, so this branch
                    // only runs on the last frame.
                    if (x == mNewX)
                    {
                        if(!FillAfter)
                            mView.SetX(0);
                    }

                    mView.RequestLayout();
                }

                public override bool WillChangeBounds()
                {
                    return true;
                }
            }

            /// <summary>
            /// Slides a pane in from the left. Its width is fixed at widestRowWidth, and X runs
            /// from minus that width up to 0 while the right margin is kept equal to X.
            /// </summary>
            public class SwipeRightFadeInAnimation : Animation
            {
                int mStartMarginRight;
                int mViewWidth;
                View mView;

                public SwipeRightFadeInAnimation(View view, int widestRowWidth)
                {
                    mView = view;
                    mViewWidth = widestRowWidth;
                    mStartMarginRight = ((ViewGroup.MarginLayoutParams)view.LayoutParameters).RightMargin;
                }

                protected override void ApplyTransformation(float interpolatedTime, Transformation t)
                {
                    mView.LayoutParameters.Width = mViewWidth;

                    var mViewXOffsetDP = -mViewWidth;
                    var mStartXOffsetDP = 0;

                    // For width 1080 at time 0.25, xDP = -1080 + (int)270 = -810, and the right
                    // margin is also -810, shrinking to 0 at the end.
                    var xDP = mViewXOffsetDP + (int)((mStartXOffsetDP - mViewXOffsetDP) * interpolatedTime);

                    int rightMargin = -Math.Abs(mStartXOffsetDP - xDP);

                    ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = rightMargin;
                    mView.SetX(xDP);

                    // On the last frame the margin and X are restored only when FillAfter is off;
                    // the width returns to MatchParent either way.
                    if (xDP == mStartXOffsetDP)
                    {
                        if (!FillAfter)
                        {
                            ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = mStartMarginRight;
                            mView.SetX(0);
                        }

                        mView.LayoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
                    }

                    mView.RequestLayout();
                }

                public override bool WillChangeBounds()
                {
                    return true;
                }
            }

            /// <summary>
            /// Handles the outgoing pane of a right slide by margin alone. The pane keeps
            /// widestRowWidth pixels of width and its right margin goes from 0 to minus that width,
            /// with no change to X.
            /// </summary>
            public class SwipeRightFadeOutAnimation : Animation
            {
                int mNewX;
                int mStartX;
                int mStartMarginRight;
                View mView;

                public SwipeRightFadeOutAnimation(View view, int widestRowWidth)
                {
                    mNewX = widestRowWidth;
                    mStartX = 0;
                    mView = view;
                    mStartMarginRight = ((ViewGroup.MarginLayoutParams)view.LayoutParameters).RightMargin;
                }

                protected override void ApplyTransformation(float interpolatedTime, Transformation t)
                {
                    mView.LayoutParameters.Width = mNewX;

                    var mViewXOffsetDP = 0;
                    var mStartXOffsetDP = mNewX;

                    // For width 1080 at time 0.5, xDP is 540 and the margin is -540; xDP equals
                    // the full width only on the final frame.
                    var xDP = mViewXOffsetDP + (int)((mStartXOffsetDP - mViewXOffsetDP) * interpolatedTime);

                    int rightMargin = -Math.Abs(mViewXOffsetDP - xDP);

                    ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = rightMargin;

                    // As in the fade-in classes, the margin is restored unless FillAfter is set,
                    // and the width goes back to MatchParent. Hiding the pane is left to the
                    // AnimationEnd handler in SwitchTab.
                    if (xDP == mStartXOffsetDP)
                    {
                        if (!FillAfter)
                            ((ViewGroup.MarginLayoutParams)mView.LayoutParameters).RightMargin = mStartMarginRight;

                        mView.LayoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
                    }

                    mView.RequestLayout();
                }

                public override bool WillChangeBounds()
                {
                    return true;
                }
            }
    }
}
