/*
 * Plays a media file in a small preview pane, sends files or live input to the current output
 * device, and animates the take button while a switch runs. ShowFilePreview opens the file in
 * Movie, sets the slider range and starts the preview timer, whose tick pulls frames through
 * GetNextShot and draws them with DrawPreviewFrame. Button clicks, hotkeys and the take button all
 * go through button_Click and VideoReaction, which hand off to Play. Before output,
 * CheckAndInitCurVideoDevice checks the device, and a file the player reports as E_PENDING is
 * retried by a timer. The shared field WaitingForEndOfAnimation holds true while the take
 * animation runs, or the last clicked sender, which is replayed when the animation completes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Interop;

using MovieListLibraryLib;
using MivaRia;
using EvveVex;
using SLTMPlaybackLib;

namespace FDMixer
{
    // Interaction logic for MainWindow.xaml
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Runs on each preview timer tick. It drops ticks that come faster than the source frame
        /// rate, fetches the next frame, copies per-channel peak levels into the sound indicator,
        /// draws the frame with its shot number and moves the slider forward in batches. Exceptions
        /// are only traced, so the timer keeps firing.
        /// </summary>
        void dt_PreviewFile_Tick(object sender, EventArgs e) // прочитанная запись или следующий кадр
        {
            try
            {
                FuncTrace(true);

                bool bOk = false; // кадр получен

                // SliderStepLen is recalculated only while the slider sits at 0. For example, a
                // Maximum of 1000 gives 5, so the slider jumps by 5 after every fifth frame. A
                // Maximum of 100 gives 0.5, so it moves by 1 on every frame.
                if (sld_PreviewSlider.Value == 0) // если просматриваем сначала файла...
                    SliderStepLen = sld_PreviewSlider.Maximum / 200.0; // вычисляем, на сколько нужно увеличивать слайдер после получения каждого кадра для обеспечения плавной работы слайдера

                // проигрывание 1-кадрового фильма происходит другим способом
                if (Movie.m_Movie_Info._type == SLTMMovieType.SLTM_MOVIE_TYPE_SINGLE_FRAME &&
                    Movie.movie.CurrentShot > 0)
                    return;

                // The minimum gap between accepted ticks is one frame's length, as
                // ConvertTime.GetMsCount gives it for the source frame rate. If that is 40 ms, a
                // tick that arrives 30 ms after the last accepted one is skipped.
                DateTime dtmShot = DateTime.Now;
                // A default DateTime has zero Ticks, so the first tick after dtmLastShot is
                // cleared is never throttled.
                if (dtmLastShot.Ticks > 0)
                {
                    TimeSpan t = dtmShot - dtmLastShot;
                    if (t < TimeSpan.FromMilliseconds(ConvertTime.GetMsCount(1, Movie.m_Movie_Info._srcFrameRate)))
                    {
                        Trace(DbgT.Timer, "VideoTimer_PreviewFile_Tick - SKIP");
                        return; // интервал слишком мал
                    }
                }
                // The timestamp is stored before the frame is fetched, so a failed fetch still
                // counts toward the throttling gap.
                dtmLastShot = dtmShot;

                BitmapSource imageSource;
                // imageSource holds a usable frame only when this returns true. On false,
                // Movie.HResult tells which branch below runs.
                bOk = Movie.GetNextShot(out imageSource);

                // This replaces the file name that ShowFilePreview put into the slider's Tag with
                // the preview timer object.
                sld_PreviewSlider.Tag = dt_PreviewFile;
                if (!bOk)
                {
                    if (Movie.HResult == 1)
                    {
                        StopVideoTimer(); // Таймер запущен не будет, после завершения предыдущего выполнения.
                        return;
                    }

                    // For HResult 16 or 64 the slider is moved one step toward Maximum and the
                    // timer keeps running. Any other failure code just leaves the last frame on
                    // screen until the next tick.
                    if (Movie.HResult == 16 || Movie.HResult == 64)
                    {
                        // перевести на последний кадр
                        if (sld_PreviewSlider.Value < sld_PreviewSlider.Maximum)
                            sld_PreviewSlider.Value += 1;
                    }

                    return;
                }

                //== Громкость правого и левого каналов
                int iChs = Movie.ChannelsMaximums.Count();
                // With fewer than three channels the indicator shows English bars only. With three
                // or more it shows Both.
                si_PreviewRegion.ShowLRCaptions = true;
                if (iChs < 3)
                    si_PreviewRegion.LanguageBars = SoundIndicator.LangBars.English;
                else
                    si_PreviewRegion.LanguageBars = SoundIndicator.LangBars.Both;
                // The copy is clamped to the number of indicator slots. Four channels with two
                // slots copy only channels 0 and 1.
                if (iChs > si_PreviewRegion.Volumes_Int16.Count)
                    iChs = si_PreviewRegion.Volumes_Int16.Count;
                for (int iCh = 0; iCh < iChs; iCh++)
                {
                    si_PreviewRegion.Volumes_Int16[iCh] = Movie.ChannelsMaximums[iCh];
                }
                Trace(DbgT.PlayFile, "Preview sound: {0}, {1}", 1, si_PreviewRegion.Volumes_Int16[0], si_PreviewRegion.Volumes_Int16[1]);
                //==

                DrawPreviewFrame(this.img_PreviewFile, imageSource, Movie.movie.CurrentShot);

                // AllowSliderSet is false only while this code moves the slider itself, and it is
                // set back to true right after.
                AllowSliderSet = false;
                SliderStep += 1;
                // SliderStep counts frames since the last slider move. Once it reaches
                // SliderStepLen, the whole count is added to the slider and the count restarts
                // from 0.
                if (SliderStep >= SliderStepLen)
                {
                    sld_PreviewSlider.Value += SliderStep;
                    SliderStep = 0;
                }
                AllowSliderSet = true;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <param name="CurrentShot">Номер кадра в фильме - корректируется статус бар "Осталось до конца видео". Это После public delegate void CallBackMethodDelegate(string sStatusStr, int CurrentShot).</param>
        public void DrawPreviewFrame(Image img_Preview, ImageSource image, int CurrentShot = -1, bool Flip = true)
        {
            // Puts the image into the given Image control, flipped vertically unless Flip is
            // false. When the target is the output image it also refreshes the remaining-time
            // text, and when it is the file preview it refreshes the elapsed time and shot number.
            try
            {
                FuncTrace(true);

                // InteropBitmap.Invalidate makes WPF redraw the bitmap from its backing memory, so
                // new pixels written into a reused bitmap appear on screen.
                if (image is InteropBitmap)
                    ((image as InteropBitmap)).Invalidate();

                img_Preview.Source = image;

                // ScaleTransform(1, -1) mirrors the image vertically. Because it is applied as a
                // LayoutTransform, layout measures the control after the flip.
                ScaleTransform st = Flip ? new ScaleTransform(1, -1) : new ScaleTransform(1, 1);
                img_Preview.LayoutTransform = st;

                // оставшееся время
                if (img_Preview == img_PreviewOut)
                {                    
                    // d stays -1 when the cast or the call throws, and in that case tbl_RestTime
                    // keeps its previous text. The value shown is the return value of
                    // get_RestDuration.
                    double d = -1, restDuration;
                    try
                    {
                        d = ((ISLTMVideoPlayer3)Playback.CurrentVideoDevice.Device).get_RestDuration(out restDuration);
                    }
                    catch (Exception) { }
                    if (d != -1)
                    {
                        // The seconds are added to a default DateTime and shown as a time of day
                        // plus tenths. For example, 75.36 s becomes 0:01:15 followed by ".3" (the
                        // hour form depends on culture). A span of 24 hours or more wraps around,
                        // because only the time part is printed.
                        DateTime dtd = new DateTime();
                        DateTime xx = dtd.AddSeconds(d);
                        string str = String.Format("{0:T}.{1,1:d1}", xx, xx.Millisecond / 100);
                        tbl_RestTime.Text = str;
                    }
                }
                
                // в строке предварительного просмотра текст [число] - отображается выполнение видео (в мс и кадрах)
                if (CurrentShot != -1 && img_Preview == img_PreviewFile)
                {
                    // Elapsed time is the full duration divided by the shot count, times
                    // (CurrentShot + 1). If the quotient is 0.04 s per shot, shot 49 gives 2.0 s,
                    // and the text becomes 0:00:02.00 followed by [49].
                    double totalms = Movie.m_Movie_Info._fullDuration / Movie.m_Movie_Info._durationShots * (CurrentShot + 1);
                    // When there are no shots, the computed value is thrown away and 0 is shown.
                    if (Movie.m_Movie_Info._durationShots == 0)
                        totalms = 0;
                    DateTime dtd = new DateTime();
                    DateTime xx = dtd.AddSeconds(totalms);
                    // Millisecond / 10 gives hundredths and is padded to two digits, so 2.07 s
                    // shows as ".07".
                    string str = String.Format("{0:T}.{1, 2:d2}", xx, xx.Millisecond / 10);
                    tb_PreviewFrames.Text = string.Format("{0} [{1}]", str, CurrentShot);
                }

                //== Может быть, пора показывать нижнюю панель
                double asda = img_Preview.ActualHeight;
                double asdb = img_Preview != img_PreviewFile ? gr_ButtonPanelUnderfloor.ActualHeight : gr_LayoutRoot.RowDefinitions[4].ActualHeight;

                // The preview grid is made visible the first time the file preview image reports a
                // non-zero height.
                if (img_Preview.ActualHeight != 0 && img_Preview == img_PreviewFile &&
                    gr_PreviewFile.Visibility != Visibility.Visible)
                    gr_PreviewFile.Visibility = Visibility.Visible;
                //==
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// Stops the preview timer, opens the file in Movie at the device's target frame rate,
        /// writes the FourCC and duration into tb_Preview, sets the slider range from the marks,
        /// and then starts the preview timer. It returns false only when Movie.Init fails; after an
        /// exception it still returns true.
        /// </summary>
        bool ShowFilePreview(string sFileName, clFileMarks Marks)
        {
            try
            {
                FuncTrace(true);

                Trace(DbgT.AppOperation, sFileName);

                StopVideoTimer();

                // The device's target frame rate is assigned to Movie before Movie.Init opens the
                // file.
                Movie.FrameRate = Playback.CurrentVideoDevice.TargetParams.m_FrameRate;

                if (!Movie.Init(sFileName, Marks, true))
                    return false;

                // в строке предварительного просмотра отображается длительность видео - в секундах и в кадрах
                string FourCC = clMovieFile.FourCC_to_String(Movie.m_Movie_Info._srcFOURCC);

                // Если FourCC не валидный, заменяем его пробелом
                for (int iChr = 0; iChr < FourCC.Length; iChr++)
                {
                    char ch = FourCC[iChr];
                    // Any character outside 0x20 to 0x7F becomes a space. Replace swaps every
                    // occurrence of that character but keeps the length, so the loop index stays
                    // valid.
                    if (ch < ' ' || ch > '\x7f')
                        FourCC = FourCC.Replace(ch, ' ');
                }

                FourCC = FourCC.ToUpper();

                DateTime dtd = new DateTime();
                DateTime xx = dtd.AddSeconds(Movie.m_Movie_Info._fullDuration);
                // The full duration is shown with hundredths, followed by Movie.movie.duration in
                // square brackets.
                string str1 = String.Format("{0:T}.{1, 2:d2} [{2}]", xx, xx.Millisecond / 10, Movie.movie.duration);

                tb_Preview.Text = FourCC + " " + str1;
                // устанавливаем верхнюю границу слайдера
                if (Marks.In == 0 && Marks.Out == 0)
                {
                    sld_PreviewSlider.Minimum = 0;
                    // With no marks the slider spans the whole file, and a single-frame movie gets
                    // a Maximum of 1.
                    sld_PreviewSlider.Maximum = (Movie.m_Movie_Info._type == SLTMMovieType.SLTM_MOVIE_TYPE_SINGLE_FRAME) ? 1 : Convert.ToInt32(Movie.m_Movie_Info._durationShots);
                }
                else
                {
                    // When marks are set, the In and Out times are turned into shot numbers with
                    // ConvertTime.GetShotsCount, and those become the slider's bounds.
                    sld_PreviewSlider.Minimum = Convert.ToInt32(ConvertTime.GetShotsCount(Marks.In));
                    sld_PreviewSlider.Maximum = Convert.ToInt32(ConvertTime.GetShotsCount(Marks.Out));
                }

                sld_PreviewSlider.Value = sld_PreviewSlider.Minimum;

                sld_PreviewSlider.Tag = sFileName; // по задаче 5625
                // A zero slider value is what makes the next tick recompute SliderStepLen.
                sld_PreviewSlider.Value = 0;

                int i_FrameDuration = Convert.ToInt32(1000.0 / Movie.m_Movie_Info._srcFrameRate);

                Playback.StopLayerPreview();

                DateTime dtmCurTime = DateTime.Now;
                // Preview starts are spaced at least one second apart. If the last start was 0.3 s
                // ago, the wait timer is set to 0.7 s and the preview begins on its tick.
                TimeSpan tsElapsed = dtmCurTime - dtm_LastStart;
                if (tsElapsed < TimeSpan.FromSeconds(1))
                {
                    dt_WaitForPreviewStarts.Interval = TimeSpan.FromSeconds(1) - tsElapsed;
                    // The handler is removed before being added, so it stays attached only once
                    // however often this path runs.
                    dt_WaitForPreviewStarts.Tick -= dt_WaitForPreviewStarts_Tick;
                    dt_WaitForPreviewStarts.Tick += dt_WaitForPreviewStarts_Tick;
                    dt_WaitForPreviewStarts.Start();

                    // This returns before the preview timer runs. dt_WaitForPreviewStarts_Tick
                    // starts it later.
                    return true;
                }
                else
                {
                    // dtm_LastStart is recorded on both paths, here and in the wait timer's tick,
                    // so the one-second spacing also counts delayed starts.
                    dtm_LastStart = dtmCurTime;
                    Trace(DbgT.PlayFile, "Простой старт");
                    StartVideoTimer();
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }

            // Reached only when an exception was caught above.
            return true;
        }

        /// <summary>
        /// One-shot handler. It stops its own timer, records the start time and starts the preview
        /// timer.
        /// </summary>
        private void dt_WaitForPreviewStarts_Tick(object sender, EventArgs e)
        {
            FuncTrace(true);
            dt_WaitForPreviewStarts.Stop();
            dtm_LastStart = DateTime.Now;
            Trace(DbgT.PlayFile, "Старт по таймеру: Интервал {0}", 1, dt_WaitForPreviewStarts.Interval);
            StartVideoTimer();

            FuncTrace(false);
        }

        /// <summary>
        /// Queues an OK dialog on the UI dispatcher and then runs PostMethod after it closes. A
        /// message already shown once is suppressed unless UnconditionallyShow is set. Without
        /// waTransNeed the message is shown in its current translation; sAddInfo (details such as
        /// an exception text) goes into the tooltip.
        /// </summary>
        public void ShowMessageViaInoke(TransString Message, string Caption = "", Delegate PostMethod = null, bool UnconditionallyShow = false, string ToolTip = "", bool waTransNeed = true, string sAddInfo = "")
        {
            // When translation is not wanted, the message is replaced by an untranslatable
            // TransString built from its current Translation text.
            if (!waTransNeed) Message = TransString.Untranslatable(Message.Translation);
            // sAddInfo is appended to any existing tooltip on a new line. A tooltip "a" with info
            // "x" gives "a\nx", and an empty tooltip gives just "x".
            if (!string.IsNullOrEmpty(sAddInfo)) ToolTip = ToolTip == "" ? sAddInfo : ToolTip + "\n" + sAddInfo;
            try
            {
                FuncTrace(true);

                // Не показывать сообщения, уже показанные хотя бы раз
                if (ShownMessages.IndexOf(Message) != -1 && !UnconditionallyShow)
                    return;

                // BeginInvoke only queues the dialog, so this method returns before the dialog
                // opens.
                System.Windows.Threading.Dispatcher d = System.Windows.Application.Current.Dispatcher;

                d.BeginInvoke(new Action(() =>
                {
                    FuncTrace(true);

                    DialogBox dlg = new DialogBox(Caption, Message, this, ToolTip);
                    dlg.Buttons = MessageBoxButton.OK;
                    dlg.ShowDialog();

                    // PostMethod is called through DynamicInvoke with no arguments after the modal
                    // dialog closes, so it must be a parameterless delegate.
                    if (PostMethod != null)
                        PostMethod.DynamicInvoke();
                    FuncTrace(false);
                }), null);

                // The message is recorded as shown as soon as it is queued, so a repeat call made
                // before the dialog opens is also suppressed.
                ShownMessages.Add(Message);
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// Checks the current video device. An unlicensed device gets a message and the
        /// device-select dialog. A device that is missing, not initialized or flagged by
        /// ConditionForFail is reinitialized, or the file-open error is reported. It then
        /// optionally fills the hardware list and refreshes the buttons. It returns false only from
        /// the failure branches.
        /// </summary>
        public bool CheckAndInitCurVideoDevice(bool? FillHwList = null, bool ConditionForFail = false, bool RefreshButtons = false)
        {
            try
            {
                FuncTrace(true);

                Trace(DbgT.PlayFile | DbgT.PlayRegion, "Playback.CurrentVideoDevice", 3,
                                                        Playback.CurrentVideoDevice == null ?
                                                        "null" :
                                                        Playback.CurrentVideoDevice.DeviceName + ", IsValid = " + Playback.CurrentVideoDevice.IsValid.ToString());

                // Проверка валидности выбранного CurrentVideoDevice
                if (Playback.CurrentVideoDevice != null && !Playback.CurrentVideoDevice.IsLicensed)
                {
                    TransString s = ts_CannotInitVideodevice + ts_BecauseItHasNoLicense;
                    string caption = "";
                    ShowMessageViaInoke(s, caption, new Action(() => { ShowDeviceSelectDialog(Playback.CurrentVideoDevice); }) );
                    return false;
                }

                if (Playback.CurrentVideoDevice == null || !Playback.CurrentVideoDevice.IsInitialized || ConditionForFail)
                {
                    // Ошибка при открытии файла, если Condition = true
                    if (ConditionForFail && Playback.CurrentVideoDevice != null && Playback.CurrentVideoDevice.Device != null)
                    {
                        ShowMessageViaInoke(ts_Cannotopenfile + " (" + Playback.sLastException + ")");

                        Trace(DbgT.FileOperation, Playback.sLastException, 3);
                        return false;
                    }

                    bool res = Playback.InitDevice();

                    if (!res)
                    {
                        // The device name gets a leading space so it reads correctly after the
                        // message text. With no device, the translated "not defined" text is used
                        // instead.
                        string device = Playback.CurrentVideoDevice != null ? " " + Playback.CurrentVideoDevice.DeviceName : ts_BecauseItNotDefined.Translation;
                        // Делаем устройство невалидным, чтобы показать диалог
                        if (Playback.CurrentVideoDevice != null)
                            Playback.CurrentVideoDevice.IsValid = false;

                        // RefreshButtons is passed as UnconditionallyShow, so when it is set this
                        // message shows even if it was shown before. Because the device is marked
                        // invalid just above, ShowDeviceSelectDialog leaves it out of the list.
                        ShowMessageViaInoke(ts_CannotInitVideodevice + device, "", new Action(() => { ShowDeviceSelectDialog(Playback.CurrentVideoDevice); }) , RefreshButtons);
                        return false;
                    }

                    if (!Playback.CheckLocking())
                    {
                        ShowMessageViaInoke(ts_Device.Translation + " " + Playback.CurrentVideoDevice.DeviceName + " " + ts_hasnolicenseforFDMixerapplication.Translation, "",
                            new Action(() => { ShowDeviceSelectDialog(Playback.CurrentVideoDevice); }));
                        // This device is marked invalid after the lock check fails. The dialog was
                        // queued, not shown, so when it opens it skips this device.
                        Playback.CurrentVideoDevice.IsValid = false;
                        return false;
                    }
                }

                // bFirstRun is cleared once the device has passed the checks, and also when the
                // device dialog opens.
                bFirstRun = false;

                Trace(DbgT.AppOperation, "CurrentVideoDevice: ", 0, Playback.CurrentVideoDevice.DeviceName);

                // When FillHwList is null the hardware list is left alone. Otherwise its value is
                // passed to FillHwVideoList.
                if (FillHwList != null)
                    Playback.FillHwVideoList(null, FillHwList.Value);

                // A device with no regions gets a message but still counts as success. Buttons are
                // refreshed only when RefreshButtons is set.
                if (Playback.CurrentVideoDevice != null && !Playback.CurrentVideoDevice.HasRegions)
                {
                    string device = Playback.CurrentVideoDevice != null ? " " + Playback.CurrentVideoDevice.DeviceName : ts_BecauseItNotDefined.Translation;
                    ShowMessageViaInoke(device + ts_Hasnoavailablevideolines, "");

                    if (RefreshButtons)
                        RefreshButtonsStatus();

                    return true;
                }

                // Once the configuration is loaded, buttons are refreshed only when the caller
                // asks for it.
                if (ConfigLoaded && !RefreshButtons)
                    return true;

                RefreshButtonsStatus();

                return true;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }

            return true;
        }

        /// <summary>
        ///  Показывает диалог выбора устройства и, после выбора, перезапускает систему.
        /// </summary>
        /// <param name="InvalidVD">Устройство, которое перечислено в основном меню, но оказалось неинициализируемым. Будет показано, но не будет выбираться.</param>
        void ShowDeviceSelectDialog(stVideoDevice InvalidVD)
        {
            // The dialog is queued on the dispatcher, so the method returns before the user picks
            // a device.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    FuncTrace(true);

                    bFirstRun = false;

                    // Devices are searched for only when the output list is empty.
                    if (w_Main.Playback.VideoOutDevices.Count == 0)
                        Playback.FindDevices();

                    ListBoxItem lbi = null;
                    w_SelectDevice.lb_Select.Items.Clear();
                    foreach (stVideoDevice vd in Playback.VideoOutDevices)
                    {
                        // Invalid devices are left out, so InvalidVD appears only if it is still
                        // valid, and then it is listed but disabled.
                        if (!vd.IsValid)
                            continue;

                        lbi = new ListBoxItem() { Content = vd.DeviceName, Tag = vd };
                        w_SelectDevice.lb_Select.Items.Add(lbi);
                        if (InvalidVD != null && vd.DeviceName == InvalidVD.DeviceName)
                            lbi.IsEnabled = false;
                    }

                    // The OK handler does nothing until an item is selected. It then finds the
                    // first menu item whose device name matches the selection, checks it and
                    // closes the dialog.
                    w_SelectDevice.b_OK.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs e)
                    {
                        if (w_SelectDevice.lb_Select.SelectedItem == null)
                            return;

                        foreach (object o in w_Main.mi_VideoDevices.Items)
                        {
                            if (o is MenuItem)
                            {
                                MenuItem mi = o as MenuItem;
                                // Every MenuItem under mi_VideoDevices is expected to carry an
                                // stVideoDevice in its Tag.
                                if ((mi.Tag as stVideoDevice).DeviceName == ((w_SelectDevice.lb_Select.SelectedItem as ListBoxItem).Tag as stVideoDevice).DeviceName)
                                {
                                    mi.IsChecked = true;
                                    w_SelectDevice.Close();

                                    break;
                                }
                            }
                        }
                    });

                    w_SelectDevice.ShowDialog();
                }
                catch (Exception ex)
                {
                    Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
                }
                finally
                {
                    FuncTrace(false);
                }
            }), null);
        }

        // Функция обновления состояния кнопок
        void RefreshButtonsStatus()
        {
            // Sets each button's enabled state for the current device. Live buttons are disabled
            // and File buttons are left as they are. Any other button that has an AffectedButton
            // is enabled only if the device has a hardware region with the same non-empty name,
            // and, when its VideoLine.ID is not -1, if that ID is also found by
            // GetVLI_by_ID_in_VLinesAndRegions.
            try
            {
                FuncTrace(true);

                if (Playback.CurrentVideoDevice == null)
                    return;

                foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
                {
                    if (bp.Source == SourceType.Live)
                    {
                        bp.ButtonEnabled = false;
                        continue;
                    }
                    else if (bp.Source != SourceType.File && bp.AffectedButton != null)
                    {
                        bool blnValidRegion = false;
                        foreach (stRegionInfo ri in Playback.CurrentVideoDevice.HwRegions)
                        {
                            // Regions with an empty name never match, even if the button's region
                            // name is also empty.
                            if (ri.RegName == "" || ri.RegName != bp.VideoLine.RegName)
                            {
                                continue;
                            }

                            if (bp.VideoLine.ID != -1 && Playback.CurrentVideoDevice.GetVLI_by_ID_in_VLinesAndRegions(bp.VideoLine.ID) == null)
                            {
                                continue;
                            }

                            blnValidRegion = true;
                            break;
                        }

                        // RegionIsValid always ends up the same as ButtonEnabled for these
                        // buttons.
                        bp.ButtonEnabled = blnValidRegion;
                        bp.RegionIsValid = blnValidRegion;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        // проиграть после паузы
        void dt_RepeatAfter_E_Pending_Tick(object sender, EventArgs e)
        {
            // Retry step for files that returned E_PENDING. The timer is stopped first, and the
            // playing object stored in its Tag either gets another ShowFileOnDevice attempt or,
            // once AttemptsCount equals 10, gets an error with the last playback exception.
            try
            {
                FuncTrace(true);

                dt_RepeatAfter_E_Pending.Stop();

                clPlayingObj po = dt_RepeatAfter_E_Pending.Tag as clPlayingObj;

                if (po.AttemptsCount == 10)
                {
                    po.ErrorOccured(po, ts_Cannotopenfile + "(" + Playback.sLastException + ", AttemptsCount=" + po.AttemptsCount + ")");

                    Trace(DbgT.FileOperation, Playback.sLastException, 3);

                    return;
                }
                else
                {
                    // The count grows by one before each new attempt. A new E_PENDING restarts
                    // this timer from ShowFileOnDevice.
                    po.AttemptsCount++;
                    ShowFileOnDevice(po);
                }
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// Prepares the button's file between its In and Out marks, checks the device, and shows
        /// the prepared video. On success it animates the take button until the switch finishes and
        /// raises PlayngStarted. It returns false for a missing file name, a running transition,
        /// E_PENDING, a failed preparation or a failed device check.
        /// </summary>
        bool ShowFileOnDevice(clPlayingObj po)
        {
            try
            {
                FuncTrace(true);

                Trace(DbgT.PlayFile, po.bp.FileName, 7);

                if (po.bp.FileName == "" || po.bp.FileName == null)
                {
                    if (po.ErrorOccured != null)
                        po.ErrorOccured(po, ts_SourceFileNotDefined);
                    return false;
                }

                // While the player is in a transition, the request is dropped without calling
                // ErrorOccured.
                if (Playback.IsPlayerInTransition)
                    return false;

                double difMs_InPoint_FullDuration = 0;
                bool initOk = Playback.PreparePlayback(po.bp.FileName, po.bp.Marks.In, po.bp.Marks.Out, out difMs_InPoint_FullDuration);
                // A file the player is not ready for yet (E_PENDING) is tried again after a pause.
                if (!initOk && Playback.LastHResult == clPlaybackLib.E_PENDING)
                {
                    // The playing object travels to the retry tick in the timer's Tag. While this
                    // timer runs, VideoReaction ignores new requests.
                    dt_RepeatAfter_E_Pending.Tag = po;
                    dt_RepeatAfter_E_Pending.Start();
                    return false;
                }
                // When preparation fails and there is no ErrorOccured handler, execution goes on
                // to CheckAndInitCurVideoDevice with ConditionForFail set, which shows the error
                // as a message instead.
                if (!initOk && po.ErrorOccured != null)
                {
                    po.ErrorOccured(po, Playback.sLastException);
                    return false;
                }

                if (!CheckAndInitCurVideoDevice(null, !initOk))
                    return false;

                // The automatic preview start is stopped before the prepared video is shown.
                Playback.dt_AutoStartPlayingPreview.Stop();

                // The null is cast to stVideoDevice to choose that overload of ShowPreparedVideo.
                if (Playback.ShowPreparedVideo((stVideoDevice)null))
                {
                    AnimateTakeButton(Playback.SwitchLines.PrepareFinish_Time);

                    if (po.PlayngStarted != null)
                        po.PlayngStarted(po);
                }
                
                // This returns true even when ShowPreparedVideo fails. In that case no animation
                // runs and PlayngStarted is not raised.
                return true;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }

            return true;
        }

        /// <summary>
        /// Shows a live source after the device check. It copies the sound line ID and volume into
        /// the button's video line, then shows the prepared video and animates the take button for
        /// the number of milliseconds it returns.
        /// </summary>
        bool ShowLiveVideo(clPlayingObj po)
        {
            try
            {
                FuncTrace(true);

                if (!CheckAndInitCurVideoDevice())
                    return false;

                // The sound line and volume have to be set on the video line before
                // ShowPreparedVideo.
                po.bp.VideoLine.SelectedSLineID = po.bp.SoundLine.ID;
                po.bp.VideoLine.VolumeDb = po.bp.VolumeDb;

                Playback.dt_AutoStartPlayingPreview.Stop();

                int start = 0;
                bool ok = Playback.ShowPreparedVideo(out start);
                if (ok)
                {
                    AnimateTakeButton(start);
                    po.PlayngStarted(po);
                }
                else
                {
                    po.ErrorOccured(po, Playback.sLastException);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }

            return true;
        }

        /// <summary>
        /// Анимирует полосу на кнопке проигрывания до указанного момента окончания.
        /// </summary>
        /// <param name="dt_Finish"></param>
        void AnimateTakeButton(DateTime dt_Finish)
        {
            // Turns a finish time into a duration. A finish 1.5 s away animates for 1500 ms, and a
            // finish already past starts no animation.
            DateTime dtNow = DateTime.Now;

            if (dtNow < dt_Finish)
                AnimateTakeButton((int)(dt_Finish - dtNow).TotalMilliseconds);
        }

        /// <summary>
        /// Помимо этой функции есть функция, которая анимирует полоску на кнопке проигрывания до момента окончания: "void AnimateTakeButton(DateTime dt_Finish)"
        /// </summary>
        /// <param name="MsCount"></param>
        void AnimateTakeButton(int MsCount)
        {
            // Sweeps the b_Take_Rect width from 0 to just under the take grid's width over MsCount
            // milliseconds. WaitingForEndOfAnimation is set to true so button_Click holds clicks
            // until myDoubleAnimation_Completed runs. A negative MsCount does nothing.
            try
            {
                FuncTrace(true);

                if (MsCount < 0)
                    return;

                if (WaitingForEndOfAnimation != null)
                {
                    Button butX = WaitingForEndOfAnimation as Button;
                }

                // A bool true means an animation is running with no click waiting. button_Click
                // replaces it with the clicked sender.
                WaitingForEndOfAnimation = true;

                if (myDoubleAnimation == null)
                {
                    myDoubleAnimation = new DoubleAnimation();
                    myDoubleAnimation.From = 0;
                    // With AutoReverse, one iteration is a forward pass followed by a reverse
                    // pass. A RepeatBehavior of 0.5 keeps only the forward pass, so the width
                    // grows once and then Completed fires.
                    myDoubleAnimation.AutoReverse = true;
                    myDoubleAnimation.RepeatBehavior = new RepeatBehavior(0.5);
                    myDoubleAnimation.Completed += myDoubleAnimation_Completed;
                }
               
                // Ширина элемента b_Take_Rect должна быть немного меньше ширины родительского элемента b_Take_Grid.
                b_Take_Rect.Width = b_Take_Grid.ActualWidth - 2;

                // При расчётах альтернативных вариантов анимации, более математически верным является использование ширины родительского элемента b_Take_Grid.ActualWidth.
                myDoubleAnimation.To = b_Take_Grid.ActualWidth-2;

                // The sweep takes exactly MsCount. For example, 1500 gives a 1.5 s sweep, and 0
                // jumps straight to the end.
                myDoubleAnimation.Duration = TimeSpan.FromMilliseconds(MsCount);
     
                
                // Показать элемент-анимацию. На нём отобразится анимация изменения ширины.
                b_Take_Rect.Visibility = Visibility.Visible;

                // Запуск метода анимации. Переменным Width элемента b_Take_Rect будут установлены значения, вычисленные методом анимации.
                b_Take_Rect.BeginAnimation(WidthProperty, myDoubleAnimation);
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// Таймер опрашивает состояние плеера. Если он проигрывает что-то, при этом анимация подошла к концу, происходит ожидание окончания проигрывания.
        /// </summary>
        void WaitForEndOfTransitionTimer_Tick(object sender, EventArgs e)
        {
            // Polls the player and, once it has left the transition, stops itself and runs the
            // completion logic again.
            if (!Playback.IsPlayerInTransition)
            {
                dt_WaitForEndOfTransition.Stop();

                myDoubleAnimation_Completed(sender, e);
            }
        }

        /// <summary>
        /// Finishes the take animation. It waits while the player is still in a transition, then
        /// hides the bar, resets the output sound indicator and forces a garbage collection. A
        /// click stored in WaitingForEndOfAnimation during the animation is then replayed.
        /// </summary>
        void myDoubleAnimation_Completed(object sender, EventArgs e)
        {
            try
            {
                FuncTrace(true);
                // Если происходит проигрывание видео, ожидать нужно будет по таймеру - т.е. ожидать окончания проигрывания видео.
                // Это происходит в том случае, когда анимация слишком долгая, и видео панель самоочищается во время проигрывания.

                if (Playback.IsPlayerInTransition)
                {
                    // The wait timer calls this handler again once the transition is over.
                    dt_WaitForEndOfTransition.Start();
                    return;
                }

                b_Take_Rect.Visibility = Visibility.Hidden;

                si_PreviewOutRegion.Reset();

                GC.Collect();

                // A non-bool value is a sender that was clicked during the animation. The field is
                // cleared before button_Click so that click is not held again, and a sender equal
                // to CurPlayingObject is not replayed.
                if (WaitingForEndOfAnimation != null && !(WaitingForEndOfAnimation is bool))
                {
                    object otemp = WaitingForEndOfAnimation;
                    WaitingForEndOfAnimation = null;
                    if (otemp != CurPlayingObject)
                        button_Click(otemp, null);
                }
                else 
                    WaitingForEndOfAnimation = null;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        ///  Реакция на событие порождено кнопкой видеопанели или файл-манагера или видеопанели предпроигрывания.
        /// </summary>
        public void VideoReaction(object sender, bool OnlyPreview = false)
        {
            // Routes a click either to Play.Play (direct output) or to Play.Preview. Direct output
            // is chosen when EnterPressed is set or auto-take is checked. Nothing happens while an
            // E_PENDING retry is pending or when the sender is null.
            try
            {
                FuncTrace(true, string.Format("VideoReaction START ({0}, {1})", PrevO2String(sender), OnlyPreview));

                Trace(DbgT.Event, "VideoReaction START ({0}, {1})", 4, PrevO2String(sender), OnlyPreview);

                if (dt_RepeatAfter_E_Pending.IsEnabled)
                    return;

                bool bShowDirect = EnterPressed.SCValue ;

                // Auto-take forces direct output and clears CurPreviewObject, and it does so
                // before the null-sender check.
                if (cb_AutoTake.IsChecked.Value)
                {
                    bShowDirect = true;
                    CurPreviewObject = null;
                }

                if (sender == null)
                    return;

                if (bShowDirect)
                {
                    Play.Play(sender);
                }
                else
                {
                    Play.Preview(sender);
                }
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// Builds a one-line label for tracing. Any object that is not an stRow is cast to
        /// clCustomButton, and line breaks become spaces.
        /// </summary>
        string PrevO2String(object PreviewObject)
        {
            string Prev2Str = "null";
            if (PreviewObject != null)
                Prev2Str = PreviewObject is CustomGrid.stRow ? (PreviewObject as CustomGrid.stRow).Text : (PreviewObject as ucCustomButton.clCustomButton).Text;

            return Prev2Str.Replace('\n', ' ');
        }

        // при показе маленьких файлов повторение файла происходит слишком часто
        void WaitForRestartVideo(object cpo)
        {
            // Creates a new 20 ms timer for each call. It waits until the current shot reaches the
            // movie's duration, then stops and sends cpo through VideoReaction as a normal click.
            DispatcherTimer dt_Wait = new DispatcherTimer();
            dt_Wait.Interval = TimeSpan.FromMilliseconds(20);
            dt_Wait.Tick += new EventHandler(delegate(object s, EventArgs e)
            {
                if (Movie.movie.CurrentShot < Movie.movie.duration)
                    return;

                dt_Wait.Stop();
                VideoReaction(cpo, false);
            });
            dt_Wait.Start();
        }

        // Нажатие кнопок
        public void button_Click(object sender, RoutedEventArgs e)
        {
            // Common entry for button, grid and take clicks. Disabled custom buttons are ignored.
            // During the take animation a different sender is stored for replay and the click ends
            // there, unless the file is too short or the same sender is clicked again. Otherwise
            // the click goes to VideoReaction and the GPI polling timer is started if it is
            // stopped.
            try
            {
                FuncTrace(true, "");

                if (sender is ucCustomButton.clCustomButton && !(sender as ucCustomButton.clCustomButton).IsEnabled)
                    return;

                Trace(DbgT.AppOperation, "button_Click");
                if (WaitingForEndOfAnimation != null)   // анимация кнопки
                {
                    Trace(DbgT.Timer, "WaitingForEndOfAnimation = " + sender.ToString());
                    // For example, if B is clicked while A's animation runs, B is stored and the
                    // method returns, and myDoubleAnimation_Completed clicks B later. Clicking A
                    // again, or any click during a too-short file, falls through to VideoReaction.
                    bool blnSameSender = WaitingForEndOfAnimation == sender;
                    WaitingForEndOfAnimation = sender;
                    if (e != null)
                        e.Handled = true;

                    if (!Playback.IsTooShortFile && !blnSameSender)
                        return;

                    // если файл короткий и анимация из этого файла, то не выходим
                }

                VideoReaction(sender, true);  // реагировать на события; событие порождено кнопкой видеопанели или файл-манагера или видеопанели предпроигрывания

                if (!GPILibrary.dt_QueryGPIState.IsEnabled)
                    GPILibrary.dt_QueryGPIState.Start();
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        public void b_Take_Click(object sender, RoutedEventArgs e)
        {
            // EnterPressed is set first because VideoReaction reads it to choose direct output for
            // CurPreviewObject.
            EnterPressed.Set();
            button_Click(CurPreviewObject, null);
        }

        private void MainWin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                FuncTrace(true);

                Console.WriteLine();

                // В текстовом поле все кнопки работают как обычно
                if (FocusManager.GetFocusedElement(menu_MainMenu) is TextBox)
                    return;

                // Return triggers a take. A plain F1 opens the program's about box. Because WPF
                // reports an Alt-modified key as Key.System, Alt+Shift+F1 falls past the F1 test
                // and is caught by the IsKeyDown check. Any other key is matched against button
                // hotkeys, and the first button whose hotkey is pressed wins.
                if (e.Key == Key.Return)
                    b_Take_Click(null, null);
                else if (e.Key == Key.F1) // show About box
                    ShowAboutBox();
                else if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Shift) && Keyboard.IsKeyDown(Key.F1))
                    EvveVex.AboutBox.ShowAbout();
                else
                {
                    foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
                    {
                        if (bp.HotKey.Count > 0 && bp.HotKey.IsPressed)
                        {
                            // A hotkey with no AffectedButton acts as the take key.
                            if (bp.AffectedButton == null)
                                b_Take_Click(null, null);
                            else
                                button_Click(bp.AffectedButton, null);

                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        #region Resizing panel
        /// <summary>
        /// Sizes the canvas's first child, which must be a Grid, to the canvas's new size.
        /// </summary>
        private void Canvas_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            Canvas C = sender as Canvas;
            Grid G = C.Children[0] as Grid;
            G.Width = e.NewSize.Width;
            G.Height = e.NewSize.Height;
        }
        #endregion

        private void ShowAboutBox()
        {
            try
            {
                SLAbout.Dialog d = new SLAbout.Dialog();
                d.ProgramName = EvveVex.AppInfo.MainAssembly.Name;
                d.ProgramDescr = ts_Multichannel_Videomixer;
                d.VersionNum = ts_Version + ". " + EvveVex.AppInfo.MainAssembly.FileVersion;
                d.CopyrightStr = EvveVex.AppInfo.MainAssembly.Copyright;
                d.CopyrightCompany = EvveVex.AppInfo.MainAssembly.Company + " " + ts_Allrightsreserved;
                d.Show(windowHwnd.Handle, false);
            }
            catch { }
        }

        #region ------------ Menu commands ------------------ //
        /// <summary>
        /// Translations in the settings window are refreshed before it is shown.
        /// </summary>
        private void mi_CommonSettings_Click_1(object sender, RoutedEventArgs e)
        {
            FuncTrace(true);
            EvveVex.TransProxy.RecursiveUpdate(w_CommonSettings);
            w_CommonSettings.Show();
            FuncTrace(false);
        }

        private void mi_About_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutBox();
        }
        #endregion

        private void UpdateMbKb(CustomGrid CG)
        {
            var Tl = EvveVex.TranslationManager.CurrentTranslation;
            foreach (CustomGrid.stRow o in CG.Rows)
            {
            }
        }
    }
}
