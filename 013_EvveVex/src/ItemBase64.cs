/*
 * Holds a byte array whose text form is Base64. Text that fails to decode gives a null value
 * instead of throwing.
 */
using System;

namespace EvveVex
{
    public class ItemBase64 : ItemValueBase<byte[]>
    {
        protected override byte[] StringToValue(string value)
        {
            try
            {
                return Convert.FromBase64String(value);
            }
            catch
            {
                return null;
            }
        }
        protected override string ValueToString(byte[] value)
        {
            return value == null ? null : Convert.ToBase64String(_Val);
        }
    }
}
