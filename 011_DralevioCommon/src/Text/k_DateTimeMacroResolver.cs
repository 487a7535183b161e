/*
 * Resolves date and time macros. The lowercased parameter picks a keyword value, and any other
 * parameter is used as a DateTime format string. Any exception, such as from a null parameter or
 * an invalid format, yields false with a null value.
 */
using System;

namespace Dralevio.Common.Text
{
	public class k_DateTimeMacroResolver : IStringMacroResolver
	{
        public bool IsGeneralizable
        {
            get { return false; }
        }

        public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
        {
            try
            {
                // Keywords match case-insensitively, but the default branch passes the original
                // parameter, so format specifiers keep their case ("MM" is month, "mm" is minute).
                switch (as_Parameter.ToLower())
                {
                case "now":
                    as_Value = DateTime.Now.ToString();
                    break;
                case "utcnow":
                    as_Value = DateTime.UtcNow.ToString();
                    break;
                // Year, month and day come from UTC, while now and time use local time, so near
                // midnight they can differ from the local date.
                case "year":
                    as_Value = DateTime.UtcNow.Year.ToString();
                    break;
                case "month":
                    as_Value = DateTime.UtcNow.Month.ToString();
                    break;
                case "day":
                    as_Value = DateTime.UtcNow.Day.ToString();
                    break;
                case "time":
                    as_Value = DateTime.Now.ToLongTimeString();
                    break;
                default:
                    as_Value = DateTime.Now.ToString (as_Parameter);
                    break;
                }

                return true;
           }
            catch
            {
                as_Value = null;
                return false;
            }
        }
	}
}
