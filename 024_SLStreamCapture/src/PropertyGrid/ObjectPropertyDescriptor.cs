/*
 * Exposes one ObjectProperty to a WinForms PropertyGrid as a string property of ObjectClass. Every
 * value read or written goes straight to the wrapped property, whatever component the grid passes,
 * and name, description, category, read-only state and visibility come from it too.
 */
using System;
using System.ComponentModel;

namespace SLStreamCapture.PropertyGrid
{
    /// <summary>
    /// Shows one ObjectProperty in a property grid: its name, value, description and category,
    /// read-only and hidden as the property says; an enumerated property offers its value names.
    /// </summary>
    class ObjectPropertyDescriptor : PropertyDescriptor
    {
        ObjectProperty property;

        public ObjectPropertyDescriptor(ObjectProperty property, Attribute[] attrs)
            : base(property.Name, attrs)
        {
            this.property = property;
        }

        public override Type ComponentType
        {
            get { return typeof(ObjectClass); }
        }

        public override bool IsReadOnly
        {
            get { return property.IsReadOnly; }
        }

        public override bool IsBrowsable
        {
            get { return property.IsVisible; }
        }

        public override Type PropertyType
        {
            get { return typeof(string); }
        }

        public override string Description
        {
            get { return property.Description; }
        }

        public override string Category
        {
            get { return property.Category; }
        }

        public override string DisplayName
        {
            get { return property.Name; }
        }

        /// <summary>
        /// A property with a Type gets a new PropertyTypeConverter built from that type's text
        /// array on each read; others keep the base converter.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (property.Type != null)
                {
                    return new PropertyTypeConverter(property.Type.GetTextArray());
                }
                return base.Converter;
            }
        }

        /// <summary>
        /// No reset: the grid's Reset command stays disabled and ResetValue does nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return property.Value;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            property.Value = value;
        }

        /// <summary>
        /// False means the grid never shows the value in bold as changed from a default.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
