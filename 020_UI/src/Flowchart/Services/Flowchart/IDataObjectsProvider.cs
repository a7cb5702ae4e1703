/*
 * Supplies data objects, either all of them or only the visible ones, and raises events when one
 * is added, with a flag, or removed.
 */
using System;
using System.Collections.Generic;
using UI.Flowchart.ViewModels;

namespace UI.Flowchart.Services.Flowchart;

public interface IDataObjectsProvider
{
    event Action<object, bool> DataObjectAdded;
    event Action<object> DataObjectRemoved;

    IEnumerable<object> GetAllDataObjects();
    IEnumerable<object> GetVisibleDataObjects();
}
