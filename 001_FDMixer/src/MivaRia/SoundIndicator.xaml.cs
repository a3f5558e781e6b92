/*
 * Builds the working chunk list, subscribes the four linked collections to their change handlers
 * and creates the bar grids, and declares the enums that drive rotation, label choice and text
 * direction.
 */
using System.Windows;
using System.Windows.Controls;

namespace MivaRia
{
    /// <summary>
    /// Interaction logic for SoundIndicator.xaml
    /// </summary>
    public partial class SoundIndicator : UserControl
    {
        public SoundIndicator()
        {
            InitializeComponent();
            IndicatorOrientationChanged(this, default(DependencyPropertyChangedEventArgs));
            tb_1 = tb_Eng; tb_2 = tb_Rus;
            
            // A copy, so edits to the working list leave the defaults untouched.
            BarChunksList = new BarChunkDefinitions(BarChunksList_Default, MainOpacity);

            Rates.CollectionChanged += Rates_CollectionChanged;
            Decibels.CollectionChanged += Decibels_CollectionChanged;
            Volumes_Float.CollectionChanged += Volumes_Float_CollectionChanged;
            Volumes_Int16.CollectionChanged += Volumes_Int16_CollectionChanged;

            //Если это не так, некоторые (пока - все) массивы BarGrids будут проиничиализированы, как пустые
            UpdateBarGrids(false);
        }

        public enum RightAngles
        {
            /// <summary>
            /// Values are degrees, cast directly into the rotation.
            /// </summary>
            Angle0 = 0, Angle90 = 90, Angle180 = 180, Angle270 = 270
        }

        public enum LangBars
        {
            English, Russian, Both, 
        }

        

        public enum TextDirection
        {
            Lengthwise, Athwart
        }
    }
}
