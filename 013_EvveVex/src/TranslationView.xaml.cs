/*
 * Lists the available translations and the loaded translation files, and shows three source texts
 * taken from Translation. ShowCurrent rebuilds all of this. It runs at construction, on
 * Translation.Changed, on refresh, and after the user picks a translation, which then becomes
 * AppTranslation.Translation.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveVex
{
    public partial class TranslationView
    {
        public static TransString TypeTitle = "#Language";
        public static ViewSaveInfo SaveInfo = new ViewSaveInfo<TranslationView>(null, ToolBox.Info);

        /// <summary>
        /// True while MakeItems rebuilds the list, so the selection made in code there is not
        /// treated as a user choice in listTranslations_SelectionChanged.
        /// </summary>
        private bool Set = true;
        public string Selected;

        public TranslationView()
        {
            InitializeComponent();
            ShowCurrent();
            Translation.Changed.Add(TranslationChanged);
        }


        private void TranslationChanged()
        {
            ShowCurrent();
        }

        void ShowCurrent()
        {
            Set = true;
            Selected = TranslationManager.CurrentTranslation.Name;
            MakeItems();
            Set = false;
            MakeFiles();
            ViewerAll.Text = Translation.UsageSource.Source;
            ViewerUntranslated.Text = Translation.UntranslatedSource.Source;
            ViewerFiles.Text = Translation.FilesSource.Source;
        }

        void MakeItems()
        {
            TranslationManager.ReBuildTranslations();
            listTranslations.Items.Clear();
            foreach (var tl in TranslationManager.Translations)
            {
                ListBoxItem item = new ListBoxItem()
                {
                    Content = tl.Native + " | " + tl.English + (tl.Region ? "   *" : ""),
                    Tag = tl.Name,
                };
                listTranslations.Items.Add(item);
                if (tl == TranslationManager.CurrentTranslation) item.IsSelected = true;
            }
        }

        void MakeFiles()
        {
            listFiles.Items.Clear();
            foreach (var el in Translation.Dictionary.Files)
            {
                Label item = new Label() { Content = el.Str };
                // Files whose Error holds text are shown in red, with the error as the tooltip.
                if (el.Error.Str != null)
                {
                    item.Foreground = Brushes.Red;
                    item.ToolTip = el.Error.Str;
                }
                listFiles.Items.Add(item);
            }
        }

        void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            ShowCurrent();
        }

        private void listTranslations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Set) return;
            // A Tag that is not a string is passed on as null.
            listTranslations.SelectedItem.DoIf<ListBoxItem>(t => AppTranslation.Translation = t.Tag as string);
            ShowCurrent();
        }
    }
}
