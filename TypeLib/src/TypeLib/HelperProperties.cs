using System;
using System.Reflection;

namespace TypeLib
{
    public static class HelperProperties
    {
        /// <summary>
        /// A new object of the same type with every public read-write property copied (shallow).
        /// </summary>
        public static T GetCopy<T>(T o)
        {
            var copy = (T)Activator.CreateInstance(o.GetType());
            foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(copy, p.GetValue(o));
            return copy;
        }
    }
}
