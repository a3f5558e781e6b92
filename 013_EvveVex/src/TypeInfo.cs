using System;
using System.Reflection;

namespace EvveVex
{
    /// <summary>
    /// Describes a type that the factories create: Str is the type name (saved items are named
    /// "&lt;Str&gt; N"), Title and Icon come from the type's static TypeTitle and TypeIcon fields,
    /// and any other public field of a derived info is read from the type's static field of the
    /// same name (WindowTypeInfo.TypeFlags).
    /// </summary>
    public class TypeInfo : HashString
    {
        public Type Type;
        public TransString Title;
        public object Icon;

        public TypeInfo() { }

        public void SetType(Type type)
        {
            Type = type;
            Str = type.Name;
        }

        public void GetTypeInfo(Type type)
        {
            SetType(type);
            GetTypeInfo();
        }

        public virtual void GetTypeInfo()
        {
            if (Type == null) return;
            object value;
            if (GetStatic("TypeTitle", typeof(TransString), out value)) Title = (TransString)value;
            if (Title == null) Title = TransString.Untranslatable(Type.Name);
            if (GetStatic("TypeIcon", typeof(object), out value)) Icon = value;
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field.DeclaringType != typeof(TypeInfo) && GetStatic(field.Name, field.FieldType, out value))
                    field.SetValue(this, value);
        }

        bool GetStatic(string name, Type type, out object value)
        {
            value = null;
            var field = Type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field == null || !type.IsAssignableFrom(field.FieldType)) return false;
            value = field.GetValue(null);
            return value != null;
        }

        public object CreateInstance()
        {
            return Activator.CreateInstance(Type);
        }
    }
}
