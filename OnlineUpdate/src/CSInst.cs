/*
 * Tells whether another process of the product is running: it reuses CInstWrapper.ProductProcesses
 * and skips the caller by process id. It also holds a settable caller id, whose enum has the
 * single value CONTROL.
 */
using System.Diagnostics;
using System.Linq;
using DotNETAllgemein;

namespace CSInst
{
    public static class Installation
    {
        //-------------------------------------------------------------
        //  True, solange ein anderer Prozess der Programme läuft; der eigene zählt nicht.
        //-------------------------------------------------------------
        public static bool LaeuftNochIrgendEtwas()
        {
            int self = Process.GetCurrentProcess().Id;
            return CInstWrapper.ProductProcesses().Any(p => p.Id != self);
        }
    }

    public static class Pfade
    {
        public enum CALLERID
        {
            CONTROL,
        }

        public static CALLERID ProcessID { get; set; }
    }
}
