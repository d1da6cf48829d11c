/*
 * Converts DateTime values to and from millisecond counts since the Unix epoch, shifting them by a
 * whole-hour time zone offset. The JSON converter takes the offset from its constructor, either
 * directly or looked up in the session store by session id. The static helpers take the offset per
 * call or apply none. Writing adds the offset before measuring from the epoch and reading
 * subtracts it afterward, so a value written and read with one offset returns to its start up to
 * millisecond rounding.
 */
using System;
using Newtonsoft.Json;

namespace Miratix.Kernel.Serialization
{
    public class JavascriptDateConverter : JsonConverter
    {
        /// <summary>
        /// Epoch base for every conversion. Its Kind is Unspecified, so these methods treat it as
        /// neither UTC nor local.
        /// </summary>
        static DateTime startDate = new DateTime(1970, 1, 1);
        /// <summary>
        /// Hours, applied with AddHours. For example, an offset of 3 turns two hours past the epoch
        /// into 05:00, written as 18,000,000 ms.
        /// </summary>
        int TimezoneOffset = 0;
        public JavascriptDateConverter(int timezoneOffset)
        {
            this.TimezoneOffset = timezoneOffset;
        }
        public JavascriptDateConverter(Guid sessionID)
        {
            Miratix.Kernel.Security.SessionInfo sessionInfo = Server.Sessions[sessionID];
            this.TimezoneOffset = sessionInfo.TimezoneOffset;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(DateTime).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DateTime date = (DateTime)value;
            // The comparison is false only for DateTime.MinValue, which keeps its value instead of
            // being shifted below the DateTime range by a negative offset.
            if (date > new DateTime(1, 1, 1))
                date = date.AddHours(TimezoneOffset);
            TimeSpan ts = date.Subtract(startDate);
            // Convert.ToInt64 rounds the fractional milliseconds to the nearest whole number.
            serializer.Serialize(writer, Convert.ToInt64(ts.TotalMilliseconds));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            double milliseconds = 0;
            // A null or empty token reads as zero, meaning the epoch itself, which the check below
            // still shifts by the offset.
            if (reader.Value != null && reader.Value.ToString() != string.Empty)
                milliseconds = System.Convert.ToDouble(reader.Value);
            TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
            DateTime date = startDate.Add(ts);
            if (date > new DateTime(1, 1, 1))
                date = date.AddHours(TimezoneOffset * -1);
            return date;
        }

        public static DateTime GetDate(Int64 milliseconds)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(System.Convert.ToDouble(milliseconds));
            return startDate.Add(ts);
        }
        public static DateTime GetDate(Int64 milliseconds, int timezoneOffset)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(System.Convert.ToDouble(milliseconds));
            // Subtracts the offset, as the session overload below does.
            return startDate.Add(ts).AddHours(timezoneOffset * -1);
        }
        public static DateTime GetDate(Int64 milliseconds, Guid sessionID)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(System.Convert.ToDouble(milliseconds));
            Security.SessionInfo sessionInfo = Server.Sessions[sessionID];
            DateTime date = startDate.Add(ts);
            if (date > new DateTime(1, 1, 1))
                date = date.AddHours(sessionInfo.TimezoneOffset * -1);
            return date;
        }

        public static Int64 GetMilliseconds(DateTime date, Guid sessionID)
        {
            Security.SessionInfo sessionInfo = Server.Sessions[sessionID];
            // As in WriteJson, MinValue is left unshifted so an empty date keeps its value.
            if (date > new DateTime(1, 1, 1))
                date = date.AddHours(sessionInfo.TimezoneOffset);
            TimeSpan ts = date.Subtract(startDate);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }
        public static Int64 GetMilliseconds(DateTime date, int timezoneOffset)
        {
            if (date > new DateTime(1, 1, 1))
                date = date.AddHours(timezoneOffset);
            TimeSpan ts = date.Subtract(startDate);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }
        /// <summary>
        /// Applies no offset and no MinValue check, so DateTime.MinValue becomes a large negative
        /// count.
        /// </summary>
        public static Int64 GetMilliseconds(DateTime date)
        {
            TimeSpan ts = date.Subtract(startDate);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }
        public static DateTime Parse(object date)
        {
            // Only Int64 and int are taken as milliseconds, with no offset applied. Any other
            // boxed type must be a DateTime or the cast throws, and a null argument throws at
            // GetType.
            if (date.GetType() == typeof(Int64) || date.GetType() == typeof(int))
                return JavascriptDateConverter.GetDate(Convert.ToInt64(date));
            else
                return (DateTime)date;
        }
    }
}
