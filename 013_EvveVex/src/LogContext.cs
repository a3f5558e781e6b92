namespace EvveVex // begin Logger
{
    // plnění ambientního contextu exeptions
    // aktuálně není implementován
 
    public class LogContext
    {
        /// <summary>
        /// Each context points to the one it replaced.
        /// </summary>
        public LogContext Previous; // link the contexts together
        public LogManager.Event Event;
    }
}
