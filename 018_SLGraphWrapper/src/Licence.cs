/*
 * Represents one named licence read from a configuration XML node, and tries to claim that licence
 * for a graph. Create reads the Name attribute and walks the licence manager's licences by index
 * until a name matches, then hands that licence to the graph. Success sets the state to
 * LockedByCurrent, an exception sets it to LockedByOther, and no match leaves it NonExistent. Save
 * writes the name and this state back as a Licence element. Every COM object fetched is released
 * in a finally block, so no reference is kept when a call throws.
 */
using System;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    class Licence
    {
        /// <summary>
        /// The result of Create's claim attempt, which Save writes out as text.
        /// </summary>
        public enum LicenceState
        {
            NonExistent,
            LockedByOther,
            LockedByCurrent
        }

        private Guid id;
        private String name;
        private LicenceState state;
        /// <summary>
        /// Serializes calls to Save on this instance.
        /// </summary>
        private object configurationLock;
        private Licence(String name)
        {
            // Every instance gets a fresh Guid, so two Licence objects for the same name still
            // have different Ids.
            this.id = Guid.NewGuid();
            this.name = name;
            this.state = LicenceState.NonExistent;
            this.configurationLock = new object();
        }

        public static Licence Create(SLGraphInstanceLib.ISLGraph slGraph, XmlNode xmlLicence)
        {
            XmlAttribute xmlName = XmlHelper.GetAttributeByName(xmlLicence, "Name");
            // A node with no Name attribute yields null instead of a Licence, so callers must
            // check the result.
            if (xmlName == null)
                return null;
            Licence licence = new Licence(xmlName.Value);
            SLGraphServiceLib.ISLLicenceMgr licenceMgr = new SLGraphServiceLib.SLLicenceMgrClass();
            try
            {
                int licenceCount = licenceMgr.GetCountLicence();
                for (int icount = 0; icount < licenceCount; icount++)
                {
                    SLGraphServiceLib.ISLLicence curLicence = licenceMgr.GetLicenceByIndex(icount);
                    try
                    {
                        // The match is an exact, case-sensitive string comparison. The break below
                        // stops the scan at the first match, whether or not AddLicence succeeded.
                        if (curLicence.GetLicenceName() == licence.name)
                        {
                            try
                            {
                                slGraph.AddLicence(curLicence);
                                licence.state = LicenceState.LockedByCurrent;
                            }
                            catch
                            {
                                licence.state = LicenceState.LockedByOther;
                            }
                            break;
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(curLicence);
                    }
                }
                // Returned even when no name matched, and then the state stays NonExistent.
                return licence;
            }
            finally
            {
                Marshal.ReleaseComObject(licenceMgr);
            }
        }

        public Guid Id
        {
            get { return this.id; }
        }

        internal LicenceState State
        {
            get { return this.state; }
        }

        internal void Save(XmlDocument xmlDoc, XmlNode xmlLicences, bool saveState)
        {
            lock (this.configurationLock)
            {
                XmlNode xmlEntry = xmlLicences.AppendChild(xmlDoc.CreateElement("Licence"));
                XmlHelper.AppendAttribute(xmlEntry, "Name", this.name);
                if(state == LicenceState.LockedByCurrent)
                    XmlHelper.AppendAttribute(xmlEntry, "State", "LockedByCurrent");
                else
                if(state == LicenceState.LockedByOther)
                    XmlHelper.AppendAttribute(xmlEntry, "State", "LockedByOther");
                else
                    XmlHelper.AppendAttribute(xmlEntry, "State", "NonExistent");
            }
        }
    }
}
