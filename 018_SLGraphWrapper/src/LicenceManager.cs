/*
 * Answers an XML request whose Request element carries a Request attribute, and handles only the
 * value ListLicences. For that value it creates a licence manager and reads its licences by index.
 * For each licence whose type maps to a known label, it appends a Licence element with Name and
 * Type attributes under xmlResult. The return value tells the caller whether the request was
 * handled: it is false for a missing attribute or any other request name, and true after listing.
 */
using System;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    static class LicenceManager
    {
        public static bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute xa = XmlHelper.GetAttributeByName(XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes), "Request");
            if (xa == null)
                return false;
            // Request names are matched as exact strings. A missing attribute or an unknown name
            // both return false and leave xmlResult untouched.
            if (xa.Value == "ListLicences")
            {
                SLGraphServiceLib.ISLLicenceMgr licenceMgr = new SLGraphServiceLib.SLLicenceMgrClass();
                try
                {
                    // Indices run from zero to count minus one; for example, a count of 3 visits
                    // 0, 1 and 2.
                    int licenceCount = licenceMgr.GetCountLicence();
                    for (int icount = 0; icount < licenceCount; icount++)
                    {
                        SLGraphServiceLib.ISLLicence licence = licenceMgr.GetLicenceByIndex(icount);
                        try
                        {
                            String type;
                            // Each recognised enum value gets a fixed label; for example,
                            // SLTYPELICENCEEX_HEVC_NVIDIA becomes HEVC_NVIDIA.
                            switch (licence.GetLicenceType())
                            {
                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCE_ENCODERAVC:
                                    type = "AVC";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCE_ENCODERMPEG2:
                                    type = "MPEG2";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCE_TITLEENGINE:
                                    type = "TitleEngine";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCE_TITLEHD:
                                    type = "TitleEngineHD";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_SPLICER:
                                    type = "Splicer";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_HEVC:
                                    type = "HEVC";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_HEVC_INTELQS:
                                    type = "HEVC_INTEL_QS";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_AVC_INTELQS:
                                    type = "AVC_INTEL_QS";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_MPEG2_INTELQS:
                                    type = "MPEG2_INTEL_QS";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_AVC_BC:
                                    type = "AVC_BC";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_HEVC_NVIDIA:
                                    type = "HEVC_NVIDIA";
                                    break;

                                case SLGraphServiceLib.SLTypeLicence.SLTYPELICENCEEX_AVC_NVIDIA:
                                    type = "AVC_NVIDIA";
                                    break;

                                default:
                                    // Any type not listed gets null, so that licence is left out
                                    // of the response rather than reported with an unknown type.
                                    type = null;
                                    break;
                            }
                            if (type != null)
                            {
                                // Elements are appended in the manager's index order, so the
                                // response lists licences in that order.
                                XmlNode node = xmlResult.AppendChild(xmlDocRes.CreateElement("Licence"));
                                XmlHelper.AppendAttribute(node, "Name", licence.GetLicenceName());
                                XmlHelper.AppendAttribute(node, "Type", type);
                            }
                        }
                        finally
                        {
                            // Releasing in finally frees each licence's COM reference even if a
                            // getter throws partway through. The exception still propagates after
                            // the manager is released below.
                            if (licence != null)
                                Marshal.ReleaseComObject(licence);
                        }
                    }
                }
                finally
                {
                    if (licenceMgr != null)
                        Marshal.ReleaseComObject(licenceMgr);
                }
            }
            else
                return false;
            // Reached only for ListLicences, including when no licences were listed.
            return true;
        }
    }
}
