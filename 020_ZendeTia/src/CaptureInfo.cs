using System;
using System.Windows;
using System.Xml;

namespace ZendeTia
{
    /// <summary>
    /// Settings of one remote capture: the alias shown to the user, the station's host and the
    /// capture's name on it ("Capture#N"). The queue names and message subjects follow from them:
    /// the station listens on the queue named after the capture, and this program gets the answers
    /// in its own queue "ZendeTia.&lt;host&gt;.&lt;capture name&gt;" on this machine.
    /// </summary>
    public class CaptureInfo : DependencyObject, IStorable
    {
        public static string s_captureNamePrefix = "Capture#";

        public static readonly DependencyProperty AliasProperty = DependencyProperty.Register(
            "Alias", typeof(string), typeof(CaptureInfo), new PropertyMetadata("", OnValueChanged));
        public static readonly DependencyProperty HostNameProperty = DependencyProperty.Register(
            "HostName", typeof(string), typeof(CaptureInfo), new PropertyMetadata("", OnValueChanged));
        public static readonly DependencyProperty CaptureNameProperty = DependencyProperty.Register(
            "CaptureName", typeof(string), typeof(CaptureInfo), new PropertyMetadata(s_captureNamePrefix + "1", OnValueChanged));

        // Copies of the property values, so that the communicator's worker threads can read them.
        // The setters keep them, and the change callback does so for bindings, which write the
        // properties without the setters.
        private string _alias = "";
        private string _hostName = "";
        private string _captureName = s_captureNamePrefix + "1";

        private static void OnValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            CaptureInfo info = (CaptureInfo)target;
            if (e.Property == AliasProperty)
                info._alias = (string)e.NewValue;
            else if (e.Property == HostNameProperty)
                info._hostName = (string)e.NewValue;
            else
                info._captureName = (string)e.NewValue;
        }

        public string Alias
        {
            get { return _alias; }
            set { _alias = value; SetValue(AliasProperty, value); }
        }

        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; SetValue(HostNameProperty, value); }
        }

        public string CaptureName
        {
            get { return _captureName; }
            set { _captureName = value; SetValue(CaptureNameProperty, value); }
        }

        /// <summary>This program's queue for the answers of this capture.</summary>
        public string QueueName
        {
            get { return "ZendeTia." + _hostName + "." + _captureName; }
        }

        /// <summary>The station's queue of this capture, on HostName.</summary>
        public string CaptureQueueName
        {
            get { return _captureName; }
        }

        public string SubjectAction
        {
            get { return "Action"; }
        }

        public string SubjectQuery
        {
            get { return "Query"; }
        }

        public string SubjectAnswer
        {
            get { return "Answer"; }
        }

        public void Copy(CaptureInfo captureInfo)
        {
            Alias = captureInfo.Alias;
            HostName = captureInfo.HostName;
            CaptureName = captureInfo.CaptureName;
        }

        public void SetDefault()
        {
            Alias = (string)AliasProperty.DefaultMetadata.DefaultValue;
            HostName = (string)HostNameProperty.DefaultMetadata.DefaultValue;
            CaptureName = (string)CaptureNameProperty.DefaultMetadata.DefaultValue;
        }

        /// <summary>
        /// Reads the attributes written by Save; an element that lacks one of them changes nothing.
        /// </summary>
        public bool Load(XmlElement currElement)
        {
            if (currElement == null || !currElement.HasAttribute("Alias") || !currElement.HasAttribute("HostName")
                || !currElement.GetAttribute("CaptureName").StartsWith(s_captureNamePrefix))
                return false;

            Alias = currElement.GetAttribute("Alias");
            HostName = currElement.GetAttribute("HostName");
            CaptureName = currElement.GetAttribute("CaptureName");
            return true;
        }

        public void Save(XmlElement currElement, XmlDocument doc)
        {
            if (currElement == null)
                throw new ArgumentNullException();

            currElement.SetAttribute("Alias", Alias);
            currElement.SetAttribute("HostName", HostName);
            currElement.SetAttribute("CaptureName", CaptureName);
        }
    }
}
