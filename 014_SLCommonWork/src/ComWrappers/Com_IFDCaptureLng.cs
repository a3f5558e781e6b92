/*
 * Casts a given object to IFDCaptureLng and forwards its language name, count and sound format
 * queries through Do. Each out value is copied from a local, because a lambda cannot capture out
 * parameters.
 */
#region Using directives

using System;
using EvveVex;
using FDExtSrvdLib;

#endregion

namespace SLCommonWork.ComWrappers {
    public class Com_IFDCaptureLng : ErrInfo { 

        IFDCaptureLng Com;

        public Com_IFDCaptureLng(object obj) : base( "IFDCaptureLng") { 
            ECast(obj, () => Com = (IFDCaptureLng)obj);
        }

        public override object ComObject { get { return Com; } }

        public void GetLngName( int Index, out string pName ) {
            string pn = null;
            Do(() => Com.GetLngName(Index, out pn), "GetLngName", null);
            pName = pn;
        }
        public void GetLngsCount( out int pLngsCount ) {
            int cnt = 0;
            Do(() => Com.GetLngsCount(out cnt), "GetLngsCount", null);
            pLngsCount = cnt;
        }
        public void GetLngSoundFormat( out CFDCaptureLngFormat pFormat ) {
            // HDSDI is only a starting value, and callers get it back when the call does not run.
            CFDCaptureLngFormat  pf = CFDCaptureLngFormat.cfdcLngFormat_HDSDI;
            Do(() => Com.GetLngSoundFormat(out pf), "GetLngSoundFormat", null);
            pFormat = pf;
        }
    }
}
