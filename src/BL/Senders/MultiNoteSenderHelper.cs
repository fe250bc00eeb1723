/*
 * Sends a list of items one at a time on a background STA thread, while a cancelable progress
 * dialog shows "item n of total" and an error count. SendList captures the calling thread's
 * dispatcher, subscribes to the sender's progress and error events, shows the dialog and starts
 * the worker. The worker loads each incomplete item, sends each complete one, then shows a failure
 * summary and resets the shared state. Cancel sets a flag that the worker checks before each item
 * and that the progress handler passes on to the sender. While a send is running, a second
 * SendList call on the same instance throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ObvoTor.Common;
using ObvoTor.UI;
using ObvoTor.ViewModels.ItemWrappers;

namespace ObvoTor.BL.Senders
{
    public class MultiNoteSenderHelper
    {
        /// <summary>
        /// Set by the dialog's Canceled event; read by the worker loop and by ReportSenderProgress.
        /// </summary>
        private bool _canceled;
        private bool _working;
        /// <summary>
        /// Switches the dialog text from the loading string to the converting string; it turns true
        /// as soon as the worker starts.
        /// </summary>
        private bool _sending;
        /// <summary>
        /// Raised by three paths: a failed NoteLoaded event, the sender's ReportError event, and an
        /// exception thrown while handling an item.
        /// </summary>
        private int _errorsCount;
        private LoadingDialog _ld;
        private int _notesDone;
        private int _notesTotal;
        private Queue<ItemViewModel> _nonloadedNotes;
        /// <summary>
        /// Dispatcher of the thread that called SendList; newer Outlook versions run item
        /// initialisation through it.
        /// </summary>
        private Dispatcher _outlookThreadDispatcher;
        private ClipInfoContainer _data;

        public INoteSender Sender { get; protected set; }

        public LoadingDialog LoadingDialog
        {
            get { return _ld; }
        }

        public MultiNoteSenderHelper(INoteSender sender)
        {
            Sender = sender;
        }

        public void SendList(List<ItemViewModel> notes, ClipInfoContainer data = null)
        {
            LogWrapper.Debug("MultiNoteSenderHelper SendList");
            // _working is cleared only by CleanUp, so a finished or failed send frees the instance
            // for another call.
            if (_working)
            {
                throw new InvalidOperationException("Another send is in progress!");
            }
            try
            {
                _data = data;
                _outlookThreadDispatcher = Dispatcher.CurrentDispatcher;
                _working = true;
                // The items are copied into a queue, so the worker's dequeues leave the caller's
                // list unchanged.
                _nonloadedNotes = new Queue<ItemViewModel>(notes);
                _notesTotal = notes.Count;
                _notesDone = 0;
                // These handlers are removed again in CloseLoadingDialog when the worker finishes.
                Sender.ReportProgress += ReportSenderProgress;
                Sender.ReportError += Sender_ReportError;
                _ld = new LoadingDialog("", true)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                LoadingDialog.Canceled += Work_Canceled;
                LoadingDialog.Show();
                UpdateLoadingDialog();
                // A background thread does not keep the process alive; the STA apartment is for
                // the COM calls that loading and sending make.
                var t = new Thread(Worker_DoWork) { IsBackground = true };
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            catch (Exception ex)
            {
                LogWrapper.Error("ClipNote error");
                LogWrapper.Error(ex);
                // A failure during setup resets the flags, so _working does not stay set and block
                // later sends.
                CleanUp();
            }
        }

        private void Worker_DoWork(object state)
        {
            try
            {
                _sending = true;
                while (_nonloadedNotes.Count > 0)
                {
                    if (_canceled)
                    {
                        break;
                    }
                    var note = _nonloadedNotes.Dequeue();
                    // An item that throws while loading or sending counts as an error, and the
                    // rest are still sent.
                    try
                    {
                        // Items that are already complete skip Init and go straight to sending.
                        if (note.IsComplete)
                        {
                            LogWrapper.Debug("MultiNoteSenderHelper skipping note init: " + note.GetTitle());
                        }
                        else
                        {
                            // The load handler counts failures, on every Outlook version.
                            note.NoteLoaded += OnNoteLoaded;
                            if (Utils.IsNewOutlookVersion())
                            {
                                // On newer Outlook versions initialisation must run on the
                                // captured thread.
                                _outlookThreadDispatcher.Invoke(new Action(() =>
                                {
                                    note.Init(null);
                                }));
                            }
                            else
                            {
                                note.Init(null);
                            }
                            UpdateLoadingDialog();
                        }
                        // Checked again after Init: an item that is still incomplete is skipped
                        // here and is counted only if its load event reported failure.
                        if (note.IsComplete)
                        {
                            Sender.SendNote(note, _data);
                        }
                        else
                        {
                            LogWrapper.Debug("MultiNoteSenderHelper skipping note sending, note is not complete.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Error("MultiNoteSenderHelper item error", ex);
                        _errorsCount++;
                    }
                    // The counter stops at total - 1, so the shown value _notesDone + 1 never
                    // passes the total; with 3 items it goes 0, 1, 2, 2 and the dialog ends on "3
                    // of 3".
                    if (_notesDone < _notesTotal - 1)
                    {
                        _notesDone++;
                    }
                    UpdateLoadingDialog();
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("MultiNoteSenderHelper Worker_DoWork error");
                LogWrapper.Error(ex);
            }
            finally
            {
                // The summary is built before CleanUp, because CleanUp resets _errorsCount to
                // zero.
                CloseLoadingDialog(this, EventArgs.Empty);
                CleanUp();
            }
        }

        private void OnNoteLoaded(object sender, OperationCompletedEventArgs eventArgs)
        {
            var note = sender as INote;

            LogWrapper.Debug("MultiNoteSenderHelper Note loaded: " + note.GetTitle());
            // Unsubscribes at once, so a later load of the same item does not count again.
            note.NoteLoaded -= OnNoteLoaded;
            if (!eventArgs.Success)
            {
                _errorsCount++;
            }
        }

        private void Sender_ReportError(object sender, EvernoteErrorEventArgs e)
        {
            LogWrapper.Debug("MultiNoteSenderHelper got error");
            _errorsCount++;
            UpdateLoadingDialog();
        }

        /// <summary>
        /// Cancellation reaches the sender only through this handler, on the first progress report
        /// after the dialog was canceled.
        /// </summary>
        private void ReportSenderProgress(object sender, EventArgs e)
        {
            if (_canceled)
            {
                var s = sender as INoteSender;
                if (s != null)
                {
                    s.Cancel();
                }
            }
            LogWrapper.Debug("MultiNoteSenderHelper got response");
        }

        private void CloseLoadingDialog(object sender, EventArgs e)
        {
            if (Sender != null)
            {
                Sender.ReportProgress -= ReportSenderProgress;
                Sender.ReportError -= Sender_ReportError;
            }
            if (_errorsCount > 0)
            {
                // For example, 1 error gives "1 item haven't been clipped." and 3 give "3 items
                // …".
                MessageWindow.ShowWindow(_errorsCount + " item" + ((_errorsCount > 1) ? "s" : "") + " haven't been clipped.");
            }
            CleanUp();
        }

        /// <summary>
        /// The text is the status string, a space, _notesDone + 1, the "of" string, the total and,
        /// when there are errors, ", N errors"; with 1 item done of 5 and 2 errors it reads status,
        /// " 2", of-string, "5, 2 errors".
        /// </summary>
        private void UpdateLoadingDialog()
        {
            if (LoadingDialog != null)
            {
                var sb = new StringBuilder();
                sb.Append(_sending ? LocalizationManager.GetLocalisationString("Str_Convertingitem") : LocalizationManager.GetLocalisationString("Str_LoadingContent"));
                sb.Append(" ");
                sb.Append(_notesDone + 1);
                sb.Append(LocalizationManager.GetLocalisationString("Str_AttachmentsOf"));
                sb.Append(_notesTotal);
                sb.Append(_errorsCount > 0 ? ", " + _errorsCount + " errors" : "");
                _ld.DispatchedChangeText(sb.ToString());
            }
        }

        private void Work_Canceled(object sender, EventArgs e)
        {
            _canceled = true;
        }

        /// <summary>
        /// Resets the flags so the instance can be reused; the queue and the counters are set again
        /// by the next SendList.
        /// </summary>
        private void CleanUp()
        {
            if (LoadingDialog != null)
            {
                LoadingDialog.DispatchedClose();
            }
            _ld = null;
            _data = null;
            _errorsCount = 0;
            _working = false;
            _sending = false;
            _canceled = false;
        }
    }
}
