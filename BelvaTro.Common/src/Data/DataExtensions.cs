using System;

namespace BelvaTro.Common.Data
{
    /// <summary>
    /// Le letture di DataUtils come metodi di estensione sui valori di un reader (idr["col"].ReadString()).
    /// </summary>
    public static class DataExtensions
    {
        public static string ReadString(this object value)
        {
            return DataUtils.ReadString(value, nullAsEmptyString: true);
        }

        public static int ReadInt(this object value)
        {
            return DataUtils.ReadInt(value);
        }

        public static short ReadInt16(this object value)
        {
            return DataUtils.ReadInt16(value);
        }

        public static DateTime ReadDateTime(this object value)
        {
            return DataUtils.ReadDateTime(value);
        }
    }
}
