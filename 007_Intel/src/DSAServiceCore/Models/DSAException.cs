/*
 * Defines the service's custom exception types. Each is a thin Exception subclass that adds no
 * state and passes only a message and an inner exception to the base. Catch handlers therefore
 * tell these failures apart by type alone, and any detail has to travel in the message text.
 */
using System;

namespace DSAServiceCore.Models
{
    /// <summary>
    /// The parameterless constructor leaves the default Exception message in place.
    /// </summary>
    public class DocumentLoadException : Exception
    {
        public DocumentLoadException() { }

        public DocumentLoadException(string message)
            : base(message) { }

        public DocumentLoadException(string message, Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// Base for system identifier problems; catching it also catches SystemIdFailedException and
    /// SystemIdChangedException.
    /// </summary>
    public class SystemIdException : Exception
    {
        public SystemIdException() { }

        public SystemIdException(string message)
            : base(message) { }

        public SystemIdException(string message, Exception inner)
            : base(message, inner) { }
    }

    public class SystemIdFailedException : SystemIdException
    {
        public SystemIdFailedException() { }

        public SystemIdFailedException(string message)
            : base(message) { }

        public SystemIdFailedException(string message, Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// Shares its base with SystemIdFailedException, so a handler that reacts only to a changed
    /// identifier must catch this type before catching SystemIdException.
    /// </summary>
    public class SystemIdChangedException : SystemIdException
    {
        public SystemIdChangedException() { }

        public SystemIdChangedException(string message)
            : base(message) { }

        public SystemIdChangedException(string message, Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// Unlike the other types, its message constructors also take a SessionState, and it has no
    /// constructor that takes a message alone.
    /// </summary>
    public class RebootRequiredException : Exception
    {
        public RebootRequiredException() { }

        public RebootRequiredException(string message, SessionState state)
            : base(message) { }

        public RebootRequiredException(string message, Exception inner, SessionState state)
            : base(message, inner) { }
    }

    public class RulesEngineFailedToLoadException : Exception
    {
        public RulesEngineFailedToLoadException() { }

        public RulesEngineFailedToLoadException(string message)
            : base(message) { }

        public RulesEngineFailedToLoadException(string message, Exception inner)
            : base(message, inner) { }
    }

    public class BadConfigurationDataException : Exception
    {
        public BadConfigurationDataException() { }

        public BadConfigurationDataException(string message)
            : base(message) { }

        public BadConfigurationDataException(string message, Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// No URI or status code is recorded; callers must put such details in the message or the inner
    /// exception.
    /// </summary>
    public class DownloadBinaryException : Exception
    {
        public DownloadBinaryException() { }

        public DownloadBinaryException(string message)
            : base(message) { }

        public DownloadBinaryException(string message, Exception inner)
            : base(message, inner) { }
    }

    public class NoInternetException : Exception
    {
        public NoInternetException() { }

        public NoInternetException(string message)
            : base(message) { }

        public NoInternetException(string message, Exception inner)
            : base(message, inner) { }
    }
}
