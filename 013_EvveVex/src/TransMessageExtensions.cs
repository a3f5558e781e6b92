/*
 * Treats a null TransString and one with an empty translation the same way, as empty.
 */
namespace EvveVex // begin Logger
{
    public static class TransMessageExtensions
    {
        public static bool IsEmpty(this TransString str)
        {
            return str == null || str.Translation.IsEmpty();
        }
    }
}
