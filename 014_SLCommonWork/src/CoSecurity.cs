/*
 * Sets process-wide COM security through CoInitializeSecurity, using an absolute security
 * descriptor. Its owner is the current user's SID and its group is the first group SID of the
 * current token. Init builds the descriptor on the stack, copies both SIDs into unmanaged memory
 * with SidPtr, makes the call and then frees the copies. Result keeps the outcome as an HRESULT,
 * so callers can inspect it after Init returns false.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace SLCommonWork
    {
    public class CoSecurity
        {
        /// <summary>
        /// Stays -1 until Init records an outcome; 0 means the COM call succeeded.
        /// </summary>
        public static int Result=-1;


        public static unsafe bool Init()
            {
            SECURITY_DESCRIPTOR sd;
            if (!InitializeSecurityDescriptor(out sd, SECURITY_DESCRIPTOR_REVISION))
                {
                Result = Marshal.GetHRForLastWin32Error();
                return false;
                }
            WindowsIdentity wi = WindowsIdentity.GetCurrent(false);
            // Returns without changing Result when the token lists no groups, since the group SID
            // is taken from the first entry.
            if (wi.Groups.Count == 0)
                return false;
            sd.owner = SidPtr(wi.User);
            sd.group = SidPtr(new SecurityIdentifier(wi.Groups[0].Value));

            try
                {
                // -1 for the service count lets COM pick the authentication services. Packet-level
                // authentication and impersonation are requested, with no extra capabilities.
                Result = CoInitializeSecurity(new IntPtr(&sd), -1, IntPtr.Zero, IntPtr.Zero, RpcAuthnLevel.Pkt, RpcImpLevel.Impersonate, IntPtr.Zero, EoAuthnCap.None, IntPtr.Zero);
                }
            catch (Exception ex)
                {
                // A thrown exception is turned into an HRESULT, so the unmanaged SIDs below are
                // still freed.
                Result = Marshal.GetHRForException(ex);
                }

            // Freed only after the call, because the descriptor holds raw pointers into this
            // memory while COM reads it.
            Marshal.FreeHGlobal(sd.owner);
            Marshal.FreeHGlobal(sd.group);
            return Result == 0;
            }
        const uint SECURITY_DESCRIPTOR_REVISION = 1;

        private enum RpcAuthnLevel
            {
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
            }
        private enum RpcImpLevel
            {
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4
            }

        private enum EoAuthnCap
            {
            None = 0x00000000,
            MutualAuth = 0x00000001,
            StaticCloaking = 0x00000020,
            DynamicCloaking = 0x00000040,
            AnyAuthority = 0x00000080,
            MakeFullSIC = 0x00000100,
            Default = 0x00000800,
            SecureRefs = 0x00000002,
            AccessControl = 0x00000004,
            AppID = 0x00000008,
            Dynamic = 0x00000010,
            RequireFullSIC = 0x00000200,
            AutoImpersonate = 0x00000400,
            NoCustomMarshal = 0x00002000,
            DisableAAA = 0x00001000
            }


        [DllImport("ole32.dll")]
        private static extern int CoInitializeSecurity
                (
                IntPtr pVoid,
                int cAuthSvc,
                IntPtr asAuthSvc, 
                IntPtr pReserved1,
                RpcAuthnLevel level,
                RpcImpLevel impers,
                IntPtr pAuthList,
                EoAuthnCap dwCapabilities,
                IntPtr pReserved3
                );

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool InitializeSecurityDescriptor(out SECURITY_DESCRIPTOR SecurityDescriptor, uint dwRevision);
        /// <summary>
        /// Field order follows the absolute Win32 SECURITY_DESCRIPTOR, so a pointer to this struct
        /// can be passed as one. sacl and dacl keep whatever InitializeSecurityDescriptor wrote.
        /// </summary>
        private struct SECURITY_DESCRIPTOR
            {
            public byte revision;
            public byte size;
            public short control;
            public IntPtr owner;
            public IntPtr group;
            public IntPtr sacl;
            public IntPtr dacl;
            }
        /// <summary>
        /// Copies the SID's binary form into AllocHGlobal memory; the caller owns the pointer and
        /// must release it with FreeHGlobal.
        /// </summary>
        static IntPtr SidPtr(SecurityIdentifier sid)
            {
            byte[] ba = new byte[sid.BinaryLength];
            sid.GetBinaryForm(ba, 0);
            IntPtr ptr = Marshal.AllocHGlobal(ba.Length);
            Marshal.Copy(ba, 0, ptr, ba.Length);
            return ptr;
            }
        }
    }
