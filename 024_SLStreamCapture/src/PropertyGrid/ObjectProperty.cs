/*
 * Describes one entry for a property grid: identifier, display name, value, type, description,
 * category, and read-only and visible flags. The constructor fixes all of them. Value is the only
 * member with a setter, so it is the one part an editor can change afterwards.
 */
using System;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Forms;
namespace SLStreamCapture.PropertyGrid
{
    class ObjectProperty
    {
        String _id;

        public String Id
        {
            get { return _id; }
        }

        String _name;

        public String Name
        {
            get { return _name; }
        }

        Object value;

        public Object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        EnumType enumType;

        public EnumType Type
        {
            get { return enumType; }
        }
        string description;

        public string Description
        {
            get { return description; }
        }

        string category;

        public string Category
        {
            get { return category; }
        }

        bool isReadOnly;

        public bool IsReadOnly
        {
            get { return isReadOnly; }
        }

        bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
        }

        /// <summary>
        /// Arguments are stored as given without checks, so nulls pass straight through to the
        /// getters.
        /// </summary>
        public ObjectProperty(string id, string name, object value, EnumType enumType, string description, string category, bool bReadOnly, bool bVisible)
        {
            _id = id;
            _name = name;
            this.value = value;
            this.enumType = enumType;
            this.isReadOnly = bReadOnly;
            this.isVisible = bVisible;
            this.category = category;
            this.description = description;
        }
    }
}
