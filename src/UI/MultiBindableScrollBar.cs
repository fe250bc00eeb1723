using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace ObvoTor.UI.Controls
{
/// <summary>
/// Keeps every added ScrollViewer at the same offset, and this bar's range follows the largest
/// visible viewer.
/// </summary>
public class MultiBindableScrollBar : ScrollBar
{
/// <summary>
/// Construct with given orientation
/// </summary>
/// <param name="orientation"></param>
public MultiBindableScrollBar(Orientation orientation):this()
{
Orientation = orientation;
}
public MultiBindableScrollBar()
{
this.Viewers = new List<ScrollViewer>();
this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(MultiBindableScrollBar_IsEnabledChanged);
}
void MultiBindableScrollBar_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
{
this.Visibility = ((bool)e.NewValue && this.AutoEnable) ? Visibility.Visible : Visibility.Collapsed;
}
// Maybe 1 or 2 scroll viewer bars
readonly List<ScrollViewer> Viewers;
public bool AutoEnable = false;
/// <summary>
/// Add the given ScrollViewer to scroll list
/// </summary>
/// <param name="scroll">ScrollViewer to add</param>
public void AddScrollViewer(ScrollViewer scroll)
{
this.AddHandler(ScrollEvent, new ScrollEventHandler(OnScroll));
this.Viewers.Add(scroll);
scroll.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(this.BoundScrollChanged));
this.Minimum = 0;
if (this.Orientation == Orientation.Horizontal)
{
scroll.AddHandler(FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(this.BoundScrollSizeChanged));
scroll.IsVisibleChanged += new DependencyPropertyChangedEventHandler(scroll_IsVisibleChanged);
}
if (this.Orientation == Orientation.Vertical)
{
scroll.AddHandler(FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(this.BoundScrollSizeChanged));
scroll.IsVisibleChanged += new DependencyPropertyChangedEventHandler(scroll_IsVisibleChanged);
}
this.LargeChange = 242;
this.SmallChange = 16;
}
void scroll_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
{
this.Resize();
}
void BoundScrollSizeChanged(object sender, SizeChangedEventArgs e)
{
this.Resize();
}
/// <summary>
/// Resize the scroll bar to fit the content of the scroll views
/// </summary>
public void Resize()
{
double maxOff = 0.0;
double maxSize = 0.0;
if (Orientation == Orientation.Horizontal)
{
// The appended 0.0 makes Max return 0 when no viewer is visible, instead of throwing on an empty
// sequence.
maxOff = Viewers.Where(item => item.Visibility == Visibility.Visible).Select(item => item.ScrollableWidth).Concat(new[] { 0.0 }).Max();
maxSize = Viewers.Where(item => item.Visibility == Visibility.Visible).Select(item => item.ViewportWidth).Concat(new[] { 0.0 }).Max();
}
else
{
maxOff = Viewers.Where(item => item.Visibility == Visibility.Visible).Select(item => item.ScrollableHeight).Concat(new[] { 0.0 }).Max();
maxSize = Viewers.Where(item => item.Visibility == Visibility.Visible).Select(item => item.ViewportHeight).Concat(new[] { 0.0 }).Max();
}
// The range runs to the longest scrollable extent, so the bar can reach the end of the longest
// content.
this.Maximum = maxOff;
this.ViewportSize = maxSize;
bool disableViewers = false;
foreach (ScrollViewer child in Viewers)
{
if (!child.IsEnabled)
{
disableViewers = true;
}
}
// One disabled viewer hides the bar; Hidden still keeps its layout space, unlike Collapsed.
// Only this sets Hidden, so once no viewer is disabled the bar takes the visibility its enabled state
// gives it again.
if (disableViewers)
{
Visibility = Visibility.Hidden;
}
else if (Visibility == Visibility.Hidden)
{
Visibility = (this.IsEnabled && this.AutoEnable) ? Visibility.Visible : Visibility.Collapsed;
}
}
/// <summary>
/// Event handler called when a bound ScrollViewer is scrolled
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void BoundScrollChanged(object sender, ScrollChangedEventArgs e)
{
// A zero viewport means Resize has not yet measured laid-out viewers, so measure first before
// taking the offset.
if (Math.Abs(this.ViewportSize) < 0.001)
{
this.Resize();
}
double offset = 0;
switch(this.Orientation)
{
case Orientation.Horizontal:
// An offset near zero that the event did not scroll to falls back to the first viewer's offset. The
// 0.01 tolerance skips viewers already in place, so scrolling them does not raise ScrollChanged
// again in a loop.
if (Math.Abs(e.HorizontalOffset) > 0.01 || Math.Abs(e.HorizontalChange) > 0.01)
offset = e.HorizontalOffset;
else if (Viewers.Count > 0)
offset = Viewers[0].HorizontalOffset;
foreach (ScrollViewer scroll in Viewers)
{
if (Math.Abs(scroll.HorizontalOffset - offset) > 0.01)
scroll.ScrollToHorizontalOffset(offset);
}
break;
case Orientation.Vertical:
if (Math.Abs(e.VerticalOffset) > 0.01 || Math.Abs(e.VerticalChange) > 0.01)
offset = e.VerticalOffset;
else if (Viewers.Count > 0)
offset = Viewers[0].VerticalOffset;
foreach (ScrollViewer scroll in Viewers)
{
if (Math.Abs(scroll.VerticalOffset - offset) > 0.01)
scroll.ScrollToVerticalOffset(offset);
}
break;
}
this.Value = offset;
// Left unhandled so ScrollChanged keeps routing to other listeners.
e.Handled = false;
}
/// <summary>
/// Event Handler called when a scroll arrow/drag is changed by the user/event
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
void OnScroll(object sender, ScrollEventArgs e)
{
switch(this.Orientation)
{
case Orientation.Horizontal:
foreach (ScrollViewer scroll in Viewers)
scroll.ScrollToHorizontalOffset(e.NewValue);
break;
case Orientation.Vertical:
foreach (ScrollViewer scroll in Viewers)
scroll.ScrollToVerticalOffset(e.NewValue);
break;
}
}
}
}
