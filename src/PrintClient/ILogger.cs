/*
 * Logger contract: register or unregister ILoggable sources, log text, and expose everything
 * logged as LoggedItems.
 */
using System;
using System.Collections;

namespace PrintClient
{
    public interface ILogger
    {   
        ArrayList LoggedItems { get; }
        void logRegister(ILoggable obj);
        void logUnRegister(ILoggable obj);
        void logText(String txt);
    }
}
