/*
 * Holds a named input device with an info string and an observable list of its programs, whose
 * additions and removals raise change notifications.
 */
using System.Windows;
using SLGraphClient;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using RemultiplexerSimpleNS.Properties;
using System.Windows.Controls;

namespace RemultiplexerSimpleNS
{
    public class InputDevice
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _info;
        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }
        /// <summary>
        /// Starts as an empty collection, so Programs is non-null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<InputProgram> _programs = new ObservableCollection<InputProgram>();
        public ObservableCollection<InputProgram> Programs
        {
            get { return _programs; }
            set { _programs = value; }
        }

        public InputDevice(string name)
        {
            _name = name;
        }
        /// <summary>
        /// Takes the name and the brief info from the client device; Programs starts empty.
        /// </summary>
        public InputDevice(SLGInputDevice inputDevice)
        {
            _name = inputDevice.Name;
            _info = inputDevice.BriefInfo;
        }
    }
}
