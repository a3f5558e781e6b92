using System;

namespace FDToolkit
{
/// <summary>
/// Values are passed as they are to TEMovie_SetAudioCoding, so they must not be renumbered.
/// </summary>
public enum AudioIDs : int 
{//как описано в документации для TEMovie_SetAudioCoding 
          NoAudio  = -1, // можно когда только видео
          Mono1    = 0,
          Mono2    = 1,
          Mono3    = 2,
          Mono4    = 3,
          Stereo1  = 100,
          Stereo2  = 101,
          Quadro   = 200
}

/// <summary>
/// Bits can be combined; All sets all five display bits, 31.
/// </summary>
[Flags]
  public enum ShowFlags
	{
	None			=  0, // ничего не показывается
	Name			=  1, // имя 
	Source		=  2, // источник
	Description	=  4, // описание
	Hotkey		=  8, // аппаратная функциональная клавиша
	GPI				=  16,// gpi-метод
	All			   =   ((Name | Source | Description | Hotkey | GPI))
	}
  
public enum MovieFormats :uint
{
  MF_UYVY = 0,
  MF_YUY2 = 5,
  MF_BGR =  7,
  MF_BGRA = 8,
  /// <summary>
  /// Marks that no frame format is set, kept apart from MF_UYVY, which is 0.
  /// </summary>
  MF_EMPTY = uint.MaxValue
}

public enum VideoTypes
{
  lv_NoSignal  = 0,
  lv_File  = 1,
  lv_Input = 2
}

public enum SourceType { NotSet=0, File=1, VideoIn=2}
public enum OpenXMLResult
{
  oxr_OK = 0,
  oxr_FileNotFound = 1,
  oxr_ElemNotFound  = 2,
  oxr_BadFormat  = 3,
  oxr_InitFailed  = 4
}

}//namespace
