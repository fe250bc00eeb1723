/*
 * Sends a list of item view models one at a time on a background STA thread, while a loading
 * dialog shows progress and lets the user cancel. SendList sets up the batch state, subscribes to
 * the sender's progress and error events, shows the dialog and starts Worker_DoWork. The worker
 * dequeues each item, initialises it with InitItem, sends it and disposes it. Item failures and
 * sender errors add to one shared error count, which appears in the dialog and in a final message.
 * When the queue empties or a cancel stops it, the dialog closes, the events are unsubscribed and
 * the flags are reset for the next batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ObvoTor.Common;
using ObvoTor.ViewModels.ItemWrappers;
using ObvoTor.UI;
using System.Threading;

namespace ObvoTor.BL.Senders
{
	public partial class MultiNoteDisposingHelper
	{
		private const int MAX_DOCUMENTLOAD_WAITTIME = 500;

		/// <summary>
		/// Set by the dialog's Canceled event; the worker checks it before each item and before
		/// sending, and ReportSenderProgress passes it on to the sender.
		/// </summary>
		private bool _canceled;
		/// <summary>
		/// Makes SendList refuse a second batch while one runs; CleanUp clears it.
		/// </summary>
		private bool _working;
		/// <summary>
		/// Switches the dialog text from the loading string to the converting string once the
		/// worker starts.
		/// </summary>
		private bool _sending;
		private int _errorsCount;

		private LoadingDialog _ld;
		/// <summary>
		/// Zero-based position of the current item; UpdateLoadingDialog shows it plus one.
		/// </summary>
		private int _notesDone;
		private int _notesTotal;


		private List<INote> _sendBatch;
		/// <summary>
		/// Items still to be handled; the worker dequeues from it until it is empty or canceled.
		/// </summary>
		private Queue<ItemViewModel> _nonloadedNotes;
		private Dispatcher _outlookThreadDispatcher;
		private AutoResetEvent _waitHandle;
		private ClipInfoContainer _data = null;
		private Microsoft.Office.Interop.Word.Application _wordApp;


		#region public properties

		public INoteSender Sender { get; protected set; }

		public LoadingDialog LoadingDialog
		{
			get
			{
				return _ld;
			}
		}

		#endregion

		private object _locker = new object();
		readonly object locker = new object();

		public MultiNoteDisposingHelper(INoteSender sender)
		{
			Sender = sender;
		}

		public void SendList(List<ItemViewModel> notes, ClipInfoContainer data = null)
		{
			LogWrapper.Debug("MultiNoteSenderHelper SendList");
			// _working stays true until CleanUp runs at the end of the worker, so only one batch
			// runs at a time.
			if (_working)
			{
				throw new InvalidOperationException("Another send is in progress!");
			}

			// A fresh wait handle is created per batch, since CleanUp closes the previous one; a
			// refused call leaves the running batch's handle alone.
			_waitHandle = new AutoResetEvent(false);

			try
			{
				_data = data;
				// Stores the dispatcher of the thread that calls SendList before the worker thread
				// starts.
				_outlookThreadDispatcher = Dispatcher.CurrentDispatcher;

				_working = true;
				_sendBatch = new List<INote>();
				_nonloadedNotes = new Queue<ItemViewModel>(notes);

				_notesTotal = notes.Count;
				_notesDone = 0;

				Sender.ReportProgress += ReportSenderProgress;
				Sender.ReportError += Sender_ReportError;

				_ld = new LoadingDialog("", true);
				_ld.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				_ld.Canceled += Work_Canceled;
				_ld.Show();

				UpdateLoadingDialog();

				System.Threading.Thread t = new System.Threading.Thread(Worker_DoWork);
				t.IsBackground = true;
				// The worker runs in a single-threaded apartment, and as a background thread it
				// does not keep the process alive.
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
			}
			catch (Exception e) 
			{
				LogWrapper.Error("ClipNote error");
				LogWrapper.Error(e);
				CleanUp();
			}
		}

		private void Worker_DoWork(object state)
		{
			try
			{
				_sending = true;
				UpdateLoadingDialog();

				// Each pass handles one queued item; a cancel ends the loop before the next
				// dequeue, but the current item is still disposed.
				while (_nonloadedNotes.Count > 0)
				{
					if (_canceled)
						break;

					ItemViewModel internalNote = _nonloadedNotes.Dequeue();

					// An item that throws while loading or sending counts as an error, and the
					// rest are still sent.
					try
					{
						// InitItem decides whether the item is sent; on false, sending is skipped
						// but the item is still disposed and counted.
						if (InitItem(internalNote))
						{
							if (!_canceled)
							{
								Sender.SendNote(internalNote, _data);
							}
						}
					}
					catch (Exception e)
					{
						LogWrapper.Error("MultiNoteSenderHelper item error", e);
						_errorsCount++;
					}

					// Runs whether the item was sent, skipped or failed.
					internalNote.Dispose();
					internalNote = null;

					// The counter stops at total minus one so the dialog never passes the total:
					// with 3 items it becomes 1, 2, 2 after each item and shows 2, 3, 3 of 3.
					if (_notesDone < _notesTotal - 1)
						_notesDone++;

					UpdateLoadingDialog();
				}
			}
			catch (Exception e)
			{
				LogWrapper.Error("MultiNoteSenderHelper Worker_DoWork error");
				LogWrapper.Error(e);
			}
			finally
			{
				// The finally block closes the dialog and resets state even when the loop itself
				// throws.
				CloseLoadingDialog(this, EventArgs.Empty);
				CleanUp();
			}
		}

		/// <summary>
		/// Detaches itself on the first call, so each subscription handles one load; a failed load
		/// adds one to the error count.
		/// </summary>
		private void OnNoteLoaded(object sender, OperationCompletedEventArgs eventArgs)
		{
			var note = sender as INote;

			LogWrapper.Debug(string.Format("MultiNoteSenderHelper Note loaded: {0}", note.GetTitle()));
			note.NoteLoaded -= OnNoteLoaded;

			if (!eventArgs.Success)
			{
				_errorsCount++;
			}
		}

		/// <summary>
		/// Each error the sender reports adds one to the count shown in the dialog and in the final
		/// message.
		/// </summary>
		private void Sender_ReportError(object sender, EvernoteErrorEventArgs e)
		{
			LogWrapper.Debug("MultiNoteSenderHelper got error");
			_errorsCount++;
			UpdateLoadingDialog();
		}

		/// <summary>
		/// Cancel is passed on at the sender's next progress report, because _canceled alone only
		/// stops the worker between items.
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
			_waitHandle.Set();

			if (Sender != null)
			{
				Sender.ReportProgress -= ReportSenderProgress;
				Sender.ReportError -= Sender_ReportError;
			}

			// The message uses the count before CleanUp sets it to zero: 1 error gives "1 item", 2
			// gives "2 items".
			if (_errorsCount > 0)
			{
				MessageWindow.ShowWindow(string.Format("{0} item{1} haven't been clipped.", _errorsCount, _errorsCount > 1 ? "s" : ""));
			}

			CleanUp();
		}

		/// <summary>
		/// Text is the loading or converting label, a space, the position, the "of" label, the
		/// total, and an error count when above zero; with _notesDone 1, total 5 and 2 errors it
		/// shows 2 of 5 followed by ", 2 errors".
		/// </summary>
		private void UpdateLoadingDialog()
		{
			if (LoadingDialog != null)
			{
				StringBuilder sb = new StringBuilder();

				sb.Append(_sending ? LocalizationManager.GetLocalisationString("Str_Convertingitem") : LocalizationManager.GetLocalisationString("Str_LoadingContent"));
				sb.Append(" ");
				sb.Append(_notesDone + 1);

				sb.Append(LocalizationManager.GetLocalisationString("Str_AttachmentsOf"));

				sb.Append(_notesTotal);

				sb.Append(_errorsCount > 0 ? ", " + _errorsCount + " errors" : "");

				// The text goes through the dialog's dispatched method, because this is called
				// from the worker thread as well as the caller's.
				_ld.DispatchedChangeText(sb.ToString());
			}
		}

		private void Work_Canceled(object sender, EventArgs e)
		{
			_canceled = true;
		}

		/// <summary>
		/// Resets per-batch flags, the dialog and data; _notesDone, _notesTotal and the queue are
		/// set again by the next SendList.
		/// </summary>
		private void CleanUp()
		{
			_waitHandle.Close();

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
