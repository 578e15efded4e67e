/*
 * Exception for database import errors, carrying a message and optionally an inner exception.
 */
using System;

public class ImportDBException : ApplicationException
{
    public ImportDBException(string astrMessage) : base(astrMessage) { }

    public ImportDBException(string astrMessage, Exception ainnerException)
                : base(astrMessage, ainnerException) { }
}
