/*
 * Static helpers here find the configuration file path, open a registry key, queue work on the UI
 * thread or the thread pool, and write diagnostics. GetDefaultConfFile builds the path from the
 * settings directory, the project name and the instance name. ShowDebug reuses that directory on
 * its first call to open a .log file for appending. Every message that passes the
 * DefaultDebugTypes mask goes to the trace listener, and to the file when it could be opened.
 * Errors go through sLastError, which logs them when set and clears them when read. ReadXMLParams
 * fills an object's public fields from child elements by reflection.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Reflection;
using SLRegServiceLib;
using System.Windows;
using System.Threading;
using System.Diagnostics;

namespace MivaRia
{
	public class clConfigFile
	{
		const string sSettings = "Settings";

		private Window w_Main;

		string sConfFileName = "";                  //Полный путь к конфигурационному файлу

		public clConfigFile(Window w)
		{
			w_Main = w;
		}

		/// <summary>
		/// These are shared by all instances and are set by ShowDebug the first time it runs.
		/// </summary>
		static DirectoryInfo di_ConfigPath = null;
		static StreamWriter LogWrite = null;

		public static string GetDefaultConfFile(out string ConfDir)
		{
			SLDefaultDirectories dir_def = new SLDefaultDirectories();
			ISLDefaultDirectories dir = dir_def;

			string sLocalMachineDir = "";
			string _ProjectName = MyApp.ProjectName;

			//Папка с теми же именами, что и созданный ключ реестра
			try
			{
				sLocalMachineDir = dir.GetSettingsDirectory();
			}
			catch (Exception e)
			{
				ShowDebug(DbgType.Exception, "ERROR while getting settings dir: {0}", 2, e.Message);
				ConfDir = "";
				return "";
			}
			ConfDir = sLocalMachineDir + "\\" + _ProjectName + "\\";
			if (MyApp.InstanceName != "")
				return ConfDir + MyApp.InstanceName + ".cfg";
			else
				return ConfDir + _ProjectName + ".cfg";
		}

		//Описание ошибки, возникшей при работе с конфигом
		private static string _sLastError = "";
		/// <summary>
		/// The value can be read only once, because reading it resets it to empty.
		/// </summary>
		public static string sLastError
		{
			get
			{
				string res = _sLastError;
				_sLastError = "";
				return res;
			}
			set
			{
				_sLastError = value;
				ShowDebug(DbgType.Exception, "{0}", 4, _sLastError);
			}
		}
		//Файл конфигурации
		public static XDocument xdoc = new XDocument();
		private static SLLocalMachineKeyClass _slKey = null;
		/// <summary>
		/// The key is created on first access. If an exception is thrown, it is logged and null is
		/// returned.
		/// </summary>
		public static SLLocalMachineKeyClass SLKey
		{
			get
			{
				if (_slKey == null)
				{
					try
					{
						_slKey = new SLLocalMachineKeyClass();
						_slKey.Create(MyApp.ProjectName);
						return _slKey;
					}
					catch (Exception e)
					{
						ShowDebug(DbgType.Exception, "Can't open registry key ({0})", 3, e.Message);
					}
					return null;
				}
				return _slKey;
			}
		}
		public enum LoadConfResult
		{
			Ok = 0,
			FileNotFound = 1,
			FormatError = 2
		}

		/// <summary>
		/// Each spec is "Element" or "Element:Field". For example, "Width:w" reads &lt;Width&gt;
		/// into field w. A missing element or field is skipped. Too many colons, a failed number
		/// conversion or an unknown enum name returns false at once, and fields already set keep
		/// their new values.
		/// </summary>
		bool ReadXMLParams(XElement xNode, object Obj, params string[] ParamAndFieldNames)
		{
			foreach (string FieldName in ParamAndFieldNames)
			{
				string[] PN = FieldName.Split(':');
				if (PN.Length > 2 || PN.Length == 0) return false;
				if (PN.Length == 1) PN = new string[] { PN[0], PN[0] };
				XElement xSubNode = xNode.Element(PN[0]);
				if (xSubNode == null)
				{
					continue;
				}
				FieldInfo fld = Obj.GetType().GetField(PN[1]);
				if (fld == null) continue;
				if (fld.FieldType == typeof(int) || fld.FieldType == typeof(byte))
				{
					try
					{
						if (fld.FieldType == typeof(int))
							fld.SetValue(Obj, Convert.ToInt32(xSubNode.Value));
						else
							fld.SetValue(Obj, Convert.ToByte(xSubNode.Value));
					}
					catch (Exception e)
					{
						sLastError = e.Message;
						return false;
					}
				}
				else
					if (fld.FieldType.IsEnum)
					{
						// An enum is matched by member name only, so numeric text is rejected.
						var enumObj = fld.FieldType.GetField(xSubNode.Value);
						if (enumObj == null) return false;
						fld.SetValue(Obj, enumObj.GetValue(Obj));
					}
					else
					{
						fld.SetValue(Obj, xSubNode.Value);
					}
			}
			return true;
		}

		/// <summary>
		/// The delegate is queued asynchronously on the UI dispatcher, and the call returns before
		/// it runs.
		/// </summary>
		public static void RunInSameThread(Delegate Act)
		{
			Application.Current.Dispatcher.BeginInvoke(Act);
		}

		/// <summary>
		/// BackgroundWork runs the delegate as an Action on a pool thread.
		/// </summary>
		public static void RunInBackground(Delegate Act)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundWork), Act);
		}

		static private void BackgroundWork(object Act)
		{
			(Act as Action).Invoke();
		}

		[Flags]
		public enum DbgType
		{
			None = 0,
			Invoke = 1,
			Timer = 2,
			InnerDebug = 4,
			MovieListLib = 8,
			Error = 0x10,
			Exception = 0x20,
			FileOperation = 0x40,
			AppOperation = 0x80,
			Any = 0xff
		}

		public static DbgType DefaultDebugTypes = DbgType.Any;

		static FileInfo LogFile = null;

		static bool LoggingUnavailable = false;

		public static DefaultTraceListener DefTrace = new DefaultTraceListener();

		/// <summary>
		/// HResult is tried first, then ErrorCode, and -1 is returned when neither exists. The
		/// value is read as int and then widened, so a negative HRESULT stays negative.
		/// </summary>
		public static long GetHResult(Exception ex)
		{
			PropertyInfo pi = ex.GetType().GetProperty("HResult");
			if (pi == null) pi = ex.GetType().GetProperty("ErrorCode");
			if (pi == null) return -1;
			long hRes = (int)pi.GetValue(ex, null);
			return hRes;
		}

		/// <summary>
		/// StackHistory is the number of caller frames to show. For example, with 2, when X.Run
		/// calls this and Y.Main called X.Run, the suffix is [Y.Main =&gt; X.Run]. If the stack is
		/// shorter than requested, the loop stops early and the message is wrapped in parentheses.
		/// </summary>
		public static void ShowDebug(DbgType dbgType, string Text, int StackHistory = 1, params object[] list)
		{
			if ((dbgType & DefaultDebugTypes) == 0) return;

			DateTime now = DateTime.Now;

			// Set-up runs only until a log file is chosen or logging is marked unavailable.
			if (LogFile == null && !LoggingUnavailable)
			{
				if (di_ConfigPath == null)
				{
					//Создаём каталог общий для всех (для записи в папку LocalMachine)
					string sAppDataPath;
					// This call can log its own failure, which re-enters ShowDebug before LogFile
					// is set; set-up is marked unavailable meanwhile so that message goes only to trace.
					LoggingUnavailable = true;
					GetDefaultConfFile(out sAppDataPath);
					LoggingUnavailable = sAppDataPath == "";
					if (!LoggingUnavailable)
						di_ConfigPath = new DirectoryInfo(sAppDataPath);
				}
				//Создаём директорию если её нет
				if (!LoggingUnavailable && !di_ConfigPath.Exists)
				{
					try
					{
						di_ConfigPath.Create();
					}
					catch (Exception e)
					{
						LoggingUnavailable = true;
						sLastError = e.Message;
					}
				}
				//Создаём файл для логгирования
				if (!LoggingUnavailable)
					LogFile = new FileInfo(string.Format(@"{0}\{1}.log", di_ConfigPath.FullName, MyApp.ProjectName));
				// If the file can't be opened for appending, file logging is turned off and
				// messages go to trace only.
				try
				{
					LogWrite = LogFile.AppendText();
				}
				catch
				{
					LoggingUnavailable = true;
				}
				//Выводим информацию о начале новой сессии
				if (!LoggingUnavailable)
					LogWrite.WriteLine("\nNew Session started: {0}.{1}.{2} {3}:{4}:{5}\n", now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second);
			}

			// Time fields are not zero-padded, for example 9:5:3.7.
			string res = string.Format("{0}:{1}:{2}.{3} <{4}> ", now.Hour, now.Minute, now.Second, now.Millisecond, dbgType.ToString());

			int i = 0;
			string StackInfo = "";
			//Узнаём вложенность вызова метода
			for (i = StackHistory; i > 0; i--)
			{
				StackFrame sf = new StackFrame(i);
				MethodBase mb = sf.GetMethod();
				if (mb == null)
					break;
				StackInfo += mb.DeclaringType.Name + '.' + mb.Name;
				if (i > 1) StackInfo += " => ";
			}

			if (StackInfo != "")
				StackInfo = " [" + StackInfo + "]";

			//Формируем текст сообщения
			string Message = string.Format(Text, list);
			if (i > 0) Message = '(' + Message + ')';

			res += Message + StackInfo;

			// Trace output is written whether or not the file is available.
			DefTrace.WriteLine(string.Format("<{0}>{1}", MyApp.ProjectName, res));

			if (!LoggingUnavailable)
			{
				LogWrite.WriteLine(res);
				// Each line is flushed right away, so the log keeps every line written before an
				// abrupt exit.
				LogWrite.Flush();
			}
		}
	}
}
