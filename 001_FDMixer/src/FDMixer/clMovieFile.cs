/*
 * Wraps a MovieListLibraryLib COM movie so frames and audio can be read from a file. Init creates
 * the movie through SLTMMovieCreator and reads its info. When DoPrepare is set, Init keeps the
 * object, allocates a bitmap section sized to the source, and calls PrepareMovie, which applies
 * audio settings and marks, calls PrepareEx and computes ShotSize. The frame readers (GetCurShot,
 * GetNextShot, IncrementShot, GoToShotNumber) use movie and audio as stored by that prepared Init.
 * Failures are mostly reported as a false return with the text in sLastExeption, not as thrown
 * exceptions. CreateBmp turns raw frame memory into a WPF bitmap.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using MovieListLibraryLib;
using Trinet.Networking;
using Trinet.Core.IO.Ntfs;
using MivaRia;
using EvveVex;

namespace FDMixer {
    public class clMovieFile {
        public MovieListLibraryLib.ISLTMMovie7 movie;
        public MovieListLibraryLib.ISLTMMovieAudio audio;
        public MovieListLibraryLib.SLTMMovieInfoEx3 m_Movie_Info = new MovieListLibraryLib.SLTMMovieInfoEx3();
        public MovieListLibraryLib.ShotInfo m_ShotInfo = new MovieListLibraryLib.ShotInfo();
        public MovieListLibraryLib.PrepareInfo m_PrepareInfo = new MovieListLibraryLib.PrepareInfo();
        public MovieListLibraryLib.SLTMMovieCreator MovieCreator = new MovieListLibraryLib.SLTMMovieCreator();
        public double FrameRate = 25;

        public string sLastExeption;
        public int ShotSize;

        private clIBSCollection IBSCollection = new clIBSCollection();
        private stIBS m_IBitmapSection;

        public int HResult;

        public string PreparedFileName;

        public short[] ChannelsMaximums;

        //Получение строки из FourCC
        public static string FourCC_to_String(uint fourcc) {
            string s = "";
            uint c;
            int i = 0;
            // The lowest byte comes first, so 0x64636261 gives "abcd". Every byte, including 0,
            // becomes one char.
            do {
                c = fourcc >> (i++) * 8;
                c &= 0xFF;
                s += (char)c;
            } while (i < 4);
            return s;

        }

        //Получение FourCC из четырех символов строки
        public static uint String_to_FourCC(string sValue) {
            uint tmp_uint;
            //Сумматор байт
            uint uRes = 0;
            int i = 0;
            // This is the inverse of FourCC_to_String: character i fills byte i. The (byte) cast
            // keeps only the low 8 bits of each char, and a string shorter than 4 chars throws
            // IndexOutOfRangeException.
            do {
                tmp_uint = (byte)sValue[i];                                            //Берем один байт
                tmp_uint <<= (i++) * 8;                                                //Сдвиг
                uRes |= tmp_uint;                                                    //Накладываем на результат
            } while (i < 4);                                                        //4 байта

            return uRes;                                                            //Возвращаем результат
        }

        public clMovieFile() {
            // The COM side reads _cb as the structure size, so it must equal the marshaled size.
            m_PrepareInfo._cb = Marshal.SizeOf(m_PrepareInfo);
            m_PrepareInfo._requestedFormatsOrder = new uint[4];
            m_PrepareInfo._requestedFormatsOrder[0] = 8;                                //PF32
            m_PrepareInfo._requestedFormatsOrder[1] = 7;                                //BGR24
            m_PrepareInfo._requestedFormatsOrder[2] = 0xFFFFFFFF;                        //Пусто
            m_PrepareInfo._requestedFormatsOrder[3] = 0xFFFFFFFF;                        //Пусто
            m_PrepareInfo._useSLIni = 1;
        }

        public bool Init(string sFileName, MainWindow.clFileMarks Marks, bool DoPrepare = true) {
            MainWindow.FuncTrace(true);

            try {

                MovieListLibraryLib.SLTMMovieType new_ft = unchecked((MovieListLibraryLib.SLTMMovieType)(-2));

                //Попытка создания файла
                MovieListLibraryLib.ISLTMMovie7 tmp_mov;
                try {
                    // When preparing, the previous COM object is released before creating the next
                    // one, so a failed open leaves movie null.
                    if (DoPrepare && movie != null) {
                        Marshal.ReleaseComObject(movie);
                        movie = null;
                    }
                    // The creator is re-initialised with the current FrameRate on every call.
                    // Convert.ToInt32 rounds, so 29.97 becomes 30 for the integer rate arguments.
                    MovieCreator.Init(FrameRate, System.Convert.ToInt32(FrameRate), 0, 0, 0);
                    tmp_mov = (MovieListLibraryLib.ISLTMMovie7)MovieCreator.CreateMovie(new_ft, sFileName, System.Convert.ToInt32(FrameRate), 0, 0);
                    // _cb must be set before GetInfoEx3 so the callee knows which structure
                    // version it fills. PreparedFileName is filled through ref.
                    m_Movie_Info._cb = Marshal.SizeOf(m_Movie_Info);
                    tmp_mov.GetInfoEx3(ref m_Movie_Info, ref PreparedFileName);
                } catch (Exception e) {
                    sLastExeption = e.ToString();
                    MainWindow.Trace(MainWindow.DbgT.Exception, sLastExeption);
                    return false;
                }

                MainWindow.Trace(MainWindow.DbgT.FileOperation, "CreateMovie: " + sFileName, 5);

                // Without preparing, only m_Movie_Info and PreparedFileName change. movie and
                // audio keep whatever object they held before.
                if (!DoPrepare) return true;

                movie = tmp_mov;
                audio = (MovieListLibraryLib.ISLTMMovieAudio)tmp_mov;

                try {
                    // The bitmap section is sized to the source frame. Any failure here is shown
                    // to the user as an out-of-memory message.
                    m_IBitmapSection = IBSCollection.GetIBS(m_Movie_Info._srcCX, m_Movie_Info._srcCY, "");
                    MainWindow.Trace(MainWindow.DbgT.AppOperation, "new InteropBitmapSection", 0, m_Movie_Info._srcCX, m_Movie_Info._srcCY);
                } catch (Exception ex) {
                    MainWindow.w_Main.ShowMessageViaInoke(MainWindow.ts_OutOfMemory);
                    MainWindow.Trace(MainWindow.DbgT.Exception, "new InteropBitmapSection: " + ex.Message, 1, m_Movie_Info._srcCX, m_Movie_Info._srcCY);
                    return false;
                }

                return PrepareMovie(Marks);
            } catch (Exception e) {
                MainWindow.Trace(MainWindow.DbgT.Exception, "NEW EXCEPTION:" + e.Message);
            } finally {
                MainWindow.FuncTrace(false);
            }

            return true;
        }

        public bool PrepareMovie(MainWindow.clFileMarks Marks) {
            MainWindow.FuncTrace(true);

            try {
                //Если есть звук, то добавляем в параметры prepare звуковые параметры
                if (m_Movie_Info._srcAudioPresent > 0) {
                    m_PrepareInfo._useAudio = 1;
                    m_PrepareInfo._sampleRate = (uint)m_Movie_Info._srcAudioSampleRate;
                    m_PrepareInfo._sampleType = default(ESoundSampleType);
                    // Two channels are always requested. GetCurShot sizes ChannelsMaximums from
                    // this count.
                    m_PrepareInfo._channels = 2;
                } else {
                    m_PrepareInfo._useAudio = 0;
                }

                //Нам нужно произвести prepare.
                try {
                    MainWindow.Trace(MainWindow.DbgT.PlayFile, "Unprepare: " + m_Movie_Info._fullDuration.ToString(), 2);
                    // Unprepare runs before the marks are set and PrepareEx is called again, so
                    // seeking through this method always restarts preparation.
                    movie.Unprepare();
                    MainWindow.Trace(MainWindow.DbgT.PlayFile, "Prepare: " + m_Movie_Info._fullDuration.ToString(), 2);
                    // Marks are applied only when Out is nonzero. A null Marks, or Out = 0, leaves
                    // the movie's previous MarkIn and MarkOut in place.
                    if (Marks != null && Marks.Out != 0) {
                        movie.MarkIn = Marks.In;
                        movie.MarkOut = Marks.Out;
                    }

                    movie.PrepareEx(ref m_PrepareInfo);
                    MainWindow.Trace(MainWindow.DbgT.PlayFile, "End of Prepare: " + m_Movie_Info._fullDuration.ToString(), 2);
                } catch (Exception e) {
                    sLastExeption = e.ToString();
                    MainWindow.Trace(MainWindow.DbgT.Exception, sLastExeption);
                    // ShotSize -1 marks a failed prepare.
                    ShotSize = -1;
                    return false;
                }
                //Определяем размер кадра
                int iBpp;
                // Format 7 means 3 bytes per pixel; any other result format is counted as 4. A
                // 1920×1080 frame gives 6,220,800 bytes at 3 bytes per pixel, or 8,294,400 at 4.
                // Row padding is not included.
                if (m_PrepareInfo._resultFormat == 7) {                                    //BGR24
                    iBpp = 3;
                } else {
                    iBpp = 4;
                }

                ShotSize = m_Movie_Info._srcCX * m_Movie_Info._srcCY * iBpp;
                return true;
            } catch (Exception e) {
                MainWindow.Trace(MainWindow.DbgT.Exception, "NEW EXCEPTION:" + e.Message);
            } finally {
                MainWindow.FuncTrace(false);
            }

            return true;
        }

        public unsafe bool GetCurShot(out BitmapSource bmp) {
            MainWindow.FuncTrace(true);

            m_ShotInfo._cb = Marshal.SizeOf(m_ShotInfo);
            sLastExeption = "";

            int iCnt = 0;
            IntPtr ipBuf = IntPtr.Zero;

            bmp = null;

            // The array is reallocated on each call, so maximums describe only the current frame's
            // audio.
            ChannelsMaximums = new short[m_PrepareInfo._channels];

            //Попытка получить кадр
            try {
                movie.GetCurrShotEx(ref m_ShotInfo);
                // If the frame cannot be fetched or converted, the method returns false at once
                // and no audio is read.
                bmp = CreateBmp(m_ShotInfo._pShot, m_ShotInfo._cx, m_ShotInfo._cy, (MovieFormats)(uint)m_ShotInfo._shotFormat, m_ShotInfo._withAlpha != 0);
            } catch (Exception e) {
                sLastExeption = e.ToString();
                return false;
            }

            //Попытка получить звук
            try {
                if (m_Movie_Info._srcAudioPresent > 0 && m_PrepareInfo._channels > 0) {
                    int iSamplesPerShot = (int)(m_PrepareInfo._sampleRate / movie.TargetFrameRate);

                    // op points at the local ipBuf, so the callee writes the audio buffer address
                    // into it. The return value is a byte count.
                    IntPtr op = new IntPtr(&ipBuf);
                    iCnt = audio.AudioStreamGetNextShot(op);

                    // Samples are 16-bit, so bytes / 2 gives the sample count: 7680 bytes give
                    // 3840 samples.
                    int iSamplesCount = iCnt / 2;
                    short[] shBuf = new short[iSamplesCount];

                    Marshal.Copy(ipBuf, shBuf, 0, iSamplesCount);

                    for (int i = 0; i < iSamplesCount; i++) {
                        // Samples are interleaved, so with 2 channels even indices belong to
                        // channel 0 and odd ones to channel 1. Only the largest value is kept,
                        // starting from 0, so a channel with only negative samples reports 0.
                        int curChanNum = i % m_PrepareInfo._channels;
                        if (ChannelsMaximums[curChanNum] < shBuf[i])
                            ChannelsMaximums[curChanNum] = shBuf[i];
                    };

                    MainWindow.FuncTrace(false);
                    return true;
                };
            } catch (Exception e) {
                // An audio failure still returns true, because the frame was already obtained. The
                // error text stays in sLastExeption.
                sLastExeption = e.ToString();
                return true;
            }

            // Reached only when there is no audio or no prepared channels. sLastExeption was reset
            // at the start, so this normally returns true.
            MainWindow.FuncTrace(false);

            if (sLastExeption != "")
                return false;
            return true;
        }

        /// <summary>
        /// A static buffer shared by every clMovieFile instance, used by CreateBmp for the
        /// opaque-copy path.
        /// </summary>
        static stLastShot LastShot = new stLastShot() { Len = -1 };
        struct stLastShot {
            public int Len;
            public int[] Arr;
        }
        /// <summary>
        /// Wraps raw frame memory in a WPF bitmap; 32-bit pixels without alpha are copied and forced
        /// opaque, otherwise the bitmap is made directly from the pointer.
        /// </summary>
        public unsafe static BitmapSource CreateBmp(IntPtr ip, int dX, int dY, MovieFormats Format, bool WithAlpha) {
            System.Windows.Media.PixelFormat Format1;
            int stride;
            if (Format == MovieFormats.MF_BGR) {
                Format1 = System.Windows.Media.PixelFormats.Bgr24;
                // Bgr24 rows are padded up to a multiple of 4 bytes: a width of 3 gives 9 bytes,
                // rounded to 12.
                stride = ((((dX * 3) + 3) & ~3));
            } else {
                Format1 = System.Windows.Media.PixelFormats.Bgra32;
                stride = (dX * 4);
            };

            if (!WithAlpha && Format != MovieFormats.MF_BGR) {
                int dw = dX * dY;
                if (LastShot.Len != dw)
                    LastShot.Arr = new int[dw];
                Marshal.Copy(ip, LastShot.Arr, 0, dw);
                // In little-endian Bgra32 the high byte is alpha. OR-ing 0xFF000000 makes every
                // copied pixel fully opaque, whatever the source alpha byte held.
                int min = unchecked((int)0xFF000000);
                for (int i = 0, j = LastShot.Arr.Length; i < j; i++)
                    LastShot.Arr[i] |= unchecked(min);
                return BitmapSource.Create(dX, dY, 96, 96, Format1, null, LastShot.Arr, stride);
            }
            // Here the bitmap is built straight from the pointer; the buffer must hold stride × dY
            // bytes.
            return BitmapSource.Create(dX, dY, 96, 96, Format1, null, ip, stride * dY, stride);
        }

        public bool IncrementShot() {
            int pCount = 0;
            try {
                MainWindow.FuncTrace(true);
                // The HRESULT is only stored in HResult. Only a thrown exception makes this return
                // false.
                HResult = movie.IncrementShotNumberHr(1, ref pCount);
            } catch {
                return false;
            }
            return true;
        }

        public bool GetNextShot(out BitmapSource bmp) {
            bmp = null;
            try {
                MainWindow.FuncTrace(true);
                if (movie == null) return false;
                int pCount = 0;
                sLastExeption = "";
                HResult = movie.IncrementShotNumberHr(1, ref pCount);
                // Any nonzero count reported by IncrementShotNumberHr ends the call with false and
                // bmp left null.
                if (pCount != 0)
                    return false;
                return GetCurShot(out bmp);
            } catch (Exception e) {
                MainWindow.Trace(MainWindow.DbgT.Exception, "NEW EXCEPTION:" + e.Message);
            } finally {
                MainWindow.FuncTrace(false);
            }

            return false;
        }

        public bool GoToShotNumber(int ShotNum, MainWindow.clFileMarks Marks) {
            MainWindow.FuncTrace(true);
            try {

                // nAudioStep is measured from movie.CurrentShot and nPictureStep from
                // audio.AudioCurrShot.
                int nAudioStep = ShotNum - movie.CurrentShot;
                int iCurAudioShot = audio.AudioCurrShot;
                int nPictureStep = ShotNum - iCurAudioShot;

                // Returns true when the target equals movie.CurrentShot, even if the audio
                // position differs.
                if (nAudioStep == 0) return true;

                int pshotnum = ShotNum;
                string s;

                // Forward steps of 1 to 5 on both counters advance in place. With movie at 100,
                // audio at 100 and a target of 103, both step by 3. A target of 110, or any
                // backward target, takes the re-prepare-and-SetPos path instead.
                if (nAudioStep <= 5 && nAudioStep > 0 && nPictureStep <= 5 && nPictureStep > 0) {
                    s = "IncrementShotNumberHr";
                    try {
                        movie.IncrementShotNumberHr(nAudioStep, ref pshotnum);
                        s = "AudioSkipShots";
                        audio.AudioSkipShots(nPictureStep);
                        return true;
                    } catch (Exception) {
                        MainWindow.Trace(MainWindow.DbgT.Exception, "Error occured while trying to {0}", 4, s);
                        return false;
                    }
                } else {
                    // PrepareMovie re-applies the marks before SetPos, so the position is set
                    // inside the marked range.
                    if (!PrepareMovie(Marks)) return false;
                    try {
                        pshotnum = movie.SetPos(ShotNum);
                    } catch (Exception) {
                        MainWindow.Trace(MainWindow.DbgT.Exception, "Error occured while trying to set new preview position: {0} in bounds {1}..{2}", 1, ShotNum, Marks.In, Marks.Out);
                        return false;
                    }
                }
                return true;
            } catch (Exception e) {
                MainWindow.Trace(MainWindow.DbgT.Exception, "NEW EXCEPTION:" + e.Message);
            } finally {
                MainWindow.FuncTrace(false);
            }

            return false;
        }
    }
}
