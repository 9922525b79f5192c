/*
 * Defines the exception for package errors, which only this assembly can create, carrying a
 * message, a wrapped inner exception under a fixed message, or both.
 */
using System;

namespace Solo.Butler.Exceptions
{
    /// <exclude />
    public sealed class ButlerPackageException : ApplicationException
    {
        internal ButlerPackageException(string message) : base(message)
        {
        }

        internal ButlerPackageException(Exception inner) : base("Butler package exception", inner)
        {
        }

        internal ButlerPackageException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
