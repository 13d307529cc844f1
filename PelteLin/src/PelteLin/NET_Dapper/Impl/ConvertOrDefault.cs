/*
 * Wraps Convert calls so that any exception, such as a format or overflow error, yields the
 * caller's default instead.
 */
using System;

namespace PelteLin.NET.Dapper.Impl
{
    public static class ConvertOrDefault
    {
        public static int ToInt32<T>(T val, int defaultValue)
        {
            try
            {
                // Example: Convert.ToInt32 turns "12" into 12, while "abc" throws and so returns
                // defaultValue.
                return Convert.ToInt32(val);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static double ToDouble<T>(T val, double defaultValue)
        {
            try
            {
                return Convert.ToDouble(val);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A null val for a value type To makes Convert.ChangeType throw, so defaultValue is
        /// returned.
        /// </summary>
        public static To ChangeType<From, To>(From val, To defaultValue)
        {
            try
            {
                return (To)Convert.ChangeType(val, typeof(To));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
