using System;
using System.Windows;
using System.Windows.Controls;
using ObvoTor.Common;
using ObvoTor.UI.Modules;
using ObvoTor.ViewModels;

namespace ObvoTor.UI
{
    /// <summary>
    /// The clip window: the module control showing the note, then notebook, tags, comment and the
    /// Clip and Cancel buttons. It closes when its view model asks.
    /// </summary>
    public partial class EvernoteWindow : Window
    {
        private readonly UserControl _module;

        public EvernoteWindow(EvernoteViewModel evernoteViewModel, UserControl module)
        {
            InitializeComponent();
            EvernoteViewModel = evernoteViewModel;
            DataContext = evernoteViewModel;
            _module = module;
            ModuleContentControl.Content = module;

            evernoteViewModel.RequestClose += ViewModel_RequestClose;
            Closed += EvernoteWindow_Closed;
        }

        public EvernoteViewModel EvernoteViewModel { get; private set; }

        /// <summary>
        /// Once the window is drawn, takes the focus from Outlook and gives it to the module's title.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            try
            {
                ShamefulWorkarounds.HandleOutlookFocusIssue(this);
            }
            catch (Exception ex)
            {
                LogWrapper.Error("EvernoteWindow HandleOutlookFocusIssue error", ex);
            }

            var focusModule = _module as IFocusEvernoteModuleControl;
            if (focusModule != null)
                focusModule.SetTitleFocus();
        }

        private void ViewModel_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void EvernoteWindow_Closed(object sender, EventArgs e)
        {
            EvernoteViewModel.RequestClose -= ViewModel_RequestClose;
            EvernoteViewModel.Dispose();
        }
    }
}
