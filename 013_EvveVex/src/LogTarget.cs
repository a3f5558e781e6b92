/*
 * The base class for a log output. Open copies the saved settings into the target, while Add and
 * Close do nothing here, so subclasses override them.
 */
namespace EvveVex 
{
    public class LogTarget : Item
    {
        public LogTarget()
        {
        }

        public virtual void Open(IItem settings)
        {
            SetFrom(settings);
        }

        public virtual void Add(LogEvent e)
        {
        }

        public virtual void Close()
        {
        }
    }
}
