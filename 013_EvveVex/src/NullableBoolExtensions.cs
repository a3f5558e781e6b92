/*
 * Tests a nullable bool for true or false, treating null as neither.
 */
namespace EvveVex
{
    public static class NullableBoolExtensions
    {
        public static bool IsTrue(this bool? value)
        {
            return value.HasValue ? value.Value : false;
        }
        public static bool IsFalse(this bool? value)
        {
            // Null yields false here too, so IsFalse is not simply the negation of IsTrue.
            return value.HasValue ? !value.Value : false;
        }
    }
}
