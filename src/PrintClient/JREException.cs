/*
 * Raised by JRE and LocalPrintServerProgram for Java runtime problems; constructors forward
 * message and cause to ApplicationException.
 */
using System;

namespace PrintClient
{
    public class JREException : ApplicationException
    {
        public JREException()
        {
        }

        public JREException(String message) : base(message)
       {
        }

        public JREException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
