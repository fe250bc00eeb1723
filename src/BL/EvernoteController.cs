/*
 * Lets Outlook send mail items and appointments to a note service, and edits the user's clipper
 * settings, which are stored per user in an XML file under the LocalLow folder. ClipExecute and
 * ShowOptions first check that a user is recorded as logged in. They then post the real work to
 * the dispatcher captured at construction. That work builds the clipper or settings window on its
 * own STA thread, which runs its own dispatcher loop until the window closes. The window and
 * thread fields are shared between the calling thread and those UI threads. They stop a second
 * window from opening while one is alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ObvoTor.BL.Models;
using ObvoTor.BL.Senders;
using ObvoTor.Common;
using ObvoTor.UI;
using ObvoTor.ViewModels;

namespace ObvoTor.BL
{
    public class EvernoteController
    {
        /// <summary>
        /// Relative path; the constructor joins it to the LocalLow folder to get the settings file
        /// location.
        /// </summary>
        const string SettingsFilePath = @"Alrorex Biji\Alrorex Biji\OLClipper.xml";
        private const int MaxAppointmentsForMultiClip = 5;
        readonly EvernoteConnector _evernoteConnector;
        readonly Dispatcher _mainDispatcher;
        readonly SettingsHelper _settingsHelper;
        EvernoteWindow _currentClipperWindow;
        SettingsWindow _currentSettingsWindow;
        // The window fields are set on the windows' own threads; a live thread stands for a
        // window that is open or still being built.
        Thread _clipUIThread;
        Thread _settingsUIThread;
        /// <summary>
        /// Because this is true, a selection of any size passes the single-item test in
        /// CanClipSelection, and the multi-item guard in the clip thread never returns early.
        /// </summary>
        private readonly bool MultiClipEnabled = true;

        /// <summary>
        /// One object argument so the handler can be passed to Dispatcher.BeginInvoke together with
        /// its parameter.
        /// </summary>
        private delegate void LoginDependentActionHandle(object parameter);

        public EvernoteController()
        {
            _evernoteConnector = new EvernoteConnector();
            string settingsPath = Path.Combine(KnownFolderConverter.GetLocalLowFolderPath(), SettingsFilePath);
            _settingsHelper = new SettingsHelper(settingsPath);
            // Captures the dispatcher of the constructing thread; every login-dependent action and
            // message window is posted here, so the controller must be built on a thread that
            // pumps that dispatcher.
            _mainDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Returns true when the context is an Inspector whose current item is usable, or when at
        /// least one item in an Explorer's or Selection's selection is usable; any COMException
        /// yields false.
        /// </summary>
        public bool CanClipSelection(object context)
        {
            object item = null;
            try
            {
                var olExplorer = context as Microsoft.Office.Interop.Outlook.Explorer;
                var olInspector = context as Microsoft.Office.Interop.Outlook.Inspector;
                var olSelection = context as Microsoft.Office.Interop.Outlook.Selection;

                // Any other context type cannot be clipped.
                if (olExplorer == null && olInspector == null && olSelection == null)
                    return false;

                if (olInspector != null)
                {
                    // Only this item is held in a local, so it is the one COM reference the
                    // finally block releases.
                    item = olInspector.CurrentItem;
                    return OutlookItemFactory.CanWorkWith(item, false);
                }
                if (olExplorer != null)
                {
                    olSelection = olExplorer.Selection;
                }

                if (olSelection.Count > 0)
                {
                    // The second argument to CanWorkWith tells it whether the item is part of a
                    // multi-item selection.
                    if ( (olSelection.Count == 1) || MultiClipEnabled)
                    {
                        bool hasValidItems = false;
                        // Outlook collections are 1-based. The loop does not stop at the first
                        // match, so for three items of which only the second is usable, every item
                        // is checked and the result is still true.
                        for (int i = 1; i <= olSelection.Count; i++)
                        {
                            if (OutlookItemFactory.CanWorkWith(olSelection[i], olSelection.Count > 1))
                                hasValidItems = true;
                        }
                        return hasValidItems;
                    }
                }
            }
            catch (COMException)
            {
                return false;
            }
            finally
            {
                if (item != null)
                    Marshal.FinalReleaseComObject(item);
            }
            // Reached when the selection is empty.
            return false;
        }

        public void ShowOptions()
        {
            LogWrapper.Debug("EvernoteController.ShowOptions {");
            // A non-null window lives on another thread, so it is activated and flashed through
            // its own dispatcher instead of opening a second one.
            if (_currentSettingsWindow == null)
            {
                CheckLoginAndRunAction(ShowOptionsAction);
            }
            else
            {
                Utils.SafeInvoke(_currentSettingsWindow.Dispatcher, () =>
                {
                    _currentSettingsWindow.Activate();
                    _currentSettingsWindow.Flash();
                }, "Flash settings window");
            }
            LogWrapper.Debug("} EvernoteController.ShowOptions");
        }

        void ShowOptionsAction(object parameter)
        {
            LogWrapper.Debug("EvernoteController.ShowOptionsAction {");
            // Covers the gap before the new thread has assigned _currentSettingsWindow, when
            // repeated requests would otherwise start a second settings thread.
            if (_settingsUIThread != null && _settingsUIThread.IsAlive)
                return;
            try
            {
                // Read on the posting thread before the UI thread starts; the lambda captures the
                // loaded settings.
                OLClipperSettings currentSettings = _settingsHelper.GetSettingsItem(EvernoteRegistryData.GetLastLoginUser());
                var settingsUIThread = new Thread((() =>
                {
                    try
                    {
                        var settingsvm = new SettingsViewModel(_evernoteConnector, currentSettings);
                        settingsvm.SettingsChanged += settingsvm_SettingsChanged;

                        _currentSettingsWindow = new SettingsWindow(settingsvm) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                        // InvokeShutdown ends the Dispatcher.Run below, so the OptnUI thread can
                        // exit. Clearing the field lets the next ShowOptions open a new window
                        // instead of trying to flash a closed one.
                        _currentSettingsWindow.Closed += (s, e) =>
                        {
                            _currentSettingsWindow.Dispatcher.InvokeShutdown();
                            _currentSettingsWindow = null;
                        };
                        // Data is requested before the window is shown, and the view dispatcher is
                        // handed over afterwards.
                        settingsvm.GetEvernoteData();
                        _currentSettingsWindow.Show();
                        settingsvm.InitViewDispatcher(Dispatcher.CurrentDispatcher);
                        // Blocks this thread, pumping messages for the window, until the Closed
                        // handler calls InvokeShutdown.
                        Dispatcher.Run();
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Error("Error in Options UI thread");
                        LogWrapper.Error(ex);
                    }
                }))
                {
                    Name = "OptnUI"
                };
                // WPF windows require a single-threaded apartment.
                settingsUIThread.SetApartmentState(ApartmentState.STA);
                settingsUIThread.Start();
                _settingsUIThread = settingsUIThread;
            }
            catch (Exception ex)
            {
                LogWrapper.Error("ShowOptionsAction error");
                LogWrapper.Error(ex);
            }

            LogWrapper.Debug("} EvernoteController.ShowOptionsAction");
        }

        void settingsvm_SettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            LogWrapper.Debug("Saving settings");
            // Settings without a user name are logged and not saved, since they are stored per
            // user.
            if (e.Settings.UserName == string.Empty)
            {
                LogWrapper.Error("settingsvm_SettingsChanged: Tried to save settings without user name");
                return;
            }
            _settingsHelper.SaveSettingsItem(e.Settings);
        }

        public void ClipExecute(object context)
        {
            LogWrapper.Debug("EvernoteController.ClipExecute {");

            // Only one clip window at a time; if one exists, the user is told the previous
            // clipping is still open.
            if (_currentClipperWindow == null)
            {
                CheckLoginAndRunAction(ClipExecuteAction, context);
            }
            else if (_currentClipperWindow != null)
            {
                Utils.SafeInvoke(_currentClipperWindow.Dispatcher, () =>
                {
                    _currentClipperWindow.Activate();
                    _currentClipperWindow.Flash();
                    _currentClipperWindow.EvernoteViewModel.ShowInfoBox("Previous clipping has not been completed.");
                }, "Flash clipper window");
            }
            LogWrapper.Debug("} EvernoteController.ClipExecute");
        }

        void ClipExecuteAction(object context)
        {
            LogWrapper.Debug("EvernoteController.ClipExecuteAction {");
            // Stops a second clip thread while the first is still building its window or still
            // running.
            if (_clipUIThread != null && _clipUIThread.IsAlive)
                return;
            try
            {
                bool isInspector = false;
                bool itemsFiltered = false;
                var models = new List<OutlookItemModel>();

                if (context is Microsoft.Office.Interop.Outlook.Inspector)
                {
                    var inspector = context as Microsoft.Office.Interop.Outlook.Inspector;
                    isInspector = true;
                    // An opened item is always treated as a single item, so false is passed as the
                    // multi-item flag.
                    models.Add(OutlookItemFactory.GetModel(inspector.CurrentItem, false));
                }
                else if ((context is Microsoft.Office.Interop.Outlook.Explorer) || (context is Microsoft.Office.Interop.Outlook.Selection))
                {
                    var selection = context is Microsoft.Office.Interop.Outlook.Explorer
                                        ? (context as Microsoft.Office.Interop.Outlook.Explorer).Selection
                                        : context as Microsoft.Office.Interop.Outlook.Selection;

                    // The whole selection is checked against the limit before any item is
                    // analysed; if it is too large, a message is shown and no window opens.
                    if (ClipperConnect.IsOverExchangeLimit(selection.Count))
                    {
                        ShowMessageWindow("Str_TooMuchItems");
                        return;
                    }

                    foreach (var item in selection)
                    {
                        // A null model means the item was filtered out. It is skipped, and the
                        // flag makes the window show an info box later.
                        OutlookItemModel analysedItem = OutlookItemFactory.GetModel(item, selection.Count > 1);
                        if (analysedItem != null)
                            models.Add(analysedItem);
                        else
                        {
                            LogWrapper.Info("Filtering item from clipping list. Either encrypted mail or recurring appointment");
                            itemsFiltered = true;
                        }
                    }
                }
                else
                {
                    LogWrapper.Error("ClipExecuteAction - invalid context");
                    // Caught by the outer catch below and logged, so no clip thread is started.
                    throw new ArgumentException();
                }

                // The item models, the inspector flag and the filtered flag are captured by this
                // closure and used on the new thread.
                var ClipUIThread = new Thread((() =>
                {
                    try
                    {
                        if ( (models.Count > 1) && !MultiClipEnabled)
                        {
                            LogWrapper.Warn("MultiClip is disabled");
                            return;
                        }
                        var vmf = new VMFactory();
                        vmf.BuildWithConfiguration(models, new VmfConfiguration
                        {
                            Sender = new PipeSender(_evernoteConnector),
                            ItemFromInspector = isInspector,
                            UseDispatcherForAttachments = false,
                            IsSingleItem = false
                        });

                        // Read on each clip, so a notebook saved by evm_SaveNote becomes the
                        // default for the next window.
                        OLClipperSettings settings =
                            _settingsHelper.GetSettingsItem(EvernoteRegistryData.GetLastLoginUser());

                        // Null tells the view model to add no explicit tags.
                        IEnumerable<string> explicitTags = settings.AddExplicitTags ? settings.ExplicitTags : null;

                        var evm = new EvernoteViewModel(_evernoteConnector, vmf.GetConfiguredViewModel(),
                                                        settings.NotebookName, explicitTags);
                        evm.SaveNote += evm_SaveNote;

                        _currentClipperWindow = new EvernoteWindow(evm, vmf.GetConfiguredControl())
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterScreen
                        };
                        _currentClipperWindow.Show();
                        if (itemsFiltered)
                            evm.ShowInfoBox("Some items were excluded from clipping.");

                        // Attached after Show; it ends this thread's dispatcher loop and clears
                        // the field so the next ClipExecute opens a fresh window.
                        _currentClipperWindow.Closed += (s, e) =>
                        {
                            _currentClipperWindow.Dispatcher.InvokeShutdown();
                            _currentClipperWindow = null;
                        };
                        
                        evm.InitViewDispatcher(Dispatcher.CurrentDispatcher);
                        Dispatcher.Run();
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Error("Error in Clip UI thread");
                        LogWrapper.Error(ex);
                    }
                }))
                {
                    Name = "ClipUI"
                };
                ClipUIThread.SetApartmentState(ApartmentState.STA);
                ClipUIThread.Start();
                // Assigned after Start, so the alive check in this method sees the thread from the
                // next posted call onward.
                _clipUIThread = ClipUIThread;
            }
            catch (Exception ex)
            {
                LogWrapper.Error("ClipExecuteAction error");
                LogWrapper.Error(ex);
            }
            LogWrapper.Debug("} EvernoteController.ClipExecuteAction");
        }

        /// <summary>
        /// A user counts as logged in when the registry's last-login user is neither null nor
        /// empty.
        /// </summary>
        void CheckLoginAndRunAction(LoginDependentActionHandle handle, object parameter = null)
        {
            var lastLogin = EvernoteRegistryData.GetLastLoginUser();
            RunLoginDependentAction(handle, !string.IsNullOrEmpty(lastLogin), parameter);
        }

        void RunLoginDependentAction(LoginDependentActionHandle handle, bool loggedIn, object parameter)
        {
            // Without a login, only the login-required message is posted and the action is never
            // run.
            if (!loggedIn)
            {
                var showWindow = new System.Action(() => 
                    ShowMessageWindow("Str_NeedLoginToClip"));

                _mainDispatcher.BeginInvoke(showWindow);
            }
            else
            {
                if (handle != null)
                    _mainDispatcher.BeginInvoke(handle, parameter);
            }
        }

        private static void ShowMessageWindow(string message)
        {
            // Parents the message to the Outlook window when its handle is found; otherwise the
            // message window is shown without an owner.
            var outlookHWND = OfficeWin32Window.GetOutlookWindowHandle();
            if (outlookHWND != IntPtr.Zero)
                MessageWindow.ShowWindow(LocalizationManager.GetLocalisationString(message), outlookHWND);
            else
                MessageWindow.ShowWindow(LocalizationManager.GetLocalisationString(message));
        }

        /// <summary>
        /// After a note is saved, records the chosen notebook as the user's default when the
        /// UseLastNotebook setting is on; errors are logged, not rethrown.
        /// </summary>
        private void evm_SaveNote(object sender, SaveNoteEventArgs e)
        {
            LogWrapper.Debug("EvernoteController.evm_SaveNote {");
            try
            {
                string lastUser = EvernoteRegistryData.GetLastLoginUser();

                OLClipperSettings settings = _settingsHelper.GetSettingsItem(lastUser);
                if (settings.UseLastNotebook)
                {
                    settings.NotebookName = e.Notebook;
                    _settingsHelper.SaveSettingsItem(settings);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("evm_SaveNote error");
                LogWrapper.Error(ex);
            }
            LogWrapper.Debug("} EvernoteController.evm_SaveNote");
        }
    }
}
