using System;
using System.Xml;

namespace ZendeTia
{
    /// <summary>
    /// An object that writes its state into an XML element of the layout file and reads it back.
    /// </summary>
    public interface IStorable
    {
        bool Load(XmlElement currElement);
        void Save(XmlElement currElement, XmlDocument doc);
    }
}
