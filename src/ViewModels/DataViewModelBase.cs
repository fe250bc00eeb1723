/*
 * Wraps a set of item view models for loading into a bindable collection and relays progress and
 * completion events. The constructor only queues the items; Init must run next with the UI
 * dispatcher, starting each incomplete item's own load unless DelayedLoad is set and staging the
 * rest. Staged items are copied into Data on the dispatcher, and items that raise NoteLoaded later
 * go to the staging list or straight to Data depending on whether that copy has run. Send progress
 * and completion are not produced here; other code pushes them through the public Report methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using ObvoTor.Properties;
using ObvoTor.ViewModels.ItemWrappers;

namespace ObvoTor.ViewModels
{
    public class DataViewModelBase: ViewModelBase
    {
        #region events

        public event EventHandler<ProgressReportEventArgs> ProgressSend;
       
        public event EventHandler<OperationCompletedEventArgs> FinishSend;
        public event EventHandler<ProgressReportEventArgs> ProgressLoading;

        public event EventHandler<OperationCompletedEventArgs> FinishLoading;

        #endregion

        #region fields

        /// <summary>
        /// Holds the constructor's items until Init drains it, so each item is handled once and a
        /// second Init call finds it empty.
        /// </summary>
        private readonly Queue<ItemViewModel> _initQueue;
        /// <summary>
        /// Staging list for items ready before the copy into Data; it is cleared right after that
        /// copy.
        /// </summary>
        private readonly List<ItemViewModel> _loadedItems;
        private readonly ObservableCollection<ItemViewModel> _data;
        /// <summary>
        /// Set on the dispatcher thread once Init has copied the staging list; items loaded after
        /// that go straight into Data.
        /// </summary>
        private bool _loadedItemsCopied;
        /// <summary>
        /// Captured in Init before any NoteLoaded subscription is made, so item_NoteLoaded can rely
        /// on it being set.
        /// </summary>
        private Dispatcher _dispatcher;

        #endregion

        #region props

        public virtual ObservableCollection<ItemViewModel> Data
        {
            get { return _data; }
        }
        public bool IsSingular { get; protected set; }
        public bool DelayedLoad { get; set; }
        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                _isComplete = value;
                OnPropertyChanged("IsComplete");
            }
        }
        private bool _isComplete;

        #endregion

        #region constructors

        public DataViewModelBase(IEnumerable<ItemViewModel> data)
            
        {
            _initQueue = new Queue<ItemViewModel>(data);
            _loadedItems = new List<ItemViewModel>();
            _data = new ObservableCollection<ItemViewModel>();
        }
        /// <summary>
        /// Single-item form: marks the view model singular and subscribes to the item so IsComplete
        /// follows the item's own IsComplete.
        /// </summary>
        public DataViewModelBase(ItemViewModel data)
            :this(new List<ItemViewModel>{data})
        {
            IsSingular = true;
            data.PropertyChanged+=data_PropertyChanged;
        }

        #endregion

        #region methods

        /// <summary>
        /// Copies the item's IsComplete on any property change, whichever property raised it.
        /// </summary>
        private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as ItemViewModel;
            if (item != null)
            {
                IsComplete = item.IsComplete;
            }
        }

        private void OnProgressLoading(ProgressReportEventArgs args)
        {
            if (ProgressLoading != null)
            {
                ProgressLoading(this, args);
            }
        }

        private void OnFinishLoading(OperationCompletedEventArgs args)
        {
            if (FinishLoading != null)
            {
                FinishLoading(this, args);
            }

            // With one item IsComplete mirrors that item; with two or more it is forced true, so
            // three items with an incomplete first one still give true; an empty Data leaves
            // IsComplete unchanged.
            if(_data.Count > 0)
            {
                IsComplete = _data[0].IsComplete;
            }

            if (_data.Count > 1)
            {
                IsComplete = true;
            }

        }

        /// <summary>
        /// Public entry point for send progress; this class raises ProgressSend only when called
        /// from outside.
        /// </summary>
        public void ReportProgressSend(ProgressReportEventArgs args)
        {
            OnProgressSend(args);
        }

        private void OnProgressSend(ProgressReportEventArgs args)
        {
            if (ProgressSend != null)
            {
                ProgressSend(this, args);
            }
        }
        
        public void ReportFinishSend(OperationCompletedEventArgs args)
        {
            OnFinishSend(args);
        }

        private void OnFinishSend(OperationCompletedEventArgs args)
        {
            if (FinishSend != null)
            {
                FinishSend(this, args);
            }
        }

        #endregion

        #region init

        public virtual void Init(Dispatcher dispatcher)
        {
            LogWrapper.Debug("DataVMBase Init");
            _dispatcher = dispatcher;
            try
            {
                while (_initQueue.Count > 0)
                {
                    ItemViewModel item = _initQueue.Dequeue();
                    // Incomplete items load themselves and report back through NoteLoaded;
                    // complete items, and every item when DelayedLoad is set, are staged at once
                    // and counted as a successful progress step.
                    if (!item.IsComplete && !DelayedLoad)
                    {
                        item.NoteLoaded += item_NoteLoaded;
                        item.Init(dispatcher);
                    }
                    else
                    {
                        _loadedItems.Add(item);
                        OnProgressLoading(new ProgressReportEventArgs(true));
                    }
                }
                // Invoke blocks until the copy is done, so clearing the staging list afterwards
                // cannot drop items. Items whose NoteLoaded fires after this point are added to
                // Data by item_NoteLoaded.
                dispatcher.Invoke(() =>
                                                {
                                                    foreach (var item in _loadedItems)
                                                    {
                                                        _data.Add(item);
                                                    }
                                                    _loadedItemsCopied = true;
                                                });
                _loadedItems.Clear();
               
                // Raised once the staged items are in Data; this method does not wait for
                // NoteLoaded from the items it started.
                OnFinishLoading(new OperationCompletedEventArgs(true, ""));
            }
            catch (Exception e)
            {
                // A failure while queuing or copying ends in an unsuccessful FinishLoading instead
                // of propagating to the caller.
                LogWrapper.Error("DataViewModelBase init error", e);
                OnFinishLoading(new OperationCompletedEventArgs(false, "List initialization failure"));
            }
        }

        void item_NoteLoaded(object sender, OperationCompletedEventArgs e)
        {
            var item = sender as ItemViewModel;
            if (item != null)
            {
                // Unsubscribing means later NoteLoaded events from the same item are ignored.
                item.NoteLoaded -= item_NoteLoaded;
            }

            if (e.Success)
            {
                _dispatcher.Invoke(() =>
                                                 {
                                                     // The flag is read on the dispatcher, the thread
                                                     // that sets it, so an item lands in the staging list
                                                     // only while the copy has not yet run.
                                                     if (_loadedItemsCopied)
                                                         _data.Add(item);
                                                     else
                                                         _loadedItems.Add(item);
                                                 });
            }
            // Failed loads are reported too, with their result flag, so they still count as a
            // progress step.
            OnProgressLoading(new ProgressReportEventArgs(e.Success));
        }

        #endregion
    }
}
