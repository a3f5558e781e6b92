/*
 * Wraps one FDExtMgr COM object, created in the constructor through ECreate, and exposes its board
 * and object queries on top of ErrInfo. Most methods pass Do a lambda and the call's name, and
 * read the result from a local that the lambda assigns. A call that does not run therefore returns
 * the local's starting value: null, 0 or a new CFDObjectInfo. Methods with a ref struct argument
 * use CanDo and their own try/catch instead, because a C# lambda cannot capture ref or out
 * parameters.
 */
#region Using directives

using System;
using EvveVex;
using FDExtSrvdLib;

#endregion

namespace SLCommonWork.ComWrappers {
    public class Com_FDExtMgr : ErrInfo {
        /// <summary>
        /// Every method calls through this object; it stays null if the creation lambda in the
        /// constructor never assigns it.
        /// </summary>
        FDExtMgr Com;

        public Com_FDExtMgr() : base("FDExtMgr") { 
            ECreate(() => Com = new FDExtMgrClass()); }

        public override object ComObject { get { return Com; } }


        public void ConnectRemoteHost( string HostName ) {
            Do(() => Com.ConnectRemoteHost(HostName), "ConnectRemoteHost", null); }
        public object get_BoardByIndex( int Index ) {
            object ret = null;
            Do(() => ret = Com.get_BoardByIndex(Index), "get_BoardByIndex", null);
            return ret; }
        public int get_BoardsCount() {
            int ret = 0;
            Do(() => ret = Com.BoardsCount, "get_BoardsCount", null);
            return ret; }
        public object get_FDObjectByIndex( int Index, CFDObjType FDObjType ) {
            object ret = null;
            Do(() => ret = Com.get_FDObjectByIndex(Index, FDObjType), "get_FDObjectByIndex", null);
            return ret; }
        public object get_FDObjectByName( string Name, CFDObjType FDObjType ) {
            object ret = null;
            Do(() => ret = Com.get_FDObjectByName(Name, FDObjType), "get_FDObjectByName", null);
            return ret; }
        public CFDObjectInfo get_FDObjectInfoByIndex( int Index ) {
            CFDObjectInfo ret = new CFDObjectInfo();
            Do(() => ret = Com.get_FDObjectInfoByIndex(Index), "get_FDObjectInfoByIndex", null);
            return ret; }
        public int get_FDObjectsCount() {
            int ret = 0;
            Do(() => ret = Com.FDObjectsCount, "get_FDObjectsCount", null);
            return ret; }
        public object get_FDRemoteObjectByIndex( int Index, CFDObjType FDObjType ) {
            object ret = null;
            Do(() => ret = Com.get_FDRemoteObjectByIndex(Index, FDObjType), "get_FDRemoteObjectByIndex", null);
            return ret; }
        public object get_FDRemoteObjectByName( string Name, CFDObjType FDObjType ) {
            object ret = null;
            Do(() => ret = Com.get_FDRemoteObjectByName(Name, FDObjType), "get_FDRemoteObjectByName", null);
            return ret; }
        public CFDObjectInfo get_NextValidFDObjectInfo( ref int pNextIndex, CFDObjType FDObjType ) {
            CFDObjectInfo ret = new CFDObjectInfo();
            // The ref argument is copied to a local because the lambda cannot capture it. Writing
            // it back afterwards leaves pNextIndex unchanged when the call does not run, and
            // otherwise hands the caller the index the COM call produced.
            int index = pNextIndex;
            Do(() => ret = Com.get_NextValidFDObjectInfo(ref index, FDObjType), "get_NextValidFDObjectInfo", null);
            pNextIndex = index;
            return ret; }
        public void GetObjectFullName( ref CFDObjectInfo pFDObjectInfo, out string pName ) {
            pName = null;
            // When CanDo returns false, pName keeps the null set above. An exception from the COM
            // call is passed to ESetError with its message and is not rethrown.
            if ( CanDo("GetObjectFullName", null) ) { 
                try {  Com.GetObjectFullName(ref pFDObjectInfo, out pName);  }
                catch( Exception e ) {  ESetError(e.Message, true);  }
            }
        }

        public void GetTitleEngineInfo( ref CFDObjectInfo pFDObjectInfo, out Guid pTitleEngineClsid, out int pTitleEngineIndex ) {
            // These are the values the caller sees when CanDo refuses the call.
            pTitleEngineClsid = Guid.Empty;
            pTitleEngineIndex = -1;
            if ( CanDo("GetTitleEngineInfo", null) ) { 
                try { Com.GetTitleEngineInfo(ref pFDObjectInfo, out pTitleEngineClsid, out pTitleEngineIndex); }
                catch( Exception e ) {  ESetError(e.Message, true);  }
            }
        }
        /// <summary>
        /// The COM call changes pFDObjectInfo in place for LocaleID; when CanDo refuses, the
        /// caller's struct is left as it was passed.
        /// </summary>
        public void TranslateFDObjectInfo( uint LocaleID, ref CFDObjectInfo pFDObjectInfo ) {
            if ( CanDo("TranslateFDObjectInfo", null) ) { 
                try {  Com.TranslateFDObjectInfo(LocaleID, ref pFDObjectInfo);  }
                catch( Exception e ) {  ESetError(e.Message, true);  }
            }
        }


    }

}
