/*
 * Pulls a calendar event out of an email's subject and body using regular expressions.
 * extract_event_details joins the subject with the body, after cutting off forwarded headers or
 * quoted replies, and asks extractStartDateTime for a start. If no start is found it returns null;
 * otherwise it works out an end and a location and fills an EventStruct. Both start and end go
 * through convertToDateTime, which rewrites the matched date and time text into a string
 * DateTime.Parse can read, then shifts the result forward relative to the sent date. A written
 * date is preferred, then a named day such as "Friday" or "tomorrow", then the sent date itself.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EventExtractorLib
{
    public class EventExtractor
    {
        /// <summary>
        /// The date comes from written text first, then the next matching weekday after the sent
        /// date, then the sent date. A start is returned only when a time is also found; otherwise
        /// DateTime.MinValue signals that there is no event.
        /// </summary>
        public DateTime extractStartDateTime(string source, DateTime emailSentDate)
        {
            // A sent date of 1 January 4501 is replaced with today's date before any relative day
            // is worked out.
            if (emailSentDate == new DateTime(4501, 1, 1))
            {
                emailSentDate = DateTime.Today;
            }
            Match dateMatch = extractDate(source);
            Match dayMatch = extractDay(source);
            if (!dateMatch.Success && dayMatch.Success)
            {
                // The weekday's date is turned back into text and matched again, so every branch
                // passes convertToDateTime the same kind of string. This relies on
                // DateTime.ToString output fitting the numeric pattern, as "3/14/2025 12:00:00 AM"
                // does under a month/day/year culture.
                dateMatch = extractDate(getDateOfNextWeekday(emailSentDate, convertToDayOfTheWeek(dayMatch.ToString(), emailSentDate)).ToString());
            }
            else if (!dateMatch.Success && !dayMatch.Success)
            {
                dateMatch = extractDate(emailSentDate.ToString());
            }
            Match timeMatch = extractTime(source);
            if (timeMatch.Success) {
                return convertToDateTime(dateMatch.ToString(), timeMatch.ToString(), source, emailSentDate);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The end time follows a dash, "until", "to" or "ends at". For example, "noon to 2"
        /// matches "to 2", which becomes 2:00pm on the start's day. When nothing matches, the empty
        /// time parses to midnight, which is not after the start, so the one-hour fallback applies.
        /// </summary>
        public DateTime extractEndDateTime(string source, DateTime start)
        {
            string endTime = "(-|until|to|ends?\\s*at)\\s*((((1[0-2]|[1-9]))\\s*((((:[0-5]\\d))(-?ish)?|\\s*o('|’)?\\s?clock)\\s*((a|p)(\\.?m\\.?))?|\\s*((a|p)\\.?m\\.?)|-?ish))|\\bnoon(ish)?\\b|\\bmidnight(ish)?\\b|(1[0-2]|[1-9]))\\b";
            Match endTimeMatch = Regex.Match(source, endTime, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // The date is taken from the start rendered as text, so the end is always placed on
            // the start's calendar day.
            DateTime end = convertToDateTime(extractDate(start.ToString()).ToString(), endTimeMatch.ToString(), source, start);
            if (end <= start)
            {
                end = start.AddHours(1);
            }
            return end;
        }

        /// <summary>
        /// A labelled line ("where:", "place:", "location:") wins, up to the end of that line.
        /// Otherwise the first preposition followed by capitalised words is used, such as " at
        /// Central Park". That pattern runs without IgnoreCase, so only capitalised words count. If
        /// neither matches, the failed Match yields "".
        /// </summary>
        public string extractLocation(string source)
        {
            string pattern = "(where:|place:|location:)[^\\r\\n]*";
            Match locationMatch = Regex.Match(source, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (!locationMatch.Success)
            {
                string prepositionPattern = "\\s+((i|I)n|(a|A)t|(n|N)ear|(b|B)ehind|(b|B)etween)(\\s*((\\d*)?(the|of|and|in)?\\s*([A-Z][\\w-&/'’]*\\s*\\d*)))+";
                locationMatch = Regex.Match(source, prepositionPattern, RegexOptions.Multiline);
            }
            return cleanLocationString(locationMatch.ToString());
        }
		
		private Match extractDay(string source)
        {
			 // The \b applies only to the weekday alternative. Matched text such as "day after
			 // tomorrow" is later lowercased and stripped of spaces before lookup.
			 string dayOfTheWeek = "\\b(Sun|Mon|Tues|Wednes|Thurs|Fri|Satur)day|day\\s*after\\s*tomorrow|tomorrow";
             Match dayMatch = Regex.Match(source, dayOfTheWeek, RegexOptions.Multiline | RegexOptions.IgnoreCase);
             return dayMatch;
        }
		
		private DateTime getDateOfNextWeekday(DateTime date, DayOfWeek day)
		{
            // DayOfWeek runs from Sunday = 0 to Saturday = 6. A same-day or earlier result gets 7
            // added, so the date is always 1 to 7 days ahead. For example, sent Friday (5) with
            // target Monday (1) gives -4, then 3 days.
            int daysToAdd =  day - date.DayOfWeek;
            if (daysToAdd < 1)
            {
                daysToAdd = daysToAdd + 7;
            }
            return date.AddDays(daysToAdd);
		}
		
		/// <summary>
		/// Any unrecognised text falls back to the reference date's own weekday, which
		/// getDateOfNextWeekday then turns into the same day one week later.
		/// </summary>
		private DayOfWeek convertToDayOfTheWeek(String dayString, DateTime referenceDate)
		{	
			dayString = dayString.ToLower();
            // Removing all whitespace turns "day after  tomorrow" into "dayaftertomorrow",
            // whatever the spacing.
            dayString = Regex.Replace(dayString, "\\s", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);

			switch(dayString){
				case "sunday": return DayOfWeek.Sunday;
				case "monday": return DayOfWeek.Monday;
				case "tuesday": return DayOfWeek.Tuesday;
				case "wednesday": return DayOfWeek.Wednesday;
				case "thursday": return DayOfWeek.Thursday;
				case "friday": return DayOfWeek.Friday;
				case "saturday": return DayOfWeek.Saturday;
                case "tomorrow": return referenceDate.AddDays(1).DayOfWeek;
                case "dayaftertomorrow": return referenceDate.AddDays(2).DayOfWeek;
			}
			return referenceDate.DayOfWeek;
		}


		
		
		/// <summary>
		/// Month-name dates are tried before numeric month/day(/year) dates. When neither matches,
		/// the failed Match is returned and its ToString gives "".
		/// </summary>
		private Match extractDate(string source)
        {
            // An abbreviated month must be followed by punctuation or whitespace. The day may
            // carry an ordinal suffix, and an optional year must start with 19 or 20.
            string monthNamePattern = "\\b(((Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sept?|Oct|Nov|Dec)[.?!,&\\s])|(J(anuary|u(ne|ly))|February|Ma(rch|y)|A(pril|ugust)|(((Sept|Nov|Dec)em)|Octo)ber))(\\s*[0-3]?\\d(th|rd|nd|st)?)((,| )\\s*(19|20)\\d\\d)?\\b";

            Match dateMatch = Regex.Match(source, monthNamePattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);

            if (!dateMatch.Success)
            {
                string numericPattern = "\\b(0?[1-9]|1[012])[/](0?[1-9]|[12][0-9]|3[01])([/](19|20)?\\d\\d)?\\b";
                dateMatch = Regex.Match(source, numericPattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }

            return dateMatch;
        }

        private Match extractTime(string source)
        {
            // Accepts forms like "7:30pm", "8 o'clock", "7ish", "noon", "at 7", or a bare hour
            // followed by a dash such as "7-" at the start of a range. A leading "at", "from" or
            // "around" stays in the match and is stripped in convertToDateTime.
            string time = "\\b(at|from|around)?\\s*(((1[0-2]|[1-9]))\\s*((((:[0-5]\\d))(-?ish)?|\\s*o('|’)?\\s?clock)\\s*((a|p)(\\.?m\\.?))?|\\s*((a|p)\\.?m\\.?)|-?ish))|\\bnoon(ish)?\\b|\\bmidnight(ish)?\\b|(at|from|around)\\s*(1[0-2]|[1-9]\\b)|\\b(1[0-2]|[2-9])-";
            Match timeMatch = Regex.Match(source, time, RegexOptions.Multiline | RegexOptions.IgnoreCase);

            return timeMatch;
        }

        /// <summary>
        /// Builds a "time date" string, parses it, and then adjusts the result against
        /// emailSentDate. A parse failure returns DateTime.MinValue, which extract_event_details
        /// treats as no event when it happens for the start.
        /// </summary>
        private DateTime convertToDateTime(string dateString, string timeString, string source, DateTime emailSentDate)
        {

            //Clean up date
            string setDate = dateString;
            // Removing "st" also cuts "August" to "Augu", which the next line restores. "5th"
            // becomes "5".
            setDate = Regex.Replace(setDate, "(th|rd|nd|st)", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setDate = Regex.Replace(setDate, "augu", "august", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // "september" is replaced before "sept"; in the other order "september" would become
            // "sepember".
            setDate = Regex.Replace(setDate, "september", "sep", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setDate = Regex.Replace(setDate, "sept", "sep", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            bool dateHasYear = hasYear(setDate);

            if (!dateHasYear)
            {
                // A date with no year takes the sent date's year. The rollover after parsing may
                // push it one year forward.
                setDate = setDate + ", " + emailSentDate.Year;
            }



            //clean up time
            string setTime = timeString;
            // Noon and midnight are rewritten before the word stripping on the following line,
            // which removes lead words like "from" or "ends".
            setTime = Regex.Replace(setTime, "noon(ish)?", "12:00pm", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setTime = Regex.Replace(setTime, "midnight(ish)?", "12:00am", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setTime = Regex.Replace(setTime, "ends?|at|to|from|until|around", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // Spaces, dots and dashes are removed, so "7:30 p.m." becomes "7:30pm" and "from 7 -"
            // becomes "7".
            setTime = Regex.Replace(setTime, "[ .\\-\\n\\r\\t]", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // "8o'clock" becomes "8:00" and "7ish" becomes "7:00".
            setTime = Regex.Replace(setTime, "o('|’)?clock|ish", ":00", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setTime = Regex.Replace(setTime, @"(a\.?m\.?)", "am", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            setTime = Regex.Replace(setTime, @"(p\.?m\.?)", "pm", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // A bare hour such as "7" becomes "7:00".
            if (Regex.IsMatch(setTime, "^\\d+$"))
            {
                setTime += ":00";
            }
            // With no am/pm, only hours 8 to 11 can be morning, and only when isAM finds no
            // evening words; every other hour gets pm. "9:00" becomes 9:00am, but 9:00pm if
            // "dinner" appears, while "3:00" always becomes 3:00pm.
            if (Regex.IsMatch(setTime, "^\\d?\\d:?\\d*:?\\d*$"))
            {
                if (Regex.IsMatch(setTime, "^(8|9|10|11):?\\d*:?\\d*$") && isAM(source))
                {
                    setTime += "am";
                }
                else
                {
                    setTime += "pm";
                }
            }

            DateTime dateTime;
            try
            {
                // Time comes first, as in "7:00pm Mar 5, 2025". Parsing uses the current culture.
                dateTime = DateTime.Parse(setTime + " " + setDate);
            }
            catch (FormatException)
            {
                dateTime = DateTime.MinValue;
            }

            // A yearless date still in the past rolls to next year. "Jan 5" in a mail sent Dec 20
            // becomes Jan 5 of the following year. A date on the sent day itself stays.
            if (!dateHasYear && dateTime != DateTime.MinValue && dateTime.Date < emailSentDate.Date)
            {
                dateTime = dateTime.AddYears(1);
            }
            // If no am/pm, noon or midnight was written and the guess still lands before the sent
            // date, the time is moved to the other half of the day. For example, 9:00am becomes 9:00pm.
            if (!Regex.IsMatch(timeString, "((a|p)\\.?m\\.?)|noon|midnight", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                && timeString != ""
                && dateTime != DateTime.MinValue
                && dateTime < emailSentDate)
            {
                dateTime = dateTime.AddHours(12);
            }

            return dateTime;
        }

        /// <summary>
        /// Any single occurrence of these words anywhere in the text, including "night" inside
        /// "midnight", makes the result false. RightToLeft only changes which occurrence is found,
        /// not whether one is.
        /// </summary>
        private bool isAM(string source)
        {
            bool am = true;
            string pmEvent = "dinner|evening|night|party";
            Match pmMatch = Regex.Match(source, pmEvent, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            if (pmMatch.Success)
            {
                am = false;
            }
            return am;
        }

        private string cleanLocationString(string source)
        {
            string cleaned = source;
            // The label becomes " at", so labelled and preposition results read alike. "Where:
            // Room 5" becomes " at Room 5" once runs of whitespace are collapsed.
            cleaned = Regex.Replace(cleaned, "place:|location:|where:", " at", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            cleaned = Regex.Replace(cleaned, "\\s+", " ", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return cleaned;
        }

        public bool isNextWeek(string source)
        {
            bool nextWeek = false;
            // True only when "next" directly precedes a weekday name, with optional whitespace
            // between them.
            string nextWeekReg = "next\\s*(Sun|Mon|Tues|Wednes|Thurs|Fri|Satur)day";
            Match nextWeekMatch = Regex.Match(source, nextWeekReg, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (nextWeekMatch.Success)
            {
                nextWeek = true;
            }
            return nextWeek;
        }

        public bool isWeekly(string source)
        {
            bool weekly = false;
            // A plural day name such as "Mondays" marks the event as weekly.
            string weeklyReg = "(Sun|Mon|Tues|Wednes|Thurs|Fri|Satur)days";
            Match weeklyMatch = Regex.Match(source, weeklyReg, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (weeklyMatch.Success)
            {
                weekly = true;
            }
            return weekly;
        }


        private bool hasYear(string dateSource)
        {
            bool hasYear = false;
            // These are the same date patterns as extractDate, but the year group is required. The
            // result decides whether convertToDateTime appends the sent year and applies the
            // next-year rollover.
            string yearPattern = "\\b(((Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sept?|Oct|Nov|Dec)[.?!,&\\s])|(J(anuary|u(ne|ly))|February|Ma(rch|y)|A(pril|ugust)|(((Sept|Nov|Dec)em)|Octo)ber))(\\s*[0-3]?\\d(th|rd|nd|st)?)((,| )\\s*(19|20)\\d\\d)\\b|\\b(0?[1-9]|1[012])[/](0?[1-9]|[12][0-9]|3[01])([/](19|20)?\\d\\d)\\b";
            Match yearMatch = Regex.Match(dateSource, yearPattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (yearMatch.Success)
            {
                hasYear = true;
            }
            return hasYear;
        }

        public EventStruct extract_event_details(String body, String subject, DateTime sentOn)
        {
            String sourceText;
            // Any "FW", "Fw" or "fw" in the subject selects forward handling instead of quote
            // removal.
            if ( subject.Contains("FW") || subject.Contains("Fw") || subject.Contains("fw") )
            {
                sourceText = subject + " " + remove_forwarded_message_header(body);
            }
            else {
                sourceText = subject + " " + remove_quoted_messages(body);
            }
            DateTime start = extractStartDateTime(sourceText, sentOn);
            if (start != DateTime.MinValue)
            {
                DateTime end = extractEndDateTime(sourceText, start);
                String location = extractLocation(sourceText);
                EventStruct foundEvent = new EventStruct();
                // eventBody keeps the full original body, not the trimmed text that was scanned.
                foundEvent.eventBody = body;
                foundEvent.eventEnd = end;
                foundEvent.eventLocation = location;
                foundEvent.eventStart = start;
                foundEvent.eventSubject = subject;
                return foundEvent;
            }
            return null;
        }
        // The purpose of this function is to remove the
        // Subject and From headers that are added to an email
        // when it is forwarded.
        public String remove_forwarded_message_header(String messageBody)
        {
            string pattern = "^Subject:";
            // RightToLeft finds the last line starting with "Subject:". Everything before that
            // line is dropped, and the Subject line itself is kept.
            Match m = Regex.Match(messageBody, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            if (m.Success)
            {
                return messageBody.Substring(m.Index, (messageBody.Length - m.Index));
            }
            return messageBody;
        }
        //Function to remove any quoted messages from the email body
        //This will make for more efficient extractions
        //Mutli-Lined as well
        public String remove_quoted_messages(String messageBody)
        {
            // Cuts at the first line that begins a "wrote:" quote, an "-Original Message-" line, a
            // "From:" line or an "On ... at ... wrote:" line. Everything from that line's start
            // onward is dropped.
            string pattern = "(^.*wrote:\\s+>)|(^.*-Original\\s+Message-.*)|(^From:)|(^\\s*On.*at.*wrote:\\s+$)";
            Match m = Regex.Match(messageBody, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);

            if (m.Success)
            {
                return messageBody.Substring(0, m.Index);
            }
            return messageBody;
        }
    }
    /// <summary>
    /// A plain data holder filled only by extract_event_details.
    /// </summary>
    public class EventStruct
    {
        public DateTime eventStart;
        public DateTime eventEnd;
        public string eventLocation;
        public string eventSubject;
        public string eventBody;
    }
}
