// Stand-in for the maker's LORVAVEX.PROCNASA.BusinessLayer.CLS_GeneralFunctions_BAL: EventLogWriteEntry writes an entry
// to the service's event log. Here (no Windows Event Log under Mono) the entry goes to the standard error stream, with
// its time and type, which mono-service keeps with the service's output.
using System;
using System.Diagnostics;

namespace LORVAVEX.PROCNASA.BusinessLayer
{
    public static class CLS_GeneralFunctions_BAL
    {
        public static void EventLogWriteEntry(string message, EventLogEntryType type)
        {
            Console.Error.WriteLine($"{DateTime.Now:s} [{type}] {message}");
        }
    }
}
