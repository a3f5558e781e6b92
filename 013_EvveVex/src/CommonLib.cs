// CommonLib and CommonLib.Collections are named by usings of the item files; they hold nothing.
namespace CommonLib { }
namespace CommonLib.Collections { }
