using System;
using System.Globalization;

namespace BelvaTro.Common
{
    public static class DateUtils
    {
        /// <summary>
        /// Giorno dell'anno dato che cade nella stessa settimana (ISO) e nello stesso giorno della
        /// settimana della data corrente.
        /// </summary>
        public static DateTime FirstDateOfWeek(int anno, DateTime dataCorrente)
        {
            Calendar cal = CultureInfo.InvariantCulture.Calendar;
            DateTime giovedi = dataCorrente.AddDays(3 - ((int)dataCorrente.DayOfWeek + 6) % 7);
            int settimana = cal.GetWeekOfYear(giovedi, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            DateTime quattroGennaio = new DateTime(anno, 1, 4);
            DateTime lunedi = quattroGennaio.AddDays(-(((int)quattroGennaio.DayOfWeek + 6) % 7));
            return lunedi.AddDays((settimana - 1) * 7 + ((int)dataCorrente.DayOfWeek + 6) % 7).Date;
        }
    }
}
