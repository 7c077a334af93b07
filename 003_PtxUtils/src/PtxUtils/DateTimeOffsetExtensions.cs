using System;
using System.Globalization;

namespace PtxUtils
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Mono fails on many serialisation forms on Linux such as: 2017-07-14T23:00:47.3872114-07:00
        /// No matter what culture it's supposed to fail on I think because negative time zones.
        /// NOTE: No checking atm, this is only intended for internal use when reading back previously serialised data. Also killed DateTime.Kind and capital Z etc.
        /// </summary>
        public static DateTimeOffset FallBackParse(string dateTime)
        {
            // 2017-07-15T16:29:14.78848-07:00

            try
            {
                var dateAndTime = dateTime.Split('T');
                var rawDate = dateAndTime[0];
                var rawTime = dateAndTime[1];

                var rawDateParts = rawDate.Split('-');

                // Any '-' in the time part can only come from the offset, so it marks a negative
                // zone.
                var hasLegacyTimeZone = rawTime.Contains("-");
                var timeAndZoneParts = rawTime.Split(new char[]{'+', '-'}, StringSplitOptions.RemoveEmptyEntries);

                var timeParts = timeAndZoneParts[0].Split(new []{':'});
                
                // Splitting on '+' or '-' removes the sign, so it is restored below for negative
                // zones, on the hours and the minutes alike.
                var timeZoneParts = timeAndZoneParts[1].Split(new []{':'});
                if (hasLegacyTimeZone)
                {
                    timeZoneParts[0] = '-' + timeZoneParts[0];
                    timeZoneParts[1] = '-' + timeZoneParts[1];
                }

                var utcOffset = new TimeSpan( Int32.Parse(timeZoneParts[0]), Int32.Parse(timeZoneParts[1]), 0);

                var seconds = double.Parse(timeParts[2], CultureInfo.InvariantCulture); 
                int wholeSeconds  = (int)seconds;
                // Only milliseconds survive: 14.78848 gives 14 seconds and 788 ms.
                int fractionSeconds = (int)((seconds - wholeSeconds) * 1000);

                return new DateTimeOffset(Int32.Parse(rawDateParts[0]), Int32.Parse(rawDateParts[1]), Int32.Parse(rawDateParts[2]),
                                          Int32.Parse(timeParts[0]), Int32.Parse(timeParts[1]), wholeSeconds, fractionSeconds,
                                          utcOffset);
            }
            catch
            {
                return new DateTimeOffset();
            }
        }
    }
}
