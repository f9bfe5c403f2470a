/*
 * Declares the event-handler signatures for name changes, element added, removed or renamed, and
 * instance changes. Each takes a sender and an argument type nested in NameBasedLibrary or
 * NameBasedLibraryElement.
 */
using System;

namespace SolleTix.Engine
{
    [Serializable]
    public delegate void NameChangeEventHandler(object sender, NameBasedLibraryElement.NameChangeEventArg e);

    [Serializable]
    public delegate void ElementNameChangedEventHandler(object sender, NameBasedLibrary.ElementNameChangedEventArg e);

    [Serializable]
    public delegate void ElementAddedEventHandler(object sender, NameBasedLibrary.ElementAddedEventArg e);

    [Serializable]
    public delegate void ElementRemovedEventHandler(object sender, NameBasedLibrary.ElementRemovedEventArg e);

    /// <summary>
    /// Unlike the four delegates above, this one is not marked Serializable.
    /// </summary>
    public delegate void InstanceChangeEventHandler(object sender, NameBasedLibraryElement.InstanceChangeEventArg e);
}
