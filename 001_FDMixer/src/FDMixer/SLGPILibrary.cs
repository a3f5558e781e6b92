using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using FDMixer;

using SLGPISERVERDLib;                //GPI

namespace FDMixer
{
    public class SLGPILibrary
    {
        /// <summary>
        /// Timer используется для опроса GPI сигналов
        /// </summary>
        public DispatcherTimer dt_QueryGPIState = new DispatcherTimer();
        private MainWindow w_Main; //родительское окно для вывоза функции обработки нажатия кнопки button_Click

        public SLGPILibrary(MainWindow _w_Main)
        {
            w_Main = _w_Main;
            dt_QueryGPIState.Interval = TimeSpan.FromMilliseconds(50);
            dt_QueryGPIState.Tick += new EventHandler(dt_QueryGPIState_Tick);
        }

        private clGPIObject GetGPIObjectByName(String Name)
        {
            foreach (clGPIObject o in GPIObjects)
            {
                if (o.Name == Name)
                    return o;
            }
            return null;
        }

        private void dt_QueryGPIState_Tick(object sender, EventArgs e)
        {
            var ChangedGpI = new List<clGPIObject>();
            foreach (clGPIObject o in GPIObjects)
            {
                // IsStateChanged is read first because its getter also refreshes CurrentStateUp;
                // reversing the && would test a stale level from the previous tick.
                if (o.IsStateChanged && o.CurrentStateUp==1)
                {
                    ChangedGpI.Add(o);
                }
            }

            foreach (clButtonProperty b in w_Main.ButtonsCollection.ButtonProperties)
            {   //собираем нажатые кнопки с GPI
                if (b.GPIObjName == "")   //нет GPI у этой кнопки
                    continue;
                // A button with no AffectedButton always fires b_Take_Click; a real button fires
                // only while enabled and visible on screen.
                if (b.AffectedButton == null || (b.ButtonEnabled && b.AffectedButton.IsVisible))
                {
                    foreach (clGPIObject o in ChangedGpI)
                    {
                        if (o.Name == b.GPIObjName)
                        {
                            // Polling stops before the action runs and is not restarted here;
                            // whoever handles the click has to start dt_QueryGPIState again or no
                            // further signals are seen.
                            dt_QueryGPIState.Stop();
                            if (b.AffectedButton != null)
                            {
                                w_Main.EnterPressed.Set(); //для реализации задержки на нажатие кнопки
                                w_Main.button_Click(b.AffectedButton, null);
                            }
                            else
                            {
                                w_Main.b_Take_Click(null, null);
                            }
                        }
                    }
                }
            }
        }

        public void RescanButtonsGPIs()
        {  //после загрузки настроек из клавиатуры заполняем GPI энабл включая кнопки с GPI
           //выики нижней панели - общие для всех клавиатур
            var ButtonEnabledGpI = new List<clGPIObject>();
            var AllButtons = new List<clButtonProperty>(w_Main.ButtonsCollection.ButtonProperties);
            // The take button's entry is added here too, so its GPI is switched on even before
            // DrawButtonPanel has put it into ButtonProperties.
            AllButtons.Add(w_Main.bp_b_Take);
            
            foreach (clButtonProperty b in AllButtons)
            {   //собираем нажатые кнопки с GPI
                if (b.GPIObjName == "")   //нет GPI у этой кнопки
                    continue;
                
                clGPIObject o = GetGPIObjectByName(b.GPIObjName);
                if (o==null)
                {
                    MainWindow.Trace(MainWindow.DbgT.AppOperation, "RescanButtonsGPIs: can't find GPI signal",MainWindow.DbgC.Error,b.GPIObjName, b.Name);
                    continue;
                }                        
                o.IsEnabled = true;
                ButtonEnabledGpI.Add(o);
            }

            // Signals no button refers to any more are switched off, which drops their COM object;
            // signals still in use keep IsEnabled true and are not recreated.
            foreach (clGPIObject o in GPIObjects)
            {
                if (o.IsEnabled && ButtonEnabledGpI.IndexOf(o) == -1)
                {
                    o.IsEnabled = false;
                }
            }
        }

    #region Структура для GPI
    public class clGPIObject
    {
      /// <summary>
      /// Порядковый номер для конкретного типа доски (gpi in, gpi out)
      /// в списке библиотеки
      /// </summary>
      public int Index;
      private bool _IsEnabled;
      /// <summary>
      /// Включен итерфейс на прием сигналов
      /// </summary>
      public bool IsEnabled 
      {
          get { return _IsEnabled; }
          set 
          {
              if (value)
              {//Включаем

                  // Enabling twice does nothing, so the COM object and counters from the first
                  // enable are kept.
                  if (_IsEnabled) return;
                  try
                  {
                      object o;
                      ((SLGPISERVERDLib.ISLGPIMgr)GPIMgr).CreateGPIByName(Name, out o);
                      GPI = o as SLGPISERVERDLib.SLGPI;
                      // Counters are read once right after creation so the first IsStateChanged
                      // compares against the current counts instead of zero and does not report
                      // old presses.
                      GetStats();
                  }
                  catch (Exception) { _IsEnabled = false; return; }
              }
              else
              {//выключаем
                  GPI = null;
              }
              _IsEnabled = value;
          }
      }
      /// <summary>
      /// Имя интерфейса
      /// </summary>
      public string Name;
      public SLGPISERVERDLib.SLGPI GPI;
      /// <summary>
      /// Количество сработанных сигналов вообще
      /// </summary>
      public int CountUp;
      public int CountDown;

      public int CurrentStateUp;

      public void GetStats()
      {
          if (GPI == null) return;
          ((SLGPISERVERDLib.ISLInputGPI)GPI).GetStats(ref CountUp, ref CountDown, ref CurrentStateUp);
      }

      /// <summary>
      /// результат метода показывает что был сигнал на данный момент
      /// при вызове метода происходит сброс в счетчике срабатываний
      /// </summary>
      public bool IsStateChanged
      {
          get 
          {
              // Reading this property consumes the change: the stored counters are overwritten, so
              // a second read in the same tick returns false. Only one caller per tick should ask.
              if (GPI == null) return false;
              int N = 0, M = 0;
              ((SLGPISERVERDLib.ISLInputGPI)GPI).GetStats(ref N, ref M, ref CurrentStateUp);

              bool Changed=false;
              // Any difference in either counter counts as a change, so a rise and fall between
              // two 50 ms ticks is still caught even though CurrentStateUp is back to 0.
              if (N != CountUp || M != CountDown) Changed = true;
              CountUp = N;
              CountDown = M;
              return Changed;
          }
      }

      public SLGPISERVERDLib.CGPITypes Type = CGPITypes.CGPI_UNKNOWN_GPIO;
    }          
    #endregion

    #region Objects
    private static SLGPISERVERDLib.SLGPIMgr GPIMgr = new SLGPISERVERDLib.SLGPIMgr();
    public List<clGPIObject> GPIObjects = new List<clGPIObject>();

    public void InitGPIObjects()
    {
        int GPICountInfo=0;
        GPIObjects.Clear();
        // Any COM failure leaves GPIObjects with whatever was collected before it.
        try
        {
            ((SLGPISERVERDLib.ISLGPIMgr)GPIMgr).GetCountOfGPIs(out GPICountInfo);
            int idx = 0;
            do
            {
                int PosBeforeSearchNextGPI = idx;
                clGPIObject GPIObj = new clGPIObject();
                int CountOfGPIs = 0;
                ((SLGPISERVERDLib.ISLGPIMgr)GPIMgr).GetCountOfGPIs(out CountOfGPIs);
                ((SLGPISERVERDLib.ISLGPIMgr)GPIMgr).GetNextValidGPIInfo(ref idx, ref GPIObj.Name, ref GPIObj.Type);
                // GetNextValidGPIInfo advances idx past the entry it returns; an unchanged idx
                // means the list is exhausted and ends the otherwise endless loop.
                if (idx == PosBeforeSearchNextGPI)
                    break; //pos in collection hasn't been moved because it is last gpi in collection
                // Only inputs are kept; output entries are skipped.
                if (GPIObj.Type == CGPITypes.CGPI_GPIO_INPUT)
                {  //не хотим получать мапнутые выходы
                    // idx already points past the returned entry, so the entry's own position is
                    // idx-1.
                    GPIObj.Index = idx-1;    
                    GPIObjects.Add(GPIObj);
                }
            }
            while (true);
          
        }
        catch (Exception) 
        {              
        }
    }
    public void CloseGPIObjects()
    {
        foreach (clGPIObject GPIObj in GPIObjects)
        {
            GPIObj.GPI = null;   //остальное терять не стоит - нужны для отчета в лог
        }
        // GPIMgr is static and set to null here, so enabling a signal afterwards fails inside the
        // try and leaves IsEnabled false.
        GPIMgr = null;
    }
    #endregion
  }

}
