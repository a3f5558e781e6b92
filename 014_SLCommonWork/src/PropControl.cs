/*
 * Property-editor rows. PropControl lays a header element and a content element into a
 * three-column Grid: header, a 4-unit gap, then content. Each subclass supplies a header bound one
 * way to Header: a Label, a CheckBox, a Button, or a CheckBox and Button pair. Header clicks go
 * through virtual OnClick methods to plain Action events, so subclasses can act before the event
 * fires. PropFile extends PropButton: its button opens a folder, open-file or save-file dialog
 * chosen by Dialog, stores the result in Path and shows it in a read-only TextBox. It raises Click
 * only after a completed choice or a press of Clear.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvveVex;
using static Common.ExceptionEx;
using static System.Convert;
using static System.Math;
using SW = System.Windows;

namespace SLCommonWork
{
    /// <summary>内容控件的属性 (左键标签和内容右键)</summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class PropControl : ComplexControl
    {
        /// <summary>
        /// Created once in the constructor and added to Visuals. The header and content setters add
        /// and remove their elements in its Children.
        /// </summary>
        public Grid Grid;                                       //网格

        public PropControl()
        {
            Grid = new Grid();                                      //创建网格
            Visuals.Add(Grid);                                  //加入网格
            // SharedSizeGroup lets every row using the group name "PropHeader" share one header
            // width when an ancestor sets Grid.IsSharedSizeScope, so headers line up down a list
            // of properties.
            Grid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "PropHeader" });   //首字符列
            Grid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(4) });                                //横间距
            Grid.ColumnDefinitions.Add(new ColumnDefinition());                                     //内容列
        }
        FrameworkElement _PropHeader;
        public FrameworkElement PropHeader                      //属性表头
        {
            get => _PropHeader;
            // Replacing the header first removes the old element from the grid; null only clears
            // it. Inserting at index 0 keeps the header the first grid child, whatever content is
            // already present.
            set
            {
                if (_PropHeader != null) Grid.Children.Remove(_PropHeader);     //移除表头
                _PropHeader = value;
                if (_PropHeader != null)
                {
                    _PropHeader.HorizontalAlignment = HorizontalAlignment.Right;    //标题右对其
                    _PropHeader.VerticalAlignment = VerticalAlignment.Top;          //标题顶对其
                    Grid.SetColumn(_PropHeader, 0);                                   //表头列
                    Grid.Children.Insert(0, _PropHeader);                           //插入表头
                }
            }
        }
        FrameworkElement _PropContent;
        public FrameworkElement PropContent                     //属性内容
        {
            get => _PropContent;
            // Follows the same replace pattern as PropHeader, but appends the content to the
            // grid's children in the third column (index 2, after the gap).
            set
            {
                if (_PropContent != null) Grid.Children.Remove(_PropContent);       //移除内容
                _PropContent = value;
                if (_PropContent != null)
                {
                    Grid.SetColumn(_PropContent, 2);                                    //内容列
                    Grid.Children.Add(_PropContent);                                //加入网格
                }
            }
        }
        /// <summary>
        /// Assigning Content routes into PropContent. Content that is not a FrameworkElement, such
        /// as a plain string, becomes null and removes any current content element.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            PropContent = newContent as FrameworkElement;
        }
    }

    public class PropLabel : PropControl                        //标签属性
    {
        public System.Windows.Controls.Label Label;             //标签

        public PropLabel()
        {
            Label = new System.Windows.Controls.Label();        //创建标签
            PropHeader = Label;                                 //标签作为标题
            // The label shows this control's Header. OneWay means nothing flows back from the
            // label into Header.
            Label.SetBinding(ContentProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath("Header"),
                    Mode = BindingMode.OneWay
                });                                             //标题绑定
        }
    }

    public class PropCheckBox : PropControl                     //复选框属性
    {
        public System.Windows.Controls.CheckBox CheckBox;      //复选框

        public event Action Click;                              //单击事件

        public PropCheckBox()
        {
            CheckBox = new System.Windows.Controls.CheckBox();  //创建复选框
            PropHeader = CheckBox;                              //复选框作为标题
            CheckBox.SetBinding(ContentProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath("Header"),
                    Mode = BindingMode.OneWay
                });                                             //标题绑定
            // Subscribers see the click only through OnClick, so a subclass override can add work
            // before Click is raised or hold it back.
            CheckBox.Click += CheckBox_Click;                   //注册复选框的点击事件
        }
        private void CheckBox_Click(object sender, SW.RoutedEventArgs e)
        {
            OnClick();
        }
        protected virtual void OnClick()
        {
            Click?.Invoke();
        }
    }

    public class PropButton : PropControl                       //按钮属性
    {
        public System.Windows.Controls.Button Button;           //按钮

        public event Action Click;                              //单击事件

        public PropButton()
        {
            Button = new System.Windows.Controls.Button();      //创建按钮
            PropHeader = Button;                                //按钮作为标题
            Button.SetBinding(ContentProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath("Header"),
                    Mode = BindingMode.OneWay
                });                                             //标题绑定
            Button.Click += Button_Click;                       //注册按钮的点击事件
        }
        private void Button_Click(object sender, SW.RoutedEventArgs e)
        {
            OnClick();
        }
        /// <summary>
        /// PropFile overrides this to run a file dialog first, and raises Click by calling
        /// base.OnClick.
        /// </summary>
        protected virtual void OnClick()
        {
            Click?.Invoke();
        }
    }

    public class PropCheckButton : PropControl                  //复选钮属性
    {
        public System.Windows.Controls.CheckBox CheckBox;       //复选框
        public System.Windows.Controls.Button Button;           //按钮

        public event Action CheckBoxClick;                              //单击事件
        public event Action Click;                              //单击事件

        public PropCheckButton()
        {
            // The check box starts collapsed, so only the button shows until a caller makes
            // CheckBox visible. Its clicks go to CheckBoxClick and the button's go to Click.
            CheckBox = new System.Windows.Controls.CheckBox { Visibility = Visibility.Collapsed }; //创建复选框
            Button= new System.Windows.Controls.Button();       //创建按钮
            StarPanel panel = new StarPanel { Spacing = 4 };    //嵌套面板
            PropHeader = panel;                                 //嵌套面板作为标题
            panel.Add(CheckBox);                                //复选框放下第一个节点
            panel.Add(Button, 1);                               //按钮放下下一个节点
            Button.SetBinding(ContentProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath("Header"),
                    Mode = BindingMode.OneWay
                });                                             //标题绑定
            CheckBox.Click += CheckBox_Click;                   //注册复选框的点击事件
            Button.Click += Button_Click;                       //注册按钮的点击事件
        }
        private void CheckBox_Click(object sender, SW.RoutedEventArgs e)
        {
            OnCheckBoxClick();
        }
        private void Button_Click(object sender, SW.RoutedEventArgs e)
        {
            OnClick();
        }
        protected virtual void OnCheckBoxClick()
        {
            CheckBoxClick?.Invoke();
        }
        protected virtual void OnClick()
        {
            Click?.Invoke();
        }
    }

    public class PropFile : PropButton
    {
        /// <summary>
        /// Order matters: PathChanged treats every value below OpenFile (Folder, OpenFileFolder,
        /// SaveFileFolder) as folder mode.
        /// </summary>
        public enum DialogEnum
        {
            /// <summary>选择文件夹</summary>
            Folder,
            /// <summary>打开文件并选择文件夹</summary>
            OpenFileFolder,
            /// <summary>存储文件并选择文件夹</summary>
            SaveFileFolder,
            /// <summary>打开文件</summary>
            OpenFile,
            /// <summary>存储文件</summary>
            SaveFile
        }
        /// <summary>
        /// Defaults: a Folder dialog, file existence checked on open and overwrite asked on save
        /// (both true), Clear button hidden, Path null.
        /// </summary>
        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog", typeof(DialogEnum), typeof(PropFile),
                new FrameworkPropertyMetadata(DialogEnum.Folder));
        public DialogEnum Dialog
        {
            get => (DialogEnum)GetValue(DialogProperty);
            set => SetValue(DialogProperty, value);
        }
        public static readonly DependencyProperty CheckFileExistProperty =
            DependencyProperty.Register("CheckFileExist", typeof(bool), typeof(PropFile),
                new FrameworkPropertyMetadata(true));
        public bool CheckFileExist
        {
            get => (bool)GetValue(CheckFileExistProperty);
            set => SetValue(CheckFileExistProperty, value);
        }
        public static readonly DependencyProperty OverwritePromptProperty =
            DependencyProperty.Register("OverwritePrompt", typeof(bool), typeof(PropFile),
                new FrameworkPropertyMetadata(true));
        public bool OverwritePrompt
        {
            get => (bool)GetValue(OverwritePromptProperty);
            set => SetValue(OverwritePromptProperty, value);
        }
        public static readonly DependencyProperty ClearButtonProperty =
            DependencyProperty.Register("ClearButton", typeof(bool), typeof(PropFile),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ClearButtonChangedCallback)));
        public bool ClearButton
        {
            get => (bool)GetValue(ClearButtonProperty);
            set => SetValue(ClearButtonProperty, value);
        }
        /// <summary>
        /// Every change of Path, from code, from a dialog or from Clear, goes through
        /// PathChangedCallback and refreshes the text box.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(PropFile),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(PathChangedCallback)));
        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }
        /// <summary>
        /// Used both as the description and as the pattern of the dialog filter built in OnClick.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string), typeof(PropFile));
        public string Filter
        {
            get => (string)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }
        public static readonly DependencyProperty DefaultExtProperty =
            DependencyProperty.Register("DefaultExt", typeof(string), typeof(PropFile));
        public string DefaultExt
        {
            get => (string)GetValue(DefaultExtProperty);
            set => SetValue(DefaultExtProperty, value);
        }

        /// <summary>
        /// Optional. When set, SetFilter gets each dialog, after the dialog's own Filter is
        /// assigned, together with Filter.
        /// </summary>
        public FilterList FilterList;
        static TransString mClear = "#Clear";
        System.Windows.Controls.TextBox Text;   //文本
        System.Windows.Controls.Button Clear;   //按钮

        public PropFile()
        {
            Text = new System.Windows.Controls.TextBox { IsReadOnly = true };   //创建文本
            // FindResource throws when the application resources have no "Style_BeamsButton" key.
            Clear = new System.Windows.Controls.Button { Style = (Style)Application.Current.FindResource("Style_BeamsButton") };  //创建按钮
            Clear.Trans().ToolTip = mClear;                                    //翻译
            Clear.Visibility = Visibility.Collapsed;                            //清除钮
            StarPanel panel = new StarPanel { Spacing = 4 };    //嵌套面板
            PropContent = panel;                                //嵌套面板作为内容
            panel.Add(Clear);                                   //清除钮点下第一个节点
            panel.Add(Text, 1);                                 //文本点下第二个节点
            Clear.Click += Clear_Click;                        //注册清除钮的点击事件
        }
        /// <summary>
        /// Clears Path and calls PropButton.OnClick directly, so Click fires without this class's
        /// override opening a dialog.
        /// </summary>
        private void Clear_Click(object sender, SW.RoutedEventArgs e)
        {
            Path = null;
            base.OnClick();
        }
        static void ClearButtonChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropFile)d).ClearButtonChanged();
        }
        void ClearButtonChanged()
        {
            Clear.Visibility = ClearButton ? Visibility.Visible : Visibility.Collapsed;
        }
        static void PathChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropFile)d).PathChanged();
        }
        /// <summary>
        /// The text box is refreshed only here, when Path changes; a later change of Dialog does
        /// not redraw it. Folder modes show the directory part of Path, and file modes show the
        /// full path.
        /// </summary>
        void PathChanged()
        {
            Text.Text = Dialog < DialogEnum.OpenFile ? new Common.PathInfo(Path).Directory : Path; //文件夹在文本中显示
        }
        /// <summary>
        /// The empty override stops PropControl from mapping Content to PropContent, so the panel
        /// built in the constructor stays in the content column.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            //关闭上层的属性内容!
        }
        protected override void OnClick()
        {
            Common.PathInfo pi = new Common.PathInfo(Path);     //取路径信息
            // Filter is both the text before '|' (after SM.New) and the pattern after it. For
            // example, Filter "*.txt" gives SM.New + "*.txt|*.txt".
            string f = SM.New + Filter + '|' + Filter;          //过滤器
            // Each branch returns when its dialog is cancelled, leaving Path unchanged and raising
            // no Click. Only a completed choice reaches base.OnClick.
            switch (Dialog)
            {
                case DialogEnum.Folder:                             //文件夹框
                    string d = Path;
                    // d carries the current Path in and the chosen folder out.
                    if (!Common.FolderBrowserDialog.Show(ref d))    //显示文件夹框
                        return;
                    Path = d.With('\\');                        //为文件夹加尾部斜杠表示是一个文件夹!
                    break;
                case DialogEnum.OpenFileFolder:
                case DialogEnum.OpenFile:
                    // When PathInfo finds no file-name part, the dialog opens in InitialDirectory
                    // with an empty name; otherwise the whole Path is offered as the file name.
                    Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog    //打开文件框
                    {
                        DefaultExt = DefaultExt,
                        Filter = f,
                        CheckFileExists = CheckFileExist,
                        InitialDirectory = pi.Directory,
                        FileName = pi.FileName.IsEmpty()? "": Path
                    };
                    if (FilterList != null) FilterList.SetFilter(ofd, Filter);
                    if (!ofd.ShowDialog().IsTrue())                 //显示文件框
                        return;
                    // OpenFileFolder keeps only the folder of the picked file, with a trailing
                    // backslash; OpenFile keeps the full name.
                    Path = Dialog == DialogEnum.OpenFileFolder ? new Common.PathInfo(ofd.FileName).Directory.With('\\') : ofd.FileName;
                    break;
                case DialogEnum.SaveFileFolder:
                case DialogEnum.SaveFile:
                    // With no file-name part, "noname" is appended as a suggestion, e.g. Path
                    // "C:\out\" gives "C:\out\noname". No overwrite question is asked in
                    // SaveFileFolder mode, where only the folder of the chosen name is stored.
                    Microsoft.Win32.SaveFileDialog sfd =        //保存文件框
                        new Microsoft.Win32.SaveFileDialog
                        {
                            DefaultExt = DefaultExt,
                            Filter = f,
                            OverwritePrompt = OverwritePrompt && Dialog != DialogEnum.SaveFileFolder,
                            FileName = pi.FileName.IsEmpty()? Path + "noname" : Path
                        };
                    if (FilterList != null) FilterList.SetFilter(sfd, Filter);
                    if (!sfd.ShowDialog().IsTrue())                 //显示保存文件框
                        return;
                    Path = Dialog == DialogEnum.SaveFileFolder ? new Common.PathInfo(sfd.FileName).Directory.With('\\') : sfd.FileName;
                    break;
            }
            base.OnClick();
        }
        /// <summary>
        /// Runs the same dialog flow as a button click, so code can open the picker directly.
        /// </summary>
        public void DoClick()
        {
            OnClick();
        }
    }
}
