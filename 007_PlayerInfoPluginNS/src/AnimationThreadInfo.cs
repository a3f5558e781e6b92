/*
 * Carries a reference to a PlayerInfoPlugin and an integer thread number, both exposed as plain
 * read-write properties that do no checks on their values.
 */
namespace PlayerInfoPluginNS
{
    public class AnimationThreadInfo
    {
        private PlayerInfoPlugin m_titlePluginRegion = null;
        public PlayerInfoPlugin TitlePluginRegion
        {
            get { return m_titlePluginRegion; }
            set { m_titlePluginRegion = value; }
        }

        private int m_threadNum;
        public int ThreadNum
        {
            get { return m_threadNum; }
            set { m_threadNum = value; }
        }
        public AnimationThreadInfo()
        { }
    }
}
