/*
 * Type descriptors for log targets. The generic form keeps one Instance per target class T and
 * fills it from typeof(T).
 */
namespace EvveVex 
{
    public class LogTargetTypeInfo : TypeInfo<LogTarget, LogTargetTypeInfo>
    {
        public LogTargetTypeInfo()
        {
        }
    }

    public class LogTargetTypeInfo<T> : LogTargetTypeInfo where T : LogTarget
    {
        public static LogTargetTypeInfo Instance = new LogTargetTypeInfo<T>();

        public LogTargetTypeInfo()
        {
            GetTypeInfo(typeof(T));
        }
    }
}
