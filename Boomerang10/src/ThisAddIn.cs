/*
 * Outlook builds this class with its Application and then calls Startup. Startup makes the
 * Boomerang storage folder only when allow_run agrees.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Boomerang10
{
    // The class Outlook loads: it is handed Outlook's Application and then started.
    public class ThisAddIn
    {
        public Outlook.Application Application;

        public ThisAddIn(Outlook.Application application)
        {
            Application = application;
            // Each new ThisAddIn replaces the one held in Globals.
            Globals.ThisAddIn = this;
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            if (Utility.allow_run())
            {
                Utility.GetBoomerangFolder();
            }
        }
    }

    public static class Globals
    {
        public static ThisAddIn ThisAddIn;
    }
}
