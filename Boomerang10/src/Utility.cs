/*
 * Static helpers for the add-in. They locate or create its Outlook folders in the default store,
 * check a product key and a 14-day trial window, and send fire-and-forget analytics requests.
 * allow_run reads and, on first use, stores the FirstDateRun setting, which analytics_log later
 * turns into the user id. Any key check that fails shows a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Boomerang10
{
    public static class Utility
    {
        public static Outlook.Folder CreateBoomerangFolder()
        {
            Outlook.Folder rootFolder = Globals.ThisAddIn.Application.Session.DefaultStore.GetRootFolder()
            as Outlook.Folder;
            Outlook.Folders subFolders = rootFolder.Folders;
            try
            {
                // Type.Missing gives the new folder the default item type of its parent. On
                // failure the user is told and null is returned.
                return subFolders.Add("Boomerang", Type.Missing) as Outlook.Folder;
            }
            catch
            {
                MessageBox.Show("Could not add Boomerang storage folder. Please contact support!",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
 
        }

        public static Outlook.Folder GetBoomerangFolder()
        {
            try
            {
                Outlook.Folder rootFolder = Globals.ThisAddIn.Application.Session.DefaultStore.GetRootFolder()
                as Outlook.Folder;
                // Any failure in this lookup, including a missing folder, falls through to
                // creating the folder.
                return rootFolder.Folders["Boomerang"] as Outlook.Folder;
            }
            catch (Exception)
            {
                try
                {
                    // CreateBoomerangFolder catches its own errors and returns null, so this inner
                    // catch only guards anything it lets escape.
                    return CreateBoomerangFolder();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static Outlook.Folder GetReturnFolder()
        {
            // An empty entry ID means no return folder was ever chosen, so the Inbox under the
            // default store's root is used.
            if (Boomerang10.Properties.Settings.Default.ReturnFolderEID == "")
            {
                try
                {
                    Outlook.Folder rootFolder = Globals.ThisAddIn.Application.Session.DefaultStore.GetRootFolder()
                    as Outlook.Folder;
                    return rootFolder.Folders["Inbox"] as Outlook.Folder;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                try
                {
                    string returnFolderEID = Boomerang10.Properties.Settings.Default.ReturnFolderEID;
                    string returnFolderSID = Boomerang10.Properties.Settings.Default.ReturnFolderSID;
                    // The folder is resolved from both the stored entry ID and the stored store
                    // ID. A null result warns the user but is still returned, while an exception
                    // returns null silently.
                    Outlook.Folder returnFolder = Globals.ThisAddIn.Application.Session.GetFolderFromID(returnFolderEID, returnFolderSID) as Outlook.Folder;
                    if (returnFolder == null)
                    {
                        MessageBox.Show("The folder you chose for Boomerang to return messages is missing.\n" +
                            "Please choose another folder in the Boomerang Settings.");
                    }
                    return returnFolder;
                }
                catch
                {
                    return null;
                }
            }

        }
 
        public static bool test_key(string key)
        {
            // Dashes are only separators, so a key such as "ABCD-EFGH-IJKL-MNOP" is compared as 16
            // plain characters. Fewer than four characters after removing dashes makes Substring
            // throw.
            key = key.Replace("-", "");
            string start = key.Substring(0, 4);
            string testKey = start.Substring(0, 4);
            // The first four characters seed the key. Each later character is derived from the
            // fourth seed character, the last three characters built so far and the current
            // length, until there are 16.
            while (testKey.Length < 16)
            {
                int temp = 0;
                temp = 2 * Convert.ToInt16(start.ToCharArray()[3]);
                temp += 63 * Convert.ToInt16(testKey.ToCharArray()[testKey.Length - 2]);
                temp = temp + 9 * Convert.ToInt16(testKey.ToCharArray()[testKey.Length - 3]) - 7;
                temp += 32 * Convert.ToInt16(testKey.ToCharArray()[testKey.Length - 4]);
                temp = temp + testKey.Length + 31;
                // The sum is always positive, so temp % 25 is 0 to 24, and adding 65 makes every
                // generated character an uppercase letter from 'A' to 'Y'.
                temp = temp % 25 + 65;
                testKey = testKey + Convert.ToChar(temp);
            }

            // The comparison is exact and case-sensitive, so lowercase input fails.
            if (key == testKey)
            {
                return true;
            }
            else
            {
                MessageBox.Show("The product key you entered is invalid.\n\n" +
                    "We're sorry, we hate this kind of crap too.\n\n" +
                    "Please try entering it again on the Settings panel, then restart Outlook.  If that doesn't work, " +
                    "please send us an email at support@snoozeware.example and we'll get right on it.");
 
                return false;
            }
            
        }

        // used to log debug statements
        public static void logLine(string line)
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string logFilePath = desktop + "\\boomeranglog.txt";
            // The file is opened in append mode and closed on every call, so each line is flushed
            // immediately.
            StreamWriter sw = new StreamWriter(logFilePath, true);
            sw.WriteLine(line);
            sw.Close();
        }

        public static bool allow_run()
        {
            // firstDateRun is the first time the program was fired up
            DateTime firstDateRun = (DateTime)Boomerang10.Properties.Settings.Default["FirstDateRun"];

            // if firstDateRun is 01/01/0001 00:00:00, then it has never been set
            if (firstDateRun.Year < 2010)
            {
                // mark it sets
                firstDateRun = DateTime.Now;
                // Year 1 is the default value of an unset DateTime, so any year before 2010 counts
                // as a first run. The date is saved at once so later runs measure from it.
                Boomerang10.Properties.Settings.Default["FirstDateRun"] = DateTime.Now;
                Boomerang10.Properties.Settings.Default.Save();

                // log it with webstats
                log_installed();
            }

            // if there's a ProductKey, then you can run indefinitely
            string key = Boomerang10.Properties.Settings.Default["ProductKey"] as string;
            // Short-circuiting means test_key, with its error dialog, runs only when a non-empty
            // key is stored.
            bool valid = key != null && key != "" && test_key(key);

            // allow running while now is within 2 weeks of the firstDateRun
            bool withinLimit = DateTime.Now.AddDays(-14) < firstDateRun && DateTime.Now.AddDays(14) > firstDateRun;

            // For example, a first run on day 0 allows running through day 13 and refuses from day
            // 15 onward. A stored date more than 14 days in the future also fails the window
            // check.
            if (valid || withinLimit)
            {
                return true;
            }
            // if both fail.. then they're not allowed

            // log it with webstats
            log_expired();
            // An expiry event is sent on every refused call, not just the first one.
            return false;
        }

        public static void log_msg_boomeranged()
        {
            // Each log_ helper passes one query fragment, which analytics_log appends after the
            // uid parameter.
            analytics_log("ua=b");
        }

        public static void log_msg_random()
        {
            analytics_log("ua=r");
        }

        public static void log_installed()
        {
            analytics_log("ua=i");
        }

        public static void log_expired()
        {
            analytics_log("ua=t");
        }

        public static void log_purchased(string productKey)
        {
            analytics_log("ua=p&key=" + productKey);
        }

        public static void analytics_log(string useraction)
        {
            // send analytics, uid is the person's unique id, and action is ua (user action)
            string loggingRequest = "http://www.snoozeware.example/boomerang/analytics/analytics.php?uid=";
            // The saved first-run time, converted with ToFileTime, serves as the uid, so it stays
            // the same across runs.
            loggingRequest += ((DateTime)Boomerang10.Properties.Settings.Default["FirstDateRun"])
                .ToFileTime().ToString();
            loggingRequest += "&" + useraction;

            // use a threadpool to queue the requests and just go processing other stuff
            ThreadPool.QueueUserWorkItem(new WaitCallback(transmit_request), loggingRequest);
        }




        // because this is being called in a thread, it's necessary to have it take a genericized object 
        // and typecast to string when it's retrieved, blah.
        public static void transmit_request(object state)
        {
            try
            {
                string url = (string)state;
                // A plain GET is sent. The response is closed straight away only to free the
                // connection, since its content is not read.
                WebRequest req = System.Net.HttpWebRequest.Create(url);
                WebResponse res = req.GetResponse();
                res.Close(); 
            }
            catch (Exception)
            {
                // oh well.. if we couldn't log with analytics, at least the user doesnt know ^_^
            }
        }

        public static void tell_a_friend()
        {
            // The message is only displayed and not sent, so the user can pick recipients and edit
            // it. Display(false) does not block Outlook.
            Outlook.MailItem mailItem = 
                Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem) as Outlook.MailItem;
            mailItem.Subject = "Defeat Email Overload with Boomerang!";
            mailItem.HTMLBody = "<p>I've been using <a href=\"http://www.snoozeware.example/boomerang\">Boomerang</a>, a snooze button for email, to help me remember to" +
                " follow up on important messages and keep my Inbox clean. ";
            mailItem.HTMLBody += "I think you would like it. It's free to try, and the link below will give you a discount if you decide to buy it. </p>";
            mailItem.HTMLBody += "<p>Click <a href=\"http://www.snoozeware.example/boomerang/refer\">here</a> to try Boomerang!\n";
            mailItem.Display(false);
        }
    }
}
