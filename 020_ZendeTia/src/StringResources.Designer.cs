using System;
using System.Globalization;
using System.Resources;

namespace ZendeTia
{
    /// <summary>
    /// Typed access to StringResources.resx, in the form the resx code generator writes; the
    /// language comes from the satellite of the current UI culture.
    /// </summary>
    internal class StringResources
    {
        private static ResourceManager s_resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceMan == null)
                    s_resourceMan = new ResourceManager("ZendeTia.StringResources", typeof(StringResources).Assembly);
                return s_resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string Err_Queue_CreationFail { get { return Get("Err_Queue_CreationFail"); } }
        internal static string Err_OnAir_NoRegistration { get { return Get("Err_OnAir_NoRegistration"); } }
        internal static string Err_OnAir_MachineError { get { return Get("Err_OnAir_MachineError"); } }
        internal static string Err_OnAir_NoQueue { get { return Get("Err_OnAir_NoQueue"); } }
        internal static string Err_OnAir_UnknownCOMError { get { return Get("Err_OnAir_UnknownCOMError"); } }
        internal static string Err_OnAir_UnknownError { get { return Get("Err_OnAir_UnknownError"); } }
        internal static string Tooltip_OnAir_AliasEmpty { get { return Get("Tooltip_OnAir_AliasEmpty"); } }
        internal static string Tooltip_OnAir_AliasExist { get { return Get("Tooltip_OnAir_AliasExist"); } }
        internal static string Tooltip_OnAir_NumEmpty { get { return Get("Tooltip_OnAir_NumEmpty"); } }
        internal static string Tooltip_OnAir_QueueExist { get { return Get("Tooltip_OnAir_QueueExist"); } }
        internal static string Tooltip_OnAir_HostEmpty { get { return Get("Tooltip_OnAir_HostEmpty"); } }
        internal static string Header_Dlg_HostOpen { get { return Get("Header_Dlg_HostOpen"); } }
    }
}
