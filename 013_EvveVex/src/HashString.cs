/*
 * Holds a string together with a cached hash code that is recomputed whenever Str is set, so
 * lookups can compare hashes before strings; a null string hashes to 0. AutoHashString fills its
 * AutoInit fields at construction and hands each one to InitializeField for subclasses to handle.
 */
using System;

namespace EvveVex
{
    public class HashString : IHashString
    {
        public HashString() { }
        private Int32 _HashCode;
        public Int32 HashCode { get { return _HashCode; } }
        private String _Str;
        public String Str { get { return _Str; } set { SetStr(value); } }
        protected virtual void SetStr(String value) { _Str = value; _HashCode = GetCode(value); }
        public static Int32 GetCode(String value) { return value == null ? 0 : value.GetHashCode(); }
    }
    public class AutoHashString : HashString
    {
        public AutoHashString()
        {
            var items = AutoInitialization.InitializeFields(this);
            foreach (var item in items) InitializeField(item.Name, item.Value);
        }
        protected virtual void InitializeField(String name, Object value) { }
    }
}
