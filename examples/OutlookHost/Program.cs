using System;
using System.Threading;
using Boomerang10;
using Outlook = Microsoft.Office.Interop.Outlook;

// Plays Outlook's part: loads the add-in with the Outlook stand-in and starts it.
class Program
{
    static void Main()
    {
        Outlook.Application outlook = new Outlook.Application();
        new ThisAddIn(outlook).ThisAddIn_Startup(outlook, EventArgs.Empty);
        try
        {
            Outlook.Folder folder = outlook.Session.DefaultStore.GetRootFolder().Folders["Boomerang"];
            Console.WriteLine("The add-in ran: the \"" + folder.Name + "\" folder stands in the store's root.");
        }
        catch (Exception)
        {
            Console.WriteLine("The add-in did not run: no \"Boomerang\" folder.");
        }
        // Outlook keeps running; a moment lets the add-in's analytics request go out.
        Thread.Sleep(2000);
    }
}
