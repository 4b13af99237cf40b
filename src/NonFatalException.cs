/*
 * Exception subclass that only passes its message through to the base Exception.
 */
using System;

public class NonFatalException : Exception
{
    public NonFatalException(string message)
      : base(message)
    {
    }
}
