/*
 * Wraps a registry service object. The constructor creates one SLLocalMachineKey through ECreate
 * and hands that same object to the Key2 and Root wrappers, which cast it to ISLRegKey2 and
 * ISLRegRoot. Key operations go through Do with the method name and a detail string, usually the
 * key or value name. Outputs come back through locals, which keep their zero, empty or null
 * starting values when the call does not run. SetGUIDValue uses CanDo with a try/catch instead,
 * because its ref Guid cannot be captured by a lambda.
 */
#region Using directives

using System;
using EvveVex;
using SLRegServiceLib;

#endregion

namespace SLCommonWork.ComWrappers {
    public class Com_SLLocalMachineKey : ErrInfo {
        SLLocalMachineKey Com;
        public Com_ISLRegKey2 Key2;
        public Com_ISLRegRoot Root;

        public Com_SLLocalMachineKey() : base("SLLocalMachineKey") {
            ECreate(() => Com = new SLLocalMachineKeyClass() );

            // These must be built after ECreate so that both wrappers receive the assigned Com;
            // built earlier, they would get null. They also get null if creation never assigns
            // Com.
            Key2 = new Com_ISLRegKey2(Com);
            Root = new Com_ISLRegRoot(Com);

        }

        public override object ComObject { get { return Com; } }

        public void Close() {
            Do(() => Com.Close(), "Close", null); }
        public void Create( string keyName ) {
            Do(() => Com.Create(keyName), "Create", keyName); }
        public void DeleteSubKey( string subKey ) {
            Do(() => Com.DeleteSubKey(subKey), "DeleteSubKey", subKey); }
        public void DeleteValue( string value ) {
            Do(() => Com.DeleteValue(value), "DeleteValue", value); }
        public void EnumKey( uint iIndex, out string pName, out _FILETIME pftLastWriteTime ) {
            string pn = null;
            // tm starts as a zeroed _FILETIME, so pftLastWriteTime is all zero when the call does
            // not run.
            _FILETIME tm = new _FILETIME();
            // The detail string is the index as decimal text; for example, index 3 gives "3".
            Do(() => Com.EnumKey(iIndex, out pn, out tm), "EnumKey", iIndex.ToString() );
            pName = pn;
            pftLastWriteTime = tm;
        }
        public void Flush() {
            Do(() => Com.Flush(), "Flush", null); }
        public void Open( string keyName, uint samDesired ) {
            Do(() => Com.Open(keyName, samDesired), "Open", keyName); }
        public void QueryBinaryValueSize( string valueName, out uint pnBytes ) {
            uint pnb = 0;
            Do(() => Com.QueryBinaryValueSize(valueName, out pnb), "QueryBinaryValueSize", valueName); 
            pnBytes = pnb; 
        }
        /// <summary>
        /// The caller gets null when the call does not run.
        /// </summary>
        public void QueryBinaryValue( string valueName, out byte[] pValue ) {
            byte[] pv = null;
            Do(() => Com.QueryBinaryValue(valueName, out pv), "QueryBinaryValue", valueName);
            pValue = pv;
        }
        public void SetBinaryValue( string valueName, byte[] value ) {
            Do( () => Com.SetBinaryValue(valueName, value), "SetBinaryValue", valueName ); }
        public void QueryDoubleValue( string valueName, out double pValue ) {
            double pv = 0;
            Do(() => Com.QueryDoubleValue(valueName, out pv), "QueryDoubleValue", valueName); 
            pValue = pv; 
        }
        public void QueryDWORDValue( string valueName, out uint pValue ) {
            uint pv = 0;
            Do(() => Com.QueryDWORDValue(valueName, out pv), "QueryDWORDValue", valueName);
            pValue = pv;
        }
        public void QueryGUIDValue( string valueName, out Guid pValue ) {
            // Guid.Empty comes back when the call does not run, so the caller cannot tell that
            // result from a stored empty GUID by value alone.
            Guid pv = Guid.Empty;
            Do(() => Com.QueryGUIDValue(valueName, out pv), "QueryGUIDValue", valueName);
            pValue = pv;
        }
        public void QueryQWORDValue( string valueName, out ulong pValue ) {
            ulong pv = 0;
            Do(() => Com.QueryQWORDValue(valueName, out pv), "QueryQWORDValue", valueName);
            pValue = pv;
        }
        public void QueryStringValue( string valueName, out string pValue ) {
            string pv = null;
            Do(() => Com.QueryStringValue(valueName, out pv), "QueryStringValue", valueName);
            pValue = pv;
        }
        public void RecurseDeleteKey( string key ) {
            Do( () => Com.RecurseDeleteKey(key), "RecurseDeleteKey", key); }
        public void SetDoubleValue( string valueName, double value ) {
            Do( ()=> Com.SetDoubleValue(valueName, value), "SetDoubleValue", valueName); }
        public void SetDWORDValue( string valueName, uint value ) {
            Do( () => Com.SetDWORDValue(valueName, value), "SetDWORDValue", valueName ); }
        public void SetGUIDValue( string valueName, ref Guid pValue ) {
            // The ref Guid goes straight to the COM call, so any change the call makes to it
            // reaches the caller. Exceptions are passed to ESetError with their message instead of
            // being thrown.
            if ( CanDo( "SetGUIDValue", valueName ) ) {
                try { Com.SetGUIDValue(valueName, ref pValue); }
                catch( Exception e ) { 
                    ESetError(e.Message, true); 
                }
            }
        }
        public void SetKeyValue( string keyName, string value, string valueName ) {
            // The detail string joins the key and value names with a dot; for example, keyName
            // "Sub" and valueName "Mode" give "Sub.Mode".
            Do( () => Com.SetKeyValue(keyName, value, valueName), "SetKeyValue", keyName+"."+valueName); }
        public void SetQWORDValue( string valueName, ulong value ) {
            Do( () => Com.SetQWORDValue(valueName, value), "SetQWORDValue", valueName); }
        public void SetStringValue( string valueName, string value, uint type ) {
            Do( () => Com.SetStringValue(valueName, value, type), "SetStringValue", valueName); }
    }



    // QIed interface of previous one

    public class Com_ISLRegKey2 : ErrInfo {
        /// <summary>
        /// When built by the SLLocalMachineKey constructor, this holds the same object as that
        /// wrapper, viewed through ISLRegKey2.
        /// </summary>
        ISLRegKey2 Com;

        public Com_ISLRegKey2(object obj)  : base("ISLRegKey2") {
            ECast(obj, () => Com = (ISLRegKey2)obj );
        }

        public override object ComObject { get { return Com; } }

        public void CleanKey() { Do( () => Com.CleanKey(), "CleanKey", null); }
        public void EnumValue( uint iIndex, out string pName, out uint pdwType ) {
            string pn = null;
            uint pt = 0;
            // pName and pdwType are null and 0 when the call does not run, and iIndex appears in
            // the detail text as a decimal string.
            Do( () => Com.EnumValue(iIndex, out pn, out pt), "EnumValue", iIndex.ToString() );
            pName = pn;
            pdwType = pt;
        }

    }



    public class Com_ISLRegRoot : ErrInfo {
        /// <summary>
        /// Cast from the object passed in, which is the SLLocalMachineKey instance when that
        /// wrapper's constructor builds this one.
        /// </summary>
        ISLRegRoot  Com;

        public Com_ISLRegRoot(object obj)  : base("ISLRegRoot") {
            ECast(obj, () => Com = (ISLRegRoot)obj );
        }

        public override object ComObject { get { return Com; } }

        public void ResetToDefaultRoot() { Do( () => Com.ResetToDefaultRoot(), "ResetToDefaultRoot", null); }
        /// <summary>
        /// keyRoot also serves as the detail string, and hkRoot is forwarded unchanged.
        /// </summary>
        public void SetRootKey( uint hkRoot, string keyRoot ) { Do( () => Com.SetRootKey(hkRoot, keyRoot), "SetRootKey", keyRoot); }

    }

}
