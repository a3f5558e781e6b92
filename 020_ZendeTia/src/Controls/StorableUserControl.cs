/*
 * Base user control that stores its layout as XML attributes. Save writes the type name, Width,
 * Height, Canvas.Top and Canvas.Left, while Load restores only Top and Left.
 */
using System;
using System.Windows.Controls;
using System.Xml;

namespace ZendeTia.Controls
{
    public class StorableUserControl : UserControl, IStorable
    {
        public  virtual bool Load(XmlElement currElement)
        {
            if(currElement == null)
                return false;

            // Double.Parse throws when an attribute is absent, because GetAttribute then returns
            // an empty string.
            Canvas.SetTop(this, Double.Parse(currElement.GetAttribute("Canvas.Top")));
            Canvas.SetLeft(this, Double.Parse(currElement.GetAttribute("Canvas.Left")));
            return true;
        }

        public virtual void Save(XmlElement currElement, XmlDocument doc)
        {
            if(currElement == null)
                throw  new ArgumentNullException();

            Type type = this.GetType();

            // The stored Name is the runtime type name, so a subclass records its own name.
            currElement.SetAttribute("Name", type.Name);
            currElement.SetAttribute("Width", this.Width.ToString());
            currElement.SetAttribute("Height", this.Height.ToString());
            currElement.SetAttribute("Canvas.Top", GetValue(Canvas.TopProperty).ToString());
            currElement.SetAttribute("Canvas.Left", GetValue(Canvas.LeftProperty).ToString());
        }

    }
}
