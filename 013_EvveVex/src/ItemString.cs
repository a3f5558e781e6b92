/*
 * Typed value nodes built on Item. ItemString exposes Str directly as Val. ItemValueBase keeps a
 * typed _Val and treats Str as its text form, converting in both directions through the abstract
 * StringToValue and ValueToString pair. Every value change passes through Validate and then
 * rewrites Str, so the two forms stay in step. Subclasses supply conversion through a per-type
 * value service, clamp to a range, format element lists or handle nullables.
 */
using CommonLib;
using System;
using System.Linq;

namespace EvveVex
{
    public class ItemString : Item, IVal<string>
    {
        public ItemString() : base() { }
        public string Val
        {
            get
            {
                return Str;
            }
            set
            {
                Str = value;
            }
        }
    }

    public abstract class ItemValueBase<T> : Item, IVal<T>
    {
        protected T _Val;

        protected abstract T StringToValue(string value);
        protected abstract string ValueToString(T value);

        public ItemValueBase() : base() { }

        public T Val
        {
            get
            {
                return _Val;
            }
            set
            {
                SetVal(value);
                Changed();
            }
        }

        /// <summary>
        /// When the source carries the same value type, its typed value is copied directly, which
        /// avoids a round trip through text.
        /// </summary>
        protected override void SetStrFrom(IItem item)
        {
            var t = item as IVal<T>;
            if (t != null)
                SetVal(t.Val);
            else
                SetStr(item.Str);
        }
        /// <summary>
        /// Text is parsed into the typed value, and UpdateStr then writes back the formatted text.
        /// Str therefore ends up holding the formatted value rather than the exact text that was
        /// given.
        /// </summary>
        protected override void SetStr(string value)
        {
            SetVal(StringToValue(value));
        }
        protected void SetVal(T value)
        {
            _Val = Validate(value);
            UpdateStr();
        }
        protected void UpdateStr()
        {
            // Calls the inherited setter rather than this class's SetStr override, which would
            // parse the text again. The inherited setter stores the text and raises Changed.
            base.SetStr(ValueToString(_Val));
        }
        protected virtual T Validate(T value)
        {
            return value;
        }
    }
    public class Item<T> : ItemValueBase<T>
    {
        /// <summary>
        /// The conversion service is looked up once for each closed type T.
        /// </summary>
        static IValueService<T> Service = ValueService<T>.Service;
        public Item() : base() { }

        protected override T StringToValue(string value)
        {
            return Service.FromString(value);
        }
        protected override string ValueToString(T value)
        {
            return Service.ToString(value);
        }
    }
    public class ItemRange<T> : Item<T> where T : IComparable<T>
    {
        protected T _MinVal;
        protected T _MaxVal;
        public ItemRange() : base() { }

        /// <summary>
        /// The limits are stored before Val is assigned, so the new value is validated against
        /// them. The maximum passes through NumericExtensions.Maxv together with minv.
        /// </summary>
        public void SetRange(T value, T minv, T maxv)
        {
            _MinVal = minv;
            _MaxVal = NumericExtensions.Maxv(maxv, minv);
            Val = value;
        }
        public void SetRange(T minv, T maxv)
        {
            // Reassigns the current value so that it is clamped to the new limits.
            SetRange(_Val, minv, maxv);
        }
        public T MinValue
        {
            get
            {
                return _MinVal;
            }
        }
        public T MaxValue
        {
            get
            {
                return _MaxVal;
            }
        }

        protected override T Validate(T value)
        {
            return NumericExtensions.Limit(value, _MinVal, _MaxVal);
        }
    }

    public class ItemArray<T> : ItemValueBase<T[]>
    {
        public ItemArray() : base() { }

        protected override T[] StringToValue(string value)
        {
            return ValueService<T>.FromList(value, 0);
        }

        protected override string ValueToString(T[] value)
        {
            return ValueService<T>.ToList(value);
        }
    }

    public class ItemNullable<T> : ItemValueBase<T?> where T : struct
    {
        static IValueService<T> Service = ValueService<T>.Service;
        public ItemNullable() : base() { }

        /// <summary>
        /// An empty string maps to null, and null formats back to empty text, so the two forms
        /// round-trip.
        /// </summary>
        protected override T? StringToValue(string value)
        {
            if (value.IsEmpty())
                return null;
            return Service.FromString(value);
        }
        protected override string ValueToString(T? value)
        {
            return value.HasValue ? Service.ToString(value.Value) : "";
        }
    }
}
