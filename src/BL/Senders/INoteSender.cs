/*
 * Contract for sending a note container, optionally with clip data or silently, cancelling it, and
 * reporting completion through SendFinished.
 */
using System;
using ObvoTor.Common;
using ObvoTor.BL.Models;

namespace ObvoTor.BL.Senders
{
    public interface INoteSender : IDisposable
    {
        void Cancel();

        void SendNote(ENoteContainer noteContainer, ClipInfoContainer data = null, bool silent = false);

        event EventHandler<OperationCompletedEventArgs> SendFinished;
    }

    


}
