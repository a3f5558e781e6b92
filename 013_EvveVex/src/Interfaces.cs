using System.Collections.Generic;

namespace EvveVex
{
    /// <summary>
    /// A node of the settings item tree: its string value, named members, ordered items and a
    /// comment; changes are reported to the parent set by SetParent.
    /// </summary>
    public interface IItem : IHashString
    {
        void SetParent(IParentNotify parent);
        int MembersCount { get; }
        IEnumerable<MemberName<IItem>> GetMembers();
        int ItemsCount { get; }
        IEnumerable<IItem> GetItems();
        void SetFrom(IItem item);
        string Comment { get; set; }
    }

    public interface IParentNotify
    {
        void Changed();
    }

    /// <summary>
    /// Implemented by objects held in static fields; AppInfo's assembly scan reports each such field
    /// with its assembly, declaring type and field name.
    /// </summary>
    public interface IStaticFieldNotify
    {
        void StaticFieldNotify(string assembly, string type, string name);
    }

    public interface ISaveItem : IItem
    {
        void SaveData();
        void ApplyData();
    }

    /// <summary>
    /// A member that says it holds nothing worth copying into a carry.
    /// </summary>
    public interface INotCarry
    {
        bool NotCarry { get; }
    }

    public interface IVal<T>
    {
        T Val { get; set; }
    }

    public interface ITransNotify
    {
        bool IsEnabled { get; }
        void Message(TransString text, TransNotify.Kind kind);
    }

    /// <summary>
    /// Converts values of one type to and from their saved text.
    /// </summary>
    public interface IValueService<T>
    {
        string ToString(T value);
        bool FromString(string value, out T result);
        /// <summary>Separator between list entries; null means the default ";".</summary>
        string ListSeparator();
    }

    public interface IValueService
    {
        string ObjToString(object value);
        bool ObjFromString(string value, out object result);
    }

    public enum SystemIcon
    {
        Application, Asterisk, Error, Exclamation, Hand, Information, Question, Shield, Warning, WinLogo
    }
}
