/*
 * Reads a mail body from standard input and takes the subject and sent date as arguments. It
 * prints the start, end and location of any event found, then the next-week and weekly hints.
 */
using System;
using System.Globalization;
using System.Threading;
using EventExtractorLib;

// Usage: ExtractEvent "subject" "sent date" < body.txt
class Program
{
    static void Main(string[] args)
    {
        // The library reads dates as month/day/year.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        string body = Console.In.ReadToEnd();
        EventExtractor extractor = new EventExtractor();
        // args[1] is parsed under the en-US culture set above, so it is read month first.
        EventStruct found = extractor.extract_event_details(body, args[0], DateTime.Parse(args[1]));
        if (found == null)
        {
            Console.WriteLine("No event found.");
        }
        else
        {
            Console.WriteLine("Start:    " + found.eventStart);
            Console.WriteLine("End:      " + found.eventEnd);
            Console.WriteLine("Location: " + found.eventLocation);
        }
        // The hints look at the subject and body together, joined by a space.
        Console.WriteLine("Next week: " + extractor.isNextWeek(args[0] + " " + body));
        Console.WriteLine("Weekly:    " + extractor.isWeekly(args[0] + " " + body));
    }
}
