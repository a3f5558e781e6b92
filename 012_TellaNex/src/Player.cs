/*
 * Wraps one COM ad-remover player, its output preview capture and an optional input preview
 * capture. InitPlayer parses newline-separated Key=value text, finds the titling engine named by
 * Device, checks for a free license, inits the player, locates previews on the same board and
 * sizes shared buffers; ChangeConfigLocal then applies name, GPI lists, task and timeout. Failures
 * are stored as a config error that GetState and GetError report before asking the player.
 * GetImage, locked per instance, reads a frame or renders the logo into a shared buffer,
 * downscales it in place and encodes JPEG.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;

namespace TellaNex
{
	internal class Player : IDisposable
	{
		/// <summary>
		/// Values index szCfgParamName, szCfgNoParamError and szCfgFewParamsError, so the order of
		/// all four must stay in step; eCfgLastParam is the key count.
		/// </summary>
		private enum eCfgParamType
		{
			eCfgName,
			eCfgLogo,
			eCfgDevice,
			eCfgTask,
			eCfgStart,
			eCfgStop,
			eCfgTimeout,
			eCfgPreviewRate,
			eCfgVersion,
			eCfgLastParam
		};

		/// <summary>
		/// ParseConfig matches these with StartsWith, so a key must begin its line with no leading
		/// blank; loops stop before the trailing empty entry.
		/// </summary>
		private static string[] szCfgParamName = {
			"Name=", "Logo=", "Device=", "Task=", "Start=", "Stop=",
			"Timeout=", "PreviewRate=", "ConfigCount=",
			""
		};

		private static string[] szCfgNoParamError = {
			"ERROR! Name was not specified!", "ERROR! Logo was not specified!", "ERROR! Device was not specified!",
			"ERROR! Task was not specified!", "ERROR! Was not selected GPI-event for start ADs replacement!",
			"ERROR! Was not selected GPI-event for finish ADs replacement!", "ERROR! Timeout was not specified!",
			"ERROR! Preview rate was not specified!", "ERORR! ConfigCount (version) was not specified!",
			""
		};

		/// <summary>
		/// Start and Stop may repeat and have no message; CheckParam is only called for Device,
		/// Task and Name.
		/// </summary>
		private static string[] szCfgFewParamsError = {
			"ERROR! Name must be specified one time only!", "ERROR! Logo must be specified one time only!",
			"ERROR! Device must be specified one time only!", "ERROR! Task must be specified one time only!",
			"",
			"",
			"ERROR! Timeout must be specified one time only!", "ERROR! Preview rate must be specified one time only!",
			"ERROR! ConfigCount (version) must be specified one time only!", ""
		};

		/// <summary>
		/// Starts as an error with "Not Inited", so GetState reports Error and GetError this text
		/// until a successful init clears it.
		/// </summary>
		private bool m_bWasCfgError = true;
		private string m_szCfgError = "Not Inited";
		private string m_PlayerID = "";
		private string m_szName = "";
		private string m_szLogo = "";
		private byte[] m_pLogo = new byte[1];
		private string m_szDevice = "";
		private string m_szTask = "";
		private double m_fTimeout = 120.0;
		private int m_nPreviewRate = 2;
		private bool m_bInited = false;
		private SLAdsRemoveInstanceLib.ISLAdsRemPlayer m_Player = null;
		/// <summary>
		/// Incremented by each InitPlayer call and each ChangeConfig past its inited check, even
		/// failing ones, and reported as ConfigCount by GetConfig.
		/// </summary>
		private int m_nCfgVersion = 0;
		/// <summary>
		/// Last preview frame number given out; PreviewFrameNumber moves it in steps of
		/// m_nPreviewRate.
		/// </summary>
		private ulong m_nPreviewFrameNumber = 0;
		private FDExtSrvdLib.IFDCaptureVideo m_OutputPreview = null;
		private FDExtSrvdLib.IFDCaptureVideo m_InputPreview = null;
		/// <summary>
		/// Byte size of both buffers: the larger of 4*width*height for the output and input
		/// previews, at least 1 MiB.
		/// </summary>
		private int m_nImageSize;
		private byte[] m_pBuffer4Image;
		private byte[] m_pBuffer4Encode;

		private static char[] charsToTrim = { ' ', '\r', '\n', '\t' };

		public Player()
		{
		}

		/// <summary>
		/// Without a Dispose call the finalizer still releases the COM objects.
		/// </summary>
		~Player()
		{
			Dispose(false);
		}

		//------ INIT AND FINI ------

		public bool InitPlayer(string szPlayerID, string szConfig)
		{
			// fini
			if (m_Player != null)
			{
				// Releasing earlier COM objects first lets InitPlayer run again on the same
				// instance.
				Marshal.ReleaseComObject(m_Player);
				m_Player = null;
			}
			if (m_OutputPreview != null)
			{
				Marshal.ReleaseComObject(m_OutputPreview);
				m_OutputPreview = null;
			}
			if (m_InputPreview != null)
			{
				Marshal.ReleaseComObject(m_InputPreview);
				m_InputPreview = null;
			}
			// store player ID
			m_PlayerID = szPlayerID;
			// parse config
			m_bWasCfgError = true;
			// Bumped before parsing, so a failed init still counts as a version.
			m_nCfgVersion++;
			string[] szInfo;
			eCfgParamType[] nInfoType;
			int[] nTypeUsage, nTypeIndex;
			ParseConfig(szConfig, out szInfo, out nInfoType, out nTypeUsage, out nTypeIndex);
			// get one time parameters
			if (!CheckParam(nTypeUsage, eCfgParamType.eCfgDevice, true)) return false;
			if (!CheckParam(nTypeUsage, eCfgParamType.eCfgTask, true)) return false;
			if (!CheckParam(nTypeUsage, eCfgParamType.eCfgName, false)) return false;
			// store name for future usage
			int nParamIndex = (int)eCfgParamType.eCfgName;
			// Value is the text after the prefix with trailing blanks removed, e.g. "Name=Studio
			// 1\r" gives "Studio 1".
			m_szName = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
			// initialize player
			string szStep = "";
			FDExtSrvdLib.CFDObjectInfo objTitleEng_Info = new FDExtSrvdLib.CFDObjectInfo();
			string szTitleEng_FullName = "";
			string szTitleEng_ShortName = "";
			object objPreviewOut = null;
			object objPreviewIn = null;
			try
			{
				nParamIndex = (int)eCfgParamType.eCfgDevice;
				m_szDevice = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
				// create object SLAdsRemPlayer
				szStep = "Create SLAdsRemPlayer object";
				m_Player = new SLAdsRemoveInstanceLib.SLAdsRemPlayerClass();
				// find FDExt object as titling engine for this player
				szStep = "Find title engine object";
				// Any enumeration error is swallowed; a failed search leaves szTitleEng_FullName
				// empty and is reported below.
				try
				{
					FDExtSrvdLib.FDExtMgr objMgr = new FDExtSrvdLib.FDExtMgrClass();
					int nCount = objMgr.FDObjectsCount;
					// The loop has no increment of its own; i is passed by ref to the enumeration
					// call, and an exception from it ends the scan.
					for (int i = 0; i < nCount; )
					{
						try
						{
							FDExtSrvdLib.CFDObjectInfo info = objMgr.get_NextValidFDObjectInfo(ref i, FDExtSrvdLib.CFDObjType.FDOBJ_TITLING);
							// Device must equal board name and registry name joined by one space,
							// case-sensitively; the short name passed to Init uses the object name
							// instead.
							string name = string.Format("{0} {1}", wchar2string(info.m_BoardName), wchar2string(info.m_FDObjRegName));
							if (name == m_szDevice)
							{
								objTitleEng_Info = info;
								objMgr.GetObjectFullName(ref info, out szTitleEng_FullName);
								szTitleEng_ShortName = string.Format("{0} {1}", wchar2string(info.m_BoardName), wchar2string(info.m_FDObjName));
								break;
							}
						}
						catch
						{
							// No more titling objects
							break;
						}
					}
					Marshal.ReleaseComObject(objMgr);
				}
				catch{}
				if (szTitleEng_FullName == "")
				{
					// titling engine isn't founded
					SetCfgError(string.Format("ERROR! Can't find title engine for device '{0}'", m_szDevice));
					return false;
				}
				// check license
				szStep = "Check free license";
				// Errors from the license query are ignored; only a reported free count below 1
				// stops init.
				try
				{
					int nTotal = 0;
					int nFree = 0;
					int nUsed = 0;
					m_Player.GetLicInfo(ref nTotal, ref nFree, ref nUsed);
					if (nFree < 1)
					{
						SetCfgError("ERROR! There is no free license");
						return false;
					}
				}
				catch{}
				// init player
				szStep = "Init object SLAdsRemPlayer by title engine object";
				try
				{
					int nTotal = 0;
					int nFree = 0;
					int nUsed = 0;
					m_Player.GetLicInfo(ref nTotal, ref nFree, ref nUsed);
					if (nFree < 1)
					{
						SetCfgError("ERROR! There is no free license");
						return false;
					}
					m_Player.Init(m_szName, szTitleEng_FullName, szTitleEng_ShortName);
				}
				catch (Exception ex)
				{
					// error
					SetCfgError(string.Format("ERROR! Can't init player by title engine {0}\nERROR = {1}", szTitleEng_FullName, ex.ToString()));
					return false;
				}
				// A freshly inited player must report Bypass; any other state aborts init with
				// that state in the error text.
				if (SLAdsRemoveInstanceLib.eSLAdsRemoverState.eSLAdsRemState_Bypass != m_Player.State)
				{
					// bad initial state
					SetCfgError(string.Format("ERROR! Created player has wrang initial state {0}", m_Player.State.ToString()));
					return false;
				}
				// find output preview
				szStep = "Find output preview object";
				try
				{
					// get info
					FDExtSrvdLib.FDExtMgr objMgr = new FDExtSrvdLib.FDExtMgrClass();
					int nCount = objMgr.FDObjectsCount;
					string szTitleEng_Name = wchar2string(objTitleEng_Info.m_FDObjFriendlyName);
					// The output preview is the video capture object on the same board whose
					// friendly name equals the titling engine's friendly name.
					for (int i = 0; i < nCount; )
					{
						try
						{
							FDExtSrvdLib.CFDObjectInfo info = objMgr.get_NextValidFDObjectInfo(ref i, FDExtSrvdLib.CFDObjType.FDOBJ_VIDEO_CAPTURE);
							if (objTitleEng_Info.m_BoardIndex == info.m_BoardIndex && szTitleEng_Name == wchar2string(info.m_FDObjFriendlyName))
							{
								// founded
								objPreviewOut = objMgr.get_FDObjectByIndex(i - 1, FDExtSrvdLib.CFDObjType.FDOBJ_VIDEO_CAPTURE);
								break;
							}
						}
						catch
						{
							// no more capture objects
							break;
						}
					}
					Marshal.ReleaseComObject(objMgr);
				}
				catch{}
				// No match and an enumeration failure both end here, since the search above
				// swallows exceptions.
				if (objPreviewOut == null)
				{
					// output preview isn't founded
					SetCfgError(string.Format("ERROR! Can't find output preview for device '{0}'", m_szDevice));
					return false;
				}
				// cast as output preview interface
				m_OutputPreview = objPreviewOut as FDExtSrvdLib.IFDCaptureVideo;
				// find input preview
				szStep = "Find input preview object";
				string szInputName = m_Player.InputName;
				// Input preview is sought only for a real input name; otherwise m_InputPreview
				// stays null and GetImage returns null for source 1.
				if (szInputName != null && szInputName.Length > 0 && szInputName != "Undefined")
				{
					try
					{
						// get info
						FDExtSrvdLib.FDExtMgr objMgr = new FDExtSrvdLib.FDExtMgrClass();
						int nCount = objMgr.FDObjectsCount;
						for (int i = 0; i < nCount; )
						{
							try
							{
								FDExtSrvdLib.CFDObjectInfo info = objMgr.get_NextValidFDObjectInfo(ref i, FDExtSrvdLib.CFDObjType.FDOBJ_VIDEO_INPUT);
								// IsInputName accepts an exact name or a capture named "RVirt
								// <input> on" followed by anything.
								if (objTitleEng_Info.m_BoardIndex == info.m_BoardIndex && IsInputName(szInputName, wchar2string(info.m_FDObjFriendlyName)))
								{
									// founded
									objPreviewIn = objMgr.get_FDObjectByIndex(i - 1, FDExtSrvdLib.CFDObjType.FDOBJ_VIDEO_INPUT);
									break;
								}
							}
							catch
							{
								// no more capture objects
								break;
							}
						}
						Marshal.ReleaseComObject(objMgr);
					}
					catch{}
					if (objPreviewIn == null)
					{
						// input preview isn't founded
						SetCfgError(string.Format("ERROR! Can't find input preview {0} for device '{1}'", szInputName, m_szDevice));
						return false;
					}
					// cast as input preview interface
					m_InputPreview = objPreviewIn as FDExtSrvdLib.IFDCaptureVideo;
				}
				// init parameters
				szStep = "Obtain preview info";
				ulong ulScale;
				// The current output frame number is the starting point for PreviewFrameNumber.
				m_OutputPreview.FDGetVideoTime(out m_nPreviewFrameNumber, out ulScale);
				FDExtSrvdLib.CBoardVideoParams objDesc = new FDExtSrvdLib.CBoardVideoParams();
				m_OutputPreview.FDGetVideoParams(ref objDesc);
				// 4 bytes per BGRA pixel, e.g. 1920x1080 gives 8294400 bytes; objDesc is reused
				// for the input so one buffer fits either source.
				m_nImageSize = 4 * objDesc.m_DX * objDesc.m_DY;
				if (m_InputPreview != null)
				{
					m_InputPreview.FDGetVideoParams(ref objDesc);
					int nSize = 4 * objDesc.m_DX * objDesc.m_DY;
					if (nSize > m_nImageSize) m_nImageSize = nSize;
				}
				// Floor of 1 MiB: 720x576 gives 1658880 and stays, 640x360 gives 921600 and is
				// raised to 1048576.
				if (m_nImageSize < 1024*1024)
				{
					m_nImageSize = 1024 * 1024;
				}
				m_pBuffer4Image = new byte[m_nImageSize];
				// This buffer backs the MemoryStream in EncodeImage, so each JPEG must fit in
				// m_nImageSize bytes.
				m_pBuffer4Encode = new byte[m_nImageSize];
			}
			catch (Exception ex)
			{
				// error
				SetCfgError(string.Format("ERROR! Was exception on initialization:\n{0}\nStep = {1}", ex.ToString(), szStep));
				return false;
			}
			// Config is applied only now because ChangeConfigLocal writes to m_Player, which must
			// already exist and be inited.
			try
			{
				// setup config
				ChangeConfigLocal(szInfo, nTypeUsage, nTypeIndex, nInfoType);
			}
			catch (Exception ex)
			{
				// error
				SetCfgError(string.Format("ERROR! Was exception on configuration:\n{0}", ex.ToString()));
				return false;
			}
			// set ok error
			SetCfgError("");
			// ok
			m_bInited = true;
			return true;
		}

		/// <summary>
		/// Empty text clears the error flag; any other text sets it, and GetState and GetError
		/// check it first.
		/// </summary>
		private void SetCfgError(string value)
		{
			m_bWasCfgError = (value != "");
			m_szCfgError = value;
		}

		/// <summary>
		/// Puts the player into the error state seen through GetState and GetError without touching
		/// the COM player.
		/// </summary>
		public void SetErrorDeviceBusy()
		{
			// set error message
			SetCfgError("Device is used by another player");
		}

		/// <summary>
		/// Zeros come back when m_Player is null or the query throws, since the exception is
		/// swallowed.
		/// </summary>
		public void GetLicInfo(out int nTotal, out int nFree, out int nUsed)
		{
			nTotal = 0;
			nFree = 0;
			nUsed = 0;
			try
			{
				m_Player.GetLicInfo(ref nTotal, ref nFree, ref nUsed);
			}
			catch{}
		}

		public string DeviceName()
		{
			return m_szDevice;
		}

		public string PlayerID()
		{
			return m_PlayerID;
		}

		public int Version()
		{
			return m_nCfgVersion;
		}

		/// <summary>
		/// Reconfigures an inited player without re-creating it; Device must appear exactly once
		/// and match the current device ignoring case, otherwise false and nothing is applied,
		/// though the version is still bumped.
		/// </summary>
		public bool ChangeConfig(string szConfig)
		{
			// check inited
			if (!m_bInited || m_Player == null) return false;
			// parse config
			m_nCfgVersion++;
			string[] szInfo;
			eCfgParamType[] nInfoType;
			int[] nTypeUsage, nTypeIndex;
			ParseConfig(szConfig, out szInfo, out nInfoType, out nTypeUsage, out nTypeIndex);
			// check devcie
			int nParamIndex = (int)eCfgParamType.eCfgDevice;
			if (1 != nTypeUsage[nParamIndex])
			{
				// device is missed
				return false;
			}
			string szDevice = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
			if (string.Compare(szDevice, m_szDevice, true) != 0)
			{
				// device is wrong
				return false;
			}
			// setup config
			try
			{
				ChangeConfigLocal(szInfo, nTypeUsage, nTypeIndex, nInfoType);
			}
			catch
			{
				// error
				return false;
			}
			// ok
			return true;
		}

		/// <summary>
		/// Emits the same Key=value lines ParseConfig reads, one Start or Stop line per GPI entry,
		/// so the text can be passed back to ChangeConfig.
		/// </summary>
		public string GetConfig()
		{
			// check inited
			if (!m_bInited || m_Player == null) return "";
			// obtain values from player
			string szGPIStart = m_Player.GPIList4Start;
			string szGPIStop = m_Player.GPIList4Stop;
			// setup config from cached values
			string szConfig = "";
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgName], m_szName);
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgLogo], m_szLogo);
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgDevice], m_szDevice);
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgTask], m_szTask);
			if (szGPIStart != null)
			{
				string[] szStartList = szGPIStart.Split('\n');
				for (int i = 0; i < szStartList.Count(); i++)
				{
					if (szStartList[i].Length > 0)
					{
						szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgStart], szStartList[i]);
					}
				}
			}
			if (szGPIStop != null)
			{
				string[] szStopList = szGPIStop.Split('\n');
				for (int i = 0; i < szStopList.Count(); i++)
				{
					if (szStopList[i].Length > 0)
					{
						szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgStop], szStopList[i]);
					}
				}
			}
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgTimeout], m_fTimeout.ToString());
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgPreviewRate], m_nPreviewRate.ToString());
			szConfig += string.Format("{0}{1}\n", szCfgParamName[(int)eCfgParamType.eCfgVersion], m_nCfgVersion.ToString());
			// out result
			return szConfig;
		}

		/// <summary>
		/// The cast relies on both enums sharing numbers; a state the player refuses by throwing
		/// gives false.
		/// </summary>
		public bool SetState(enumSLAdsRemoverState new_state)
		{
			// check inited
			if (!m_bInited || m_Player == null) return false;
			// set new state
			try
			{
				m_Player.State = (SLAdsRemoveInstanceLib.eSLAdsRemoverState)new_state;
				return true;
			}
			catch
			{
				// can't set this state
				return false;
			}
		}

		/// <summary>
		/// A stored config error outranks the player, so an empty Task shows as Error even with a
		/// running player; fRestTime stays 0 unless the player is asked.
		/// </summary>
		public enumSLAdsRemoverState GetState(out double fRestTime)
		{
			fRestTime = 0.0;
			// check config error
			if (m_bWasCfgError) return enumSLAdsRemoverState.Error;
			// check inited
			if (!m_bInited || m_Player == null) return enumSLAdsRemoverState.None;
			// get state
			SLAdsRemoveInstanceLib.eSLAdsRemoverState eState = default(SLAdsRemoveInstanceLib.eSLAdsRemoverState);
			try
			{
				m_Player.GetState(ref eState, ref fRestTime);
				return (enumSLAdsRemoverState)eState;
			}
			catch
			{
				return enumSLAdsRemoverState.Error;
			}
		}

		/// <summary>
		/// Priority matches GetState: stored config error, then the not-inited text, then the
		/// player's own description.
		/// </summary>
		public string GetError()
		{
			// config error
			if (m_bWasCfgError) return m_szCfgError;
			// check inited
			if (!m_bInited || m_Player == null) return "Was not inited";
			// get last error
			return m_Player.ErrorDescription;
		}

		/// <summary>
		/// Quantises the output frame counter to whole steps of m_nPreviewRate past the stored
		/// number. With rate 2 and stored 100: counter 105 gives delta 5, trimmed to 4, result 104;
		/// counter 101 keeps 100; counter 250 is outside -10..100 and resyncs to 250. With rate 0
		/// the modulo throws and 0 is returned.
		/// </summary>
		public ulong PreviewFrameNumber()
		{
			// check inited
			if (!m_bInited || m_Player == null) return 0;
			// get preview frame number
			try
			{
				ulong ulNew, ulScale;
				m_OutputPreview.FDGetVideoTime(out ulNew, out ulScale);
				// The unsigned difference cast to long makes a counter slightly behind the stored
				// number a small negative delta, which changes nothing.
				long delta = (long)(ulNew - m_nPreviewFrameNumber);
				if (delta < -10 || delta > 100)
				{
					m_nPreviewFrameNumber = ulNew;
				}
				else if (delta >= m_nPreviewRate)
				{
					delta -= (delta % m_nPreviewRate);
					m_nPreviewFrameNumber += (uint)delta;
				}
				return m_nPreviewFrameNumber;
			}
			catch
			{
				return 0;
			}
		}

		//------ SUPPORT FUNCTIONS ------

		private void ParseConfig(string szConfig, out string[] szInfo, out eCfgParamType[] nInfoType, out int[] nTypeUsage, out int[] nTypeIndex)
		{
			// split for separeted values
			szInfo = szConfig.Split('\n');
			// init usage statistics
			nTypeUsage = new int[(int)eCfgParamType.eCfgLastParam];
			nTypeIndex = new int[(int)eCfgParamType.eCfgLastParam];
			nInfoType = new eCfgParamType[szInfo.Length];
			for (int i = 0; i < (int)eCfgParamType.eCfgLastParam; i++)
			{
				nTypeUsage[i] = 0;
				nTypeIndex[i] = 0;
			}
			// check usage
			for (int i = 0; i < szInfo.Length; i++)
			{
				for (int j = 0; j < (int)eCfgParamType.eCfgLastParam; j++)
				{
					// Each line is tagged with the first key it starts with; lines matching none
					// keep the default tag eCfgName (0) but are not counted in nTypeUsage.
					if (szInfo[i].StartsWith(szCfgParamName[j]))
					{
						nInfoType[i] = (eCfgParamType)j;
						nTypeUsage[j]++;
						// Only the last occurrence's line index is kept, so a repeated key
						// resolves to its last line.
						nTypeIndex[j] = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// True when the key is present and, with bOneOnly, present exactly once; otherwise its
		/// message becomes the config error and false is returned.
		/// </summary>
		private bool CheckParam(int[] nTypeUsage, eCfgParamType eParamID, bool bOneOnly)
		{
			int i = (int)eParamID;
			int nCount = nTypeUsage[i];
			if (0 == nCount)
			{
				SetCfgError(szCfgNoParamError[i]);
			}
			else if (!bOneOnly)
			{
				return true;
			}
			else if (1 == nCount)
			{
				return true;
			}
			else
			{
				SetCfgError(szCfgFewParamsError[i]);
			}
			return false;
		}

		/// <summary>
		/// Each player setter's failure is ignored so one rejected value does not stop the rest.
		/// Start and Stop values are gathered in line order into newline-terminated lists, e.g.
		/// "Start=A" and "Start=B" give "A\nB\n"; empty values are dropped. Ends by setting the
		/// Task message as config error when Task is empty, else clearing it.
		/// </summary>
		private void ChangeConfigLocal(string[] szInfo, int[] nTypeUsage, int[] nTypeIndex, eCfgParamType[] nInfoType)
		{
			// set name
			int nParamIndex = (int)eCfgParamType.eCfgName;
			// Only trailing blanks are trimmed, so a space after '=' stays in the value. Without a
			// Name line the name stays as it is.
			if (nTypeUsage[nParamIndex] > 0) m_szName = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
			try
			{
				m_Player.PlayerName = m_szName;
			}
			catch{}
			// set start and stop events
			string szStart = "";
			string szStop = "";
			for (int i = 0; i < szInfo.Length; i++)
			{
				if (nInfoType[i] == eCfgParamType.eCfgStart || nInfoType[i] == eCfgParamType.eCfgStop)
				{
					// get parameter value
					nParamIndex = (int)nInfoType[i];
					string szValue = szInfo[i].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
					if (szValue.Length > 0)
					{
						// set value in list
						if (nInfoType[i] == eCfgParamType.eCfgStart)
						{
							szStart += (szValue + "\n");
						}
						else
						{
							szStop += (szValue + "\n");
						}
					}
				}
			}
			try
			{
				m_Player.GPIList4Start = szStart;
			}
			catch{}
			try
			{
				m_Player.GPIList4Stop = szStop;
			}
			catch{}
			// set task
			nParamIndex = (int)eCfgParamType.eCfgTask;
			// Unlike Name, a missing Task line clears the task to empty.
			m_szTask = (nTypeUsage[nParamIndex] > 0) ? szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim) : "";
			try
			{
				m_Player.Task = m_szTask;
			}
			catch{}
			// set timeout
			nParamIndex = (int)eCfgParamType.eCfgTimeout;
			// Timeout applies only when given exactly once and parseable; otherwise the previous
			// value stays, 120 at start.
			if (1 == nTypeUsage[nParamIndex])
			{
				string szValue = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
				double fTimeout = m_fTimeout;
				if (Double.TryParse(szValue, out fTimeout))
				{
					m_fTimeout = fTimeout;
				}
			}
			try
			{
				// The player gets the timeout truncated to a whole number, e.g. 90.7 becomes 90.
				m_Player.Timeout = (int)m_fTimeout;
			}
			catch{}
			// set preview rate
			nParamIndex = (int)eCfgParamType.eCfgPreviewRate;
			// PreviewRate follows the same rule, keeping 2 at start.
			if (1 == nTypeUsage[nParamIndex])
			{
				string szValue = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
				int nPreviewRate = m_nPreviewRate;
				if (Int32.TryParse(szValue, out nPreviewRate))
				{
					m_nPreviewRate = nPreviewRate;
				}
			}
			// set logo
			nParamIndex = (int)eCfgParamType.eCfgLogo;
			// A Logo line sets m_pLogo to null so GetImage renders the new logo on the next
			// request; without one the cached logo stays.
			if (nTypeUsage[nParamIndex] > 0)
			{
				m_szLogo = szInfo[nTypeIndex[nParamIndex]].Substring(szCfgParamName[nParamIndex].Length).TrimEnd(charsToTrim);
				// delete old cached logo
				m_pLogo = null;
			}
			// posibble set normal error
			if ("" == m_szTask)
			{
				// no task
				SetCfgError(szCfgNoParamError[(int)eCfgParamType.eCfgTask]);
			}
			else
			{
				// set noraml error
				SetCfgError("");
			}
		}

		/// <summary>
		/// Halves the width in place by averaging each horizontal pair of 4-byte pixels per
		/// channel; dx is the output width, so each source row is 8*dx bytes, and writes never
		/// overtake the bytes still to be read.
		/// </summary>
		unsafe private void Scale_2x1(byte* ptr, int dx, int dy)
		{
			byte* pSrc = ptr;
			byte* pDst = ptr;
			for (int j = 0; j < dy; j++)
			{
				for (int i = 0; i < dx; i++)
				{
					pDst[i*4+0] = (byte)((pSrc[i*8+0]+pSrc[i*8+4])/2);
					pDst[i*4+1] = (byte)((pSrc[i*8+1]+pSrc[i*8+5])/2);
					pDst[i*4+2] = (byte)((pSrc[i*8+2]+pSrc[i*8+6])/2);
					pDst[i*4+3] = (byte)((pSrc[i*8+3]+pSrc[i*8+7])/2);
				}
				pSrc += 8 * dx;
				pDst += 4 * dx;
			}
		}

		/// <summary>
		/// Reduces each 4x2 pixel block to one by averaging its eight values per channel; dx and dy
		/// are output sizes, pSrc2 starts one source row (16*dx bytes) below pSrc1, and both
		/// advance two rows per output row.
		/// </summary>
		unsafe private void Scale_4x2(byte* ptr, int dx, int dy)
		{
			byte* pSrc1 = ptr;
			byte* pSrc2 = ptr + 16 * dx;
			byte* pDst = ptr;
			for (int j = 0; j < dy; j++)
			{
				for (int i = 0; i < dx; i++)
				{
					pDst[i*4+0] = (byte)((pSrc1[i*16+0] +pSrc1[i*16+4] +pSrc1[i*16+8] +pSrc1[i*16+12]+
						pSrc2[i*16+0] +pSrc2[i*16+4] +pSrc2[i*16+8] +pSrc2[i*16+12]) / 8);
					pDst[i*4+1] = (byte)((pSrc1[i*16+1] +pSrc1[i*16+5] +pSrc1[i*16+9] +pSrc1[i*16+13]+
						pSrc2[i*16+1] +pSrc2[i*16+5] +pSrc2[i*16+9] +pSrc2[i*16+13]) / 8);
					pDst[i*4+2] = (byte)((pSrc1[i*16+2] +pSrc1[i*16+6] +pSrc1[i*16+10]+pSrc1[i*16+14]+
						pSrc2[i*16+2] +pSrc2[i*16+6] +pSrc2[i*16+10]+pSrc2[i*16+14]) / 8);
					pDst[i*4+3] = (byte)((pSrc1[i*16+3] +pSrc1[i*16+7] +pSrc1[i*16+11]+pSrc1[i*16+15]+
						pSrc2[i*16+3] +pSrc2[i*16+7] +pSrc2[i*16+11]+pSrc2[i*16+15]) / 8);
				}
				pSrc1 += 32 * dx;
				pSrc2 += 32 * dx;
				pDst += 4 * dx;
			}
		}

		/// <summary>
		/// The preview as JPEG: nSourceType 0 is the output preview, 1 the input preview, 2 the
		/// logo. Null when the player is not inited, the source is missing or fails, or the preview
		/// frame is still nFrameIndex; else nFrameIndex becomes the new frame number.
		/// </summary>
		unsafe public byte[] GetImage(MovieListLibraryLib.ISLTMMovieCreator creator, int nSourceType, ref uint nFrameIndex)
		{
			// Locked because the image buffers and cached logo are shared by every call.
			lock (this)
			{
				if (!m_bInited || m_Player == null) return null;
				// The quantised frame number, truncated to uint to match the caller's index.
				uint nFrame = (uint)PreviewFrameNumber();
				// The caller already holds this frame, so nothing is encoded.
				if (nFrame == nFrameIndex) return null;
				try
				{
					byte[] image = null;
					if (nSourceType == 2)
					{
						// m_pLogo holds the encoded logo; new byte[1] means no logo, null a logo
						// still to be rendered at the output's size.
						if (m_pLogo == null)
						{
							FDExtSrvdLib.CBoardVideoParams objDesc = new FDExtSrvdLib.CBoardVideoParams();
							m_OutputPreview.FDGetVideoParams(ref objDesc);
							// The logo is rendered at the output preview's size.
							var movie = (MovieListLibraryLib.ISLTMMovie7)creator.CreateMovie(MovieListLibraryLib.SLTMMovieType.Image, m_szLogo, 0, objDesc.m_DX, objDesc.m_DY);
							var prep = new MovieListLibraryLib.PrepareInfo { _requestedFormatsOrder = new uint[] { 8, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF } };
							prep._cb = System.Runtime.InteropServices.Marshal.SizeOf(prep);
							movie.PrepareEx(ref prep);
							var shot = new MovieListLibraryLib.ShotInfo();
							shot._cb = System.Runtime.InteropServices.Marshal.SizeOf(shot);
							movie.GetCurrShotEx(ref shot);
							// The copy is clamped to the buffer size, so a larger render is cut
							// short.
							System.Runtime.InteropServices.Marshal.Copy(shot._pShot, m_pBuffer4Image, 0, Math.Min(m_nImageSize, 4 * shot._cx * shot._cy));
							Marshal.ReleaseComObject(movie);
							m_pLogo = ScaleAndEncode(shot._cx, shot._cy);
						}
						if (m_pLogo.Length > 1) image = m_pLogo;
					}
					else
					{
						// Only sources with the IFDCaptureVideoEx interface are read; any other
						// source type or a missing input preview gives null.
						var video = (nSourceType == 0 ? m_OutputPreview : nSourceType == 1 ? m_InputPreview : null) as FDExtSrvdLib.IFDCaptureVideoEx;
						if (video == null) return null;
						FDExtSrvdLib.CBoardVideoParams objDesc = new FDExtSrvdLib.CBoardVideoParams();
						video.FDGetVideoParams(ref objDesc);
						ulong nNumber, nWSS;
						fixed (byte* p = m_pBuffer4Image)
						{
							// The frame is read as BGRA with a stride of 4*width, at most
							// m_nImageSize bytes.
							video.FDReadVideoFrameData(p, (uint)m_nImageSize, 4 * objDesc.m_DX, out nNumber, out nWSS, FDExtSrvdLib.CFDCaptureVideoFormat.FDCaptureVideoFormat_BGRA);
						}
						image = ScaleAndEncode(objDesc.m_DX, objDesc.m_DY);
					}
					// nFrameIndex advances only when an image is returned, so a failed read is
					// retried at the same frame.
					if (image != null) nFrameIndex = nFrame;
					return image;
				}
				catch
				{
					// Any COM or encoding exception gives null and leaves nFrameIndex unchanged.
					return null;
				}
			}
		}

		/// <summary>
		/// Downscales the frame in m_pBuffer4Image, 4x2 when wider than 1024 pixels, else 2x1, and
		/// encodes it; each pixel then stands for an area twice as wide as tall, hence 48 x 96 dpi.
		/// </summary>
		unsafe private byte[] ScaleAndEncode(int dx, int dy)
		{
			fixed (byte* p = m_pBuffer4Image)
			{
				// E.g. 1920x1080 becomes 480x540, while 720x576 becomes 360x576.
				if (dx > 1024)
				{
					dx /= 4;
					dy /= 2;
					Scale_4x2(p, dx, dy);
				}
				else
				{
					dx /= 2;
					Scale_2x1(p, dx, dy);
				}
				return EncodeImage((IntPtr)p, dx, dy, 48.0, 96.0);
			}
		}

		private byte[] EncodeImage(IntPtr buffer, int dx, int dy, double dpiX, double dpiY)
		{
			// Pixels are read as premultiplied BGRA with a stride of 4*dx and exactly dx*dy*4
			// bytes.
			BitmapSource bitmap = BitmapSource.Create(dx, dy, dpiX, dpiY, PixelFormats.Pbgra32, null, buffer, dy * dx * 4, dx * 4);
			JpegBitmapEncoder enc = new JpegBitmapEncoder() { QualityLevel = 60 };
			enc.Frames.Clear();
			enc.Frames.Add(BitmapFrame.Create(bitmap));
			enc.FlipVertical = true;
			// A MemoryStream over an existing array cannot grow, so a JPEG larger than
			// m_pBuffer4Encode makes Save throw.
			MemoryStream encoder_stream = new MemoryStream(m_pBuffer4Encode);
			enc.Save(encoder_stream);
			// The stream's length starts as the whole buffer; trimming to the written position
			// keeps ToArray from returning trailing bytes past the JPEG.
			encoder_stream.SetLength(encoder_stream.Position);
			return encoder_stream.ToArray();
		}

		private bool disposed = false;

		/// <summary>
		/// Releases the three COM objects only on the first call; release errors are ignored, and
		/// clearing m_bInited makes the inited checks return early.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				try
				{
					// fini
					if (m_Player != null)
					{
						Marshal.ReleaseComObject(m_Player);
						m_Player = null;
					}
					if (m_OutputPreview != null)
					{
						Marshal.ReleaseComObject(m_OutputPreview);
						m_OutputPreview = null;
					}
					if (m_InputPreview != null)
					{
						Marshal.ReleaseComObject(m_InputPreview);
						m_InputPreview = null;
					}
				}
				catch{}
				// mark
				this.disposed = true;
				m_bInited = false;
			}
		}

		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Case-sensitive: true for an exact match or when the capture name begins with "RVirt
		/// &lt;name&gt; on", e.g. input "SDI 1" matches "RVirt SDI 1 on board".
		/// </summary>
		private static bool IsInputName(string szPlayerName, string szCaptureName)
		{
			if (szPlayerName == szCaptureName) return true;
			string szRvirt = string.Format("RVirt {0} on", szPlayerName);
			if (0 == string.Compare(szCaptureName, 0, szRvirt, 0, szRvirt.Length)) return true;
			return false;
		}

		/// <summary>
		/// Converts a fixed-size UTF-16 array to a string, stopping at the first zero or at the
		/// array end when there is none.
		/// </summary>
		public static string wchar2string(ushort[] src)
		{
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < src.Length && src[i] != '\0'; i++)
			{
				sb.Append((char)src[i]);
			}
			return sb.ToString();
		}
	}
}
