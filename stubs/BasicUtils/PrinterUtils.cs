// Stand-in for the maker's BasicUtils library, which is not available: only the members this
// project calls, written from what its callers expect.
using System.Drawing.Printing;

namespace BasicUtils
{
    public static class PrinterUtils
    {
        /// <summary>
        /// True when the system knows a printer of that name.
        /// </summary>
        public static bool verifyPrinterName(string printerName)
        {
            if (printerName == null) return false;
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                if (name == printerName) return true;
            }
            return false;
        }
    }
}
