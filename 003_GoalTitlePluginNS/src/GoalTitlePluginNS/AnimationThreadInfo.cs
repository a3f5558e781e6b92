/*
 * Holds a GoalTitlePlugin together with an integer thread number through plain read/write
 * properties, and reads the plugin's description text from the running WPF application's
 * resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Timers;
using System.ServiceModel;
using TitlePluginsInterfaces;
using FensaZo;

namespace GoalTitlePluginNS
{
    public class AnimationThreadInfo
    {
        private GoalTitlePlugin m_titlePluginRegion;
        private int m_threadNum;

        public GoalTitlePlugin TitlePluginRegion
        {
            get { return m_titlePluginRegion; }
            set { m_titlePluginRegion = value; }
        }

        public int ThreadNum
        {
            get { return m_threadNum; }
            set { m_threadNum = value; }
        }
    }

    class StringResources
    {
        internal static string Plugin_Description
        {
            get
            {
                // FindResource throws if no resource has this key, and the cast throws if the
                // resource is not a string; Application.Current is null outside a running WPF
                // application, so the property must be read from within one.
                return (string)System.Windows.Application.Current.FindResource("Plugin_Description");
            }
        }


    }
}
