/*
 * String converter that offers a fixed list of choices to a property editor when it is given
 * values, and plain free-text editing when it is given null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SLStreamCapture.PropertyGrid
{
    class PropertyTypeConverter : StringConverter
    {
        private string[] values = null;

        /// <summary>
        /// Copies the array, so later changes to the caller's array do not alter the offered list.
        /// </summary>
        public PropertyTypeConverter(string[] values)
        {
            if (values == null)
            {
                this.values = null;
            }
            else
            {
                this.values = new string[values.Length];
                values.CopyTo(this.values, 0);
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return values != null;
        }

        /// <summary>
        /// Exclusive whenever a list exists, so the editor limits the value to the listed entries
        /// instead of free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return values != null;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (values == null)
            {
                return null;
            }
            return new StandardValuesCollection(values);
        }
    }
}
