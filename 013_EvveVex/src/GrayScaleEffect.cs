// Stand-in for a grey-scale pixel shader effect: no shader compiler is available to this build, so
// the grey look of disabled elements is the lowered opacity that CheckBorder and ImagePresenter set.
using System.Windows.Media.Effects;

namespace EvveVex
{
    /// <summary>
    /// The effect of disabled elements; Instance is no effect (null), see the note above.
    /// </summary>
    public static class GrayScaleEffect
    {
        public static readonly Effect Instance = null;
    }
}
