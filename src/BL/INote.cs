/*
 * Contract for a loadable note: its title, content, resources and image resources, a completeness
 * flag, and an event raised when loading finishes.
 */
using System;
using System.Collections.Generic;
using ObvoTor.Common;
using ObvoTor.BL.Models;

namespace ObvoTor.BL
{
    public interface INote
    {
        bool IsComplete { get; }

        string GetTitle();

        string GetContent();

        List<IResource> GetResources();

        List<IResource> GetImageResources();

        event EventHandler<OperationCompletedEventArgs> NoteLoaded;
    }
}
