/*
 * Shows the items of a multi-item view model as a list, with each icon cut from one shared sprite
 * sheet. Icons are assigned before InitializeComponent, so the bindings see them when the list is
 * first built. The list and headers stay hidden behind a loading placeholder until the view
 * model's Loaded event reports success, and unloading disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using ObvoTor.UI.Controls;
using ObvoTor.ViewModels.NoteViewModels;
using Key = System.Windows.Input.Key;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ObvoTor.UI.Modules
{
    public partial class ListViewModuleControl
    {
        #region Constants

        /// <summary>
        /// Each item's IconRect selects its region within this single image.
        /// </summary>
        private const string IconSheetPath = @"pack://application:,,,/ObvoTor;component/Resources/item_icons.png";

        #endregion

        public MulticlipViewModel ViewModel { get; set; }

        public ListViewModuleControl(MulticlipViewModel vm)
        {
            if (vm != null)
            {
                ViewModel = vm;
                vm.Loaded += OnNoteLoaded;
                Unloaded += (s, e) =>
                    {
                        vm.Dispose();
                        vm.Loaded -= OnNoteLoaded;
                        vm = null;
                    };

                foreach (var model in vm.Items)
                {
                    model.Icon = CutImage(model.IconRect);
                }
                InitializeComponent();
                DataContext = this;
                LoadingDummy.IsLoading = true;
            }
            else
            {
                // Without a view model, an empty one is created so that bindings to Items still
                // resolve.
                ViewModel = new MulticlipViewModel(null, new System.Collections.Generic.List<OutlookItemModel>());
                InitializeComponent();
            }
        }

        /// <summary>
        /// Each call loads the sheet again. OnLoad reads the whole image during EndInit, so no
        /// stream stays open. Freezing makes the cropped icon read-only, so it can be shared
        /// without change tracking.
        /// </summary>
        private ImageSource CutImage(System.Windows.Int32Rect rect)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(IconSheetPath);
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            var croppedBitmap = new CroppedBitmap(bmp, rect);
            if (croppedBitmap.CanFreeze)
            {
                croppedBitmap.Freeze();
            }
            return croppedBitmap;
        }

        private void OnNoteLoaded(object sender, OperationCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action<object>(s =>
                {
                    // On failure the placeholder shows the message, and the list and headers stay
                    // hidden.
                    if (!e.Success)
                    {
                        LoadingDummy.Message = "";
                        LoadingDummy.IsLoading = false;
                        LoadingDummy.SubMessage = e.Message;
                        return;
                    }
                    LoadingDummy.Visibility = Visibility.Hidden;
                    ItemList.Visibility = Visibility.Visible;
                    HeaderTextBlocks.Visibility = Visibility.Visible;
                }), this);
        }

        /// <summary>
        /// Focusing a title box clears SendError on that row's wrapper.
        /// </summary>
        private void TitleTextBox_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control != null)
            {
                var wrapper = control.DataContext as MultiClipIconWrapper;
                if (wrapper != null)
                {
                    wrapper.SendError = false;
                }
            }
        }
    }
}
