using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EvveVex;
using SLCommonWork;

namespace SLCommonWorkExample
{
    /// <summary>
    /// What a capture program's start does with SLCommonWork: CommonWork.Start, the hang trace,
    /// settings loaded from a SaveFileBin, the capture stage opened on the video server and its
    /// preview bound, the GPI inputs read; the settings are saved on close.
    /// </summary>
    public class ExampleWindow : Window
    {
        public class Settings : SaveItemList<ItemDummy>
        {
            [AutoInit] public ItemString Input;
        }

        readonly Settings Saved = new Settings { Str = "Example" };
        readonly SaveFileBin File;
        readonly PreviewWithSoundIndicator Preview = new PreviewWithSoundIndicator { Height = 240 };
        readonly TextBlock GpiText = new TextBlock { Margin = new Thickness(4) };
        readonly PreviewBindName Bind;
        readonly GPIInputBoolBindName[] Gpis;
        readonly DispatcherTimer Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };

        [STAThread]
        static void Main()
        {
            var app = new Application();
            app.Startup += (s, e) =>
            {
                CommonWork.Start();
                DumpFile.Init();
                app.MainWindow = new ExampleWindow();
                app.MainWindow.Show();
            };
            app.Run();
        }

        ExampleWindow()
        {
            Title = AppInfo.DefaultTitle;
            File = new SaveFileBin(Path.Combine(AppWork.SaveFolder, "Example.bin"));
            File.Load();
            File.GetPartition("Example").Add(Saved);

            // The capture stage on the video server; the saved input, else the least used one.
            FDExtPreview.Instance.Create();
            var entry = FDExtPreview.Instance.Find(Saved.Input.Val) ?? FDExtPreview.Instance.FindLeastUsed();
            Saved.Input.Val = entry?.Info.UniqueName;
            Bind = new PreviewBindName(Saved.Input.Val, entry?.Info.FriendlyName, Preview);

            // The GPI inputs, each bound by name and polled.
            SLGPIFace.Instance.Init();
            Gpis = SLGPIFace.Instance.InputBool.Select(g => { var b = new GPIInputBoolBindName(); b.SetName(g.Name, true); return b; }).ToArray();
            Timer.Tick += (s, e) => GpiText.Text = string.Join("\n", Gpis.Select(g => g.Name + ": " + (g.GetState() == true ? "up" : "down")));
            Timer.Start();

            var panel = new StackPanel();
            panel.Children.Add(Preview);
            panel.Children.Add(GpiText);
            Content = panel;
            Closed += (s, e) => Close_();
        }

        void Close_()
        {
            Timer.Stop();
            foreach (var g in Gpis) g.Close();
            SLGPIFace.Instance.Close();
            Bind.Close();
            FDExtPreview.Instance.Close();
            File.Save();
            DumpFile.Close();
        }
    }
}
