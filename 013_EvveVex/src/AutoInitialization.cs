/*
 * Fills null instance fields that carry AutoInitAttribute with a new instance of each field's
 * declared type, searching the object's runtime type and every base type. InitializeFields returns
 * the name and value of every marked field, whether it was already set or just created, and
 * AutoClass calls it from its own constructor.
 */
using System;
using System.Collections.Generic;

namespace EvveVex
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)] public class AutoInitAttribute : Attribute { }
    public static class AutoInitialization
    {
        public struct FieldEntry
        {
            public String Name;
            public Object Value;
        }
        public static List<FieldEntry> InitializeFields(Object obj)
        {
            var list = new List<FieldEntry>();
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // The attribute is looked up on the field itself, so inherited fields are
                // found by walking each base type in turn.
                var attr = field.GetCustomAttributes(typeof(AutoInitAttribute), false);
                if (attr.Length == 0) continue;
                var value = field.GetValue(obj);
                if (value == null)
                {
                    // Only reference-type fields can be null here, and this call needs the field's
                    // type to have a public parameterless constructor.
                    value = Activator.CreateInstance(field.FieldType);
                    field.SetValue(obj, value);
                }
                list.Add(new FieldEntry() { Name = field.Name, Value = value });
            }
            return list;
        }
    }
    public class AutoClass
    {
        public AutoClass() { AutoInitialization.InitializeFields(this); }
    }
}
