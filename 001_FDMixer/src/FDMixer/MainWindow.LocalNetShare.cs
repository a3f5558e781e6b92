/*
 * Pairs a name with a Trinet.Networking share collection and gives it a short text form for
 * display.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Trinet.Networking;

namespace FDMixer {
    partial class MainWindow {
        public class clLocalNetShare {
            public string Name;
            public ShareCollection Shares;
            public string ToString() {
                // A null collection gives "Empty"; otherwise the name and count are joined, e.g.
                // "Disk1: 3 shares".
                return Shares == null ? "Empty" : string.Format("{0}: {1} shares", Name, Shares.Count);
            }
        }
    }
}
