/*
 * Bundles a GeneralBackgroundPlugin reference with an integer thread number; both are plain
 * read/write properties without checks.
 */
namespace GeneralBackgroundPluginNS
{
	public class AnimationThreadInfo
	{
		GeneralBackgroundPlugin m_titlePluginRegion = null;
		public GeneralBackgroundPlugin TitlePluginRegion
		{
			get { return m_titlePluginRegion; }
			set { m_titlePluginRegion = value; }
		}

		int m_threadNum;
		public int ThreadNum
		{
			get { return m_threadNum; }
			set { m_threadNum = value; }
		}
	}
}
