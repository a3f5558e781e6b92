// Stand-in for the PropertyGridEx control library, which can't be had: the extended grid is the
// plain System.Windows.Forms.PropertyGrid. 024's property classes name the namespace; its graph
// configuration form shows device settings in this grid.
namespace PropertyGridEx
{
    public class PropertyGridEx : System.Windows.Forms.PropertyGrid
    {
    }
}
