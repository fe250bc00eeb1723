using System;
using System.Windows;
using ObvoTor.ViewModels;

namespace ObvoTor.UI
{
    /// <summary>
    /// The options window: default notebook or the last one used, and explicit tags. It closes
    /// when its view model asks.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly SettingsViewModel _viewModel;

        public SettingsWindow(SettingsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;

            viewModel.RequestClose += ViewModel_RequestClose;
            Closed += SettingsWindow_Closed;
        }

        private void ViewModel_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void SettingsWindow_Closed(object sender, EventArgs e)
        {
            _viewModel.RequestClose -= ViewModel_RequestClose;
            _viewModel.Dispose();
        }
    }
}
