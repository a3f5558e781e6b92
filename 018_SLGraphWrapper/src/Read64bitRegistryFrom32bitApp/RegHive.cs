/*
 * Windows predefined registry root key handles, as UIntPtr values for native registry calls.
 */
using System;

namespace Read64bitRegistryFrom32bitApp
{
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }
}
