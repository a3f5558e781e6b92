/*
 * Converts values of T to and from strings using T's own public static TryParse(string, out T),
 * looked up once by reflection. If T has no such method, or the call throws or fails, FromString
 * returns false with default(T). The object-based methods cast and delegate to the typed ones.
 */
using System;
using System.Reflection;

namespace EvveVex
{
    /// <summary>
    /// 指定された型のValueServiceをTryParseメソッドで作る
    /// </summary>
    public class ReflectionValueService<T> : IValueService<T>, IValueService
    {
        public ReflectionValueService()
        {
            try
            {
                TryParse = typeof(T).GetMethod("TryParse", BindingFlags.Static | BindingFlags.Public, null, Params, null);
            }
            catch { }
        }
        MethodInfo TryParse;
        /// <summary>
        /// Static per closed type T, so it is built before the constructor's lookup uses it.
        /// </summary>
        private static Type[] Params = { typeof(string), typeof(T).MakeByRefType() };



        public string ToString(T value)
        {
            return value.ToString();
        }

        public bool FromString(string value, out T result)
        {
            result = default(T);
            if (TryParse == null)
                return false;
            try
            {
                object[] objs = { value, null };
                // Reflection writes the out value back into objs[1]. For example, T int with "42"
                // yields 42 and true.
                if ((bool)TryParse.Invoke(null, objs))
                {
                    result = (T)objs[1];
                    return true;
                }
            }
            catch { }
            return false;
        }

        public string ListSeparator()
        {
            return null;
        }

        public string ObjToString(object value)
        {
            return ToString((T)value);
        }

        public bool ObjFromString(string value, out object result)
        {
            T r;
            bool b = FromString(value, out r);
            result = r;
            return b;
        }
    }
}
