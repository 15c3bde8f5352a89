/*
 * An ApplicationException subclass whose three constructors pass an optional message and inner
 * exception straight to the base class.
 */
using System;

namespace PrintClient
{
    public class LocalPrintServerException : ApplicationException
    {
        public LocalPrintServerException()
        {
        }

        public LocalPrintServerException(String message) : base(message)
        {
        }

        public LocalPrintServerException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
