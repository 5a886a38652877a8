/*
 * xUnit tests for EventExtractor's start, end, location and recurrence parsing. Relative phrases
 * are resolved against one fixed sent time. xUnit makes a new instance for each test, so the
 * constructor and Dispose set en-US around every test and then put the old culture back.
 */
using System;
using System.Globalization;
using System.Threading;
using EventExtractorLib;
using Xunit;

// The library reads dates back from DateTime.ToString(), so it expects month/day/year.
public class EventExtractorTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the culture before the
    /// constructor replaces it.
    /// </summary>
    readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
    readonly EventExtractor extractor = new EventExtractor();
    static readonly DateTime sent = new DateTime(2026, 12, 9, 10, 0, 0); // a Wednesday

    public EventExtractorTests()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
    }

    [Fact]
    public void ExtractsStartEndAndLocation()
    {
        // Friday is two days after the Wednesday sent date, and a bare 3 is expected as 15:00.
        // With no end given, the end is one hour later. The location keeps its leading space and
        // its own "in".
        EventStruct found = extractor.extract_event_details("Can we meet Friday at 3 in Room 4B?", "Sync", sent);
        Assert.Equal(new DateTime(2026, 12, 11, 15, 0, 0), found.eventStart);
        Assert.Equal(new DateTime(2026, 12, 11, 16, 0, 0), found.eventEnd);
        Assert.Equal(" in Room 4B", found.eventLocation);
        Assert.Equal("Sync", found.eventSubject);
        // Text with no day or time gives null, not an event.
        Assert.Null(extractor.extract_event_details("Thanks for the notes.", "Sync", sent));
    }

    [Fact]
    public void ReadsForwardedMailWithoutItsOldText()
    {
        string body = "Sounds good, Monday at 4 then.\nFrom: Bob\nSubject: Dinner\nDinner on Thursday at 7.";
        // With a "Fwd:" subject, the expected start comes from the text after the From:/Subject:
        // lines (Thursday at 7, so 19:00 the next day), not from "Monday at 4" above them.
        Assert.Equal(new DateTime(2026, 12, 10, 19, 0, 0), extractor.extract_event_details(body, "Fwd: Dinner", sent).eventStart);
    }

    [Theory]
    [InlineData("On Tue, Dec 8, 2026 at 9:00 AM, Bob wrote:\n> Can we meet Monday at 4?")]
    [InlineData("-----Original Message-----\nCan we meet Monday at 4?")]
    public void ReadsReplyWithoutQuotedText(string quoted)
    {
        EventStruct found = extractor.extract_event_details("Thursday at 2 works.\n\n" + quoted, "Re: Meeting", sent);
        // Both quoted forms hold "Monday at 4". Expecting Thursday at 14:00 means that everything
        // from the "wrote:" line or the Original Message divider onward is skipped.
        Assert.Equal(new DateTime(2026, 12, 10, 14, 0, 0), found.eventStart);
    }

    [Theory]
    [InlineData("tomorrow at 3", "12/10/2026 15:00")]
    [InlineData("the day after tomorrow at 3", "12/11/2026 15:00")]
    [InlineData("Monday at 3", "12/14/2026 15:00")]
    [InlineData("August 21st at 3", "8/21/2027 15:00")]
    [InlineData("September 3rd at 3", "9/3/2027 15:00")]
    [InlineData("12/24/2027 at 3", "12/24/2027 15:00")]
    [InlineData("12/24 at 3", "12/24/2026 15:00")]
    [InlineData("Friday at noon", "12/11/2026 12:00")]
    [InlineData("Friday at 9", "12/11/2026 09:00")]
    [InlineData("Dinner Friday at 9", "12/11/2026 21:00")]
    [InlineData("Party Friday at 9", "12/11/2026 21:00")]
    public void StartRules(string text, string expected)
    {
        // Expected strings are parsed month first under the en-US culture. In these cases a
        // yearless month and day before the sent date moves to the next year, a bare 3 becomes
        // afternoon, and a bare 9 stays at 09:00 unless the text says dinner or party.
        Assert.Equal(DateTime.Parse(expected), extractor.extractStartDateTime(text, sent));
    }

    [Fact]
    public void YearlessDateBeforeSentDateRollsIntoNextYear()
    {
        // A January date with a late-December sent date lands in the next year. A date in March,
        // before the December sent date, does too. The sent day itself stays in its year, with 9
        // read as 21:00.
        Assert.Equal(new DateTime(2027, 1, 5, 13, 0, 0), extractor.extractStartDateTime("Lunch on Jan 5 at 1", new DateTime(2026, 12, 20, 10, 0, 0)));
        Assert.Equal(new DateTime(2027, 3, 5, 12, 0, 0), extractor.extractStartDateTime("Lunch on March 5th at noon", sent));
        Assert.Equal(new DateTime(2026, 12, 9, 21, 0, 0), extractor.extractStartDateTime("Call on Dec 9 at 9", sent));
    }

    [Fact]
    public void NoonAndMidnightKeepTheirHalfOfTheDay()
    {
        // The sent time is afternoon, yet noon must stay at 12:00 and midnight at 00:00 on that
        // same day, not move forward.
        DateTime afternoon = new DateTime(2026, 12, 9, 14, 0, 0);
        Assert.Equal(new DateTime(2026, 12, 9, 12, 0, 0), extractor.extractStartDateTime("Lunch at noon", afternoon));
        Assert.Equal(new DateTime(2026, 12, 9, 0, 0, 0), extractor.extractStartDateTime("Deploy at midnight", afternoon));
    }

    [Fact]
    public void EndRules()
    {
        DateTime start = new DateTime(2026, 12, 11, 14, 0, 0);
        // The end comes from an explicit "until" time, from the second number of a range taking
        // the range's pm (8-11pm gives 23:00), or from "ends at". When none of these is present,
        // the end is one hour after the start.
        Assert.Equal(new DateTime(2026, 12, 11, 16, 30, 0), extractor.extractEndDateTime("Friday at 2 until 4:30pm", start));
        Assert.Equal(new DateTime(2026, 12, 11, 23, 0, 0), extractor.extractEndDateTime("Friday 8-11pm", start));
        Assert.Equal(new DateTime(2026, 12, 11, 17, 0, 0), extractor.extractEndDateTime("Friday at 2, ends at 5", start));
        Assert.Equal(start.AddHours(1), extractor.extractEndDateTime("Friday at 2", start));
    }

    [Fact]
    public void LocationRules()
    {
        // A "Where:" or "Location:" label is expected as " at " plus the rest of that line only.
        // An "in" phrase keeps its own word.
        Assert.Equal(" at Cafe Nero", extractor.extractLocation("Lunch Friday.\nWhere: Cafe Nero\nBring notes."));
        Assert.Equal(" at Hall 2", extractor.extractLocation("Location: Hall 2"));
        Assert.Equal(" in Room 4B", extractor.extractLocation("Meet Friday at 3 in Room 4B"));
    }

    [Fact]
    public void RecurrenceHints()
    {
        // Only "next" before the day name counts as next week, and only a plural day name counts
        // as weekly.
        Assert.True(extractor.isNextWeek("See you next Friday"));
        Assert.False(extractor.isNextWeek("See you Friday"));
        Assert.True(extractor.isWeekly("Yoga on Tuesdays at 6"));
        Assert.False(extractor.isWeekly("Yoga on Tuesday at 6"));
    }
}
