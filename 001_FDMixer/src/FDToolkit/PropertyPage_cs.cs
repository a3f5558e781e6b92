/*
 * Implements the COM IPropertyBag interface over a video device's LiveParams list, so a component
 * can save its settings as name/value pairs and load them back later. Write appends an entry
 * holding the value's text. Read scans the list and turns the text back into an int when it parses
 * as one, or otherwise returns it as a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Interop;
using System.Windows;
using System.Globalization;
using Toolkit_API;

namespace FDToolkit {
    // в функцию Load и Write присылается указатель на переменную типа string,
    // размер памяти фиксирован - 640 символов
    [StructLayout(LayoutKind.Sequential,Pack=4,CharSet=CharSet.Unicode)]
    public struct stLiveParam {
        /// <summary>
        /// Sequential layout with inline fixed-size Unicode buffers of 128 and 512 characters;
        /// longer strings are truncated when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ParamName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string ParamVal;
    }
    [ComVisible(true), ComImport,
    Guid("55272A00-42CB-11CE-8135-00AA004BB851"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
    public interface IPropertyBag {
        /// <summary>
        /// Void returns mean COM sees S_OK unless the call throws; an unknown name fails with E_INVALIDARG.
        /// </summary>
        unsafe void Read([In, MarshalAs(UnmanagedType.LPWStr)] string propName,
          [MarshalAs(UnmanagedType.Struct)] out object ptrVar, [In] int errorLog);

        unsafe void Write([In, MarshalAs(UnmanagedType.LPWStr)] string propName,
            [In, ComAliasName("VARIANT")]ref object ptrVar);
    }
    [ComVisible(true)]
    public class clPropertyBag : IPropertyBag {
        /// <summary>
        /// Must be set before Read or Write, since both go through vd.LiveParams.
        /// </summary>
        public stVideoDevice vd=null;
        [ComVisible(true)]
        public unsafe void Read([In, MarshalAs(UnmanagedType.LPWStr)] string propName,
          [MarshalAs(UnmanagedType.IUnknown)] out object ptrVar, [In] int errorLog) {
            // A null value leaves the result null; an unknown name fails with E_INVALIDARG.
            ptrVar = null;
            int res;
            // The first entry with the name wins. Write appends without replacing, so a name
            // written twice reads back its earliest value.
            foreach (stLiveParam s in vd.LiveParams) {
                if (s.ParamName == propName) {
                    if (s.ParamVal == null) return;
                    // Parsing uses the invariant culture: "25" comes back as int 25, while "1.5"
                    // stays a string.
                    if (int.TryParse(s.ParamVal.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out res)) ptrVar = res;
                    else ptrVar = s.ParamVal.ToString();
                    Console.WriteLine("Load "+propName+" = "+ptrVar.ToString());
                    return;
                }
            }
            throw new COMException("Property not found: " + propName, unchecked((int)0x80070057));
        }

        [ComVisible(true)]
        public unsafe void Write([In, MarshalAs(UnmanagedType.LPWStr)] string propName,
            [In, MarshalAs(UnmanagedType.BStr)]ref object ptrVar) {
            stLiveParam s;
            s = new stLiveParam();
            s.ParamName = propName;
            // The value is stored as text, so its original variant type is lost and Read can give
            // back only ints and strings.
            s.ParamVal = ptrVar == null ? null : ptrVar.ToString();
            vd.LiveParams.Add(s);
            if (ptrVar != null) Console.WriteLine(propName + " = (" + ptrVar.GetType().Name + ") " + ptrVar.ToString());
            else Console.WriteLine(propName + " = null");
        }
    }
}
