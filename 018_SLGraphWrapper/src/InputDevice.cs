/*
 * Models one input device of a graph. The constructor reads an InputDevice XML element, searches
 * the device manager for a device matching the filter name, the numeric type and an optional
 * subtype, applies the stored settings to it, adds it to the COM graph and records its class ID in
 * _componentId. Later calls find the live device again by that class ID through GetInputDevice.
 * ProcessRequest dispatches XML requests that read or replace settings, read statistics, and list,
 * add or remove programs. Save and SaveConfiguration write the device back to XML, and the program
 * list is handed to InputProgram objects for component loading, stream checks and lookups.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

using SLGraphServiceLib;
using SLGraphInstanceLib;
using SLStreamCapture;

namespace SLGraphWrapper
{
  /// <summary>
  /// _componentId stays Guid.Empty until the constructor or CreateDevice matches a device, so every
  /// lookup through GetInputDevice depends on one of them having succeeded first.
  /// </summary>
  internal class InputDevice
  {
    // Reference to the managing graph.
    private Graph _graph;

    // Unique identifier.
    private Guid _componentId = Guid.Empty;

    // Unique identifier.
    private string _id;

    // Optional info.
    private string _displayName;

    // Device settings info.
    private string _filterName;
    /// <summary>
    /// Type and subtype are kept as decimal text and compared with ((int)value).ToString(), so a
    /// device reporting type 3 matches only "3", not "03" or " 3".
    /// </summary>
    private string _type;
    private string _subtype;

    // Device current configuration like XML text.
    private string _configuration;
    /// <summary>
    /// Taken by ProcessRequest, Save and SaveConfiguration, so a request handler and a save on the
    /// same device never run at once; the other members do not take it.
    /// </summary>
    private Object _configurationLock = new Object();

    // List of programs.
    private List<InputProgram> _programs = new List<InputProgram>();

    /// <summary>
    /// Builds the device from its XML element in a fixed order: identity attributes, then the
    /// search for and attachment of the live device, then the child programs, which receive this
    /// instance as their owner.
    /// </summary>
    public InputDevice(Graph graph, ISLGraph slGraph, XmlNode xmlInputDevice)
    {
      string internalName = null, physicalName = null;
      SLTypeDevice typeDevice = 0;
      SLSubtypeDevice subtypeDevice = 0;

      _graph = graph;

      // Set ID
      XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlInputDevice, "Id");
      // Without an Id attribute a new GUID string is used, so the Id differs each time such XML is
      // loaded.
      if (xmlAttr == null)
        _id = System.Guid.NewGuid().ToString();
      else
        _id = xmlAttr.Value;

      // When Type and FilterName are specified the device could be created.
      xmlAttr = XmlHelper.GetAttributeByName(xmlInputDevice, "FilterName");
      XmlAttribute xmlAttr2 = XmlHelper.GetAttributeByName(xmlInputDevice, "TypeDevice");
      XmlAttribute xmlAttr3 = XmlHelper.GetAttributeByName(xmlInputDevice, "SubtypeDevice");
      // FilterName and TypeDevice are only accepted as a pair; if either is missing both stay
      // null, no device is searched for, and SubtypeDevice is still kept.
      if ((xmlAttr != null) && (xmlAttr2 != null))
      {
        _filterName = xmlAttr.Value;
        _type = xmlAttr2.Value;
      }
      if (xmlAttr3 != null)
      {
        _subtype = xmlAttr3.Value;
      }

      // Display Name.
      xmlAttr = XmlHelper.GetAttributeByName(xmlInputDevice, "DisplayName");
      if (xmlAttr != null)
      {
        _displayName = xmlAttr.Value;
      }

      // Get XML Configuration.
      _configuration = XmlHelper.GetChildsXml(xmlInputDevice, "Settings");

      // Create device to add graph.
      if (_filterName != null && _type != null)
      {
        // Devices are tried in index order and the first one that matches and is added without an
        // exception wins.
        SLGraphServiceLib.ISLDeviceMgr slDevMgr = new SLGraphServiceLib.SLDeviceMgrClass();
        try
        {
          int devCount = slDevMgr.GetCountInputDevice();
          for (int i = 0; i < devCount; i++)
          {
            ISLInputDeviceEx slDevEx = null;
            SLInputDevice slInputDevice = null;
            try
            {
              slInputDevice = slDevMgr.GetInputDeviceByIndex(i);
              slDevEx = slInputDevice as ISLInputDeviceEx;
              slInputDevice.GetDeviceInfo(ref internalName, ref physicalName, ref typeDevice);
              // A device without ISLInputDeviceEx is matched on name and type only. With it, the
              // subtype must also match when _subtype is non-empty: _subtype "2" rejects a device
              // reporting subtype 1, while an empty _subtype accepts any subtype.
              if (slDevEx == null)
              {
                if ((internalName != _filterName) || (_type != ((int)typeDevice).ToString()))
                  continue;   // Search to the end of enumeration
              }
              else
              {
                slDevEx.GetSubtypeDevice(ref subtypeDevice);
                if ((internalName != _filterName) ||
                    (_type != ((int)typeDevice).ToString()) ||
                    ((!String.IsNullOrEmpty(_subtype)) && (_subtype != ((int)subtypeDevice).ToString())))
                  continue;   // Search to the end of enumeration
              }

              // If the cast or GetClassID throws, the outer catch swallows it and the loop moves
              // on to the next device.
              ISLPersist persist = (ISLPersist)slInputDevice;
              _componentId = persist.GetClassID();
              ISLConfig cfg = slInputDevice as ISLConfig;
              // An exception while applying settings, including a null cfg, is swallowed, so the
              // device is still added with whatever settings it has.
              try
              {
                if (_configuration != null)
                {
                  cfg.Set(_configuration);
                }
              }
              catch
              {
              }

              // If AddInputDevice throws, the break is skipped and the search continues with the
              // next device.
              slGraph.AddInputDevice(slInputDevice);
              xmlAttr = XmlHelper.GetAttributeByName(xmlInputDevice, "HasClocks");
              // Only the exact, case-sensitive text "True" makes this device the clock owner.
              if (xmlAttr != null && xmlAttr.Value == "True")
                ((ISLClockOwner)slGraph).SetOwner(slInputDevice);
              break;  // I've found the device
            }
            catch
            {
            }
            finally
            {
              // Runs on every path, including after a successful add; later code reaches the
              // device again through GetInputDevice by class ID.
              if (slInputDevice != null)
                Marshal.ReleaseComObject(slInputDevice);
            }
          }
        }
        finally
        {
          Marshal.ReleaseComObject(slDevMgr);
        }
      }

      // Create programs.
      foreach (XmlNode xmlNode in xmlInputDevice.ChildNodes)
      {
        // Only element children named Program become programs, and each one loads its links before
        // it is added to the list.
        if ((xmlNode.NodeType == XmlNodeType.Element) && (xmlNode.Name == "Program"))
        {
          InputProgram inputProgram = new InputProgram(graph, this, xmlNode);
          inputProgram.LoadLinks(xmlNode);
          _programs.Add(inputProgram);
        }
      }
    }

    // Search for an input device into the SL Graph object by the unique component ID.
    public static ISLInputDevice GetInputDevice(ISLGraph slGraph, Guid componentId)
    {
      // Walks the graph's input devices one at a time and stops with null when Next yields no
      // object. A matching object is returned without being released, so the caller owns it.
      // Objects that do not match, or whose class ID read throws, are released before the next
      // step.
      SLEnumInputDevice enumInpDevices = slGraph.GetEnumInputDevice();
      uint numberOfComponents = 0;
      Object pAO = null;
      try
      {
        enumInpDevices.Reset();
        while (true)
        {
          // Only pAO is checked to detect the end; numberOfComponents is not inspected.
          enumInpDevices.Next(1, ref pAO, ref numberOfComponents);
          if (pAO == null)
            return null;
          ISLPersist persist = pAO as ISLPersist;
          try
          {
            if ((persist != null) && (persist.GetClassID() == componentId))
              return pAO as ISLInputDevice;
          }
          catch
          {
          }
          Marshal.ReleaseComObject(pAO);
        }
      }
      finally
      {
        Marshal.ReleaseComObject(enumInpDevices);
      }
    }

    // Unique identifier.
    public string Id
    {
      get { return _id; }
    }

    // Unique identifier.
    public Guid ComponentId
    {
      get { return _componentId; }
    }

    /// <summary>
    /// Finds the live device by _componentId, reads its class ID, then enumerates the graph's
    /// programs through ISLParser. It returns the first program whose input device has that class
    /// ID and whose input number equals progIndex. The returned program is not released here, so
    /// the caller owns it. Returns null when the device is not in the graph or no program matches.
    /// </summary>
    public SLProgram GetProgramByIndex(ISLGraph slGraph, uint progIndex)
    {
      uint numberOfComponents = 0;
      ISLPersist slPersist = GetInputDevice(slGraph, _componentId) as ISLPersist;
      try
      {
        if (slPersist == null)
          return null;
        Guid componentId = slPersist.GetClassID();
        SLEnumProgram enumProgram = ((ISLParser)slGraph).GetEnumProgram();
        enumProgram.Reset();
        while (true)
        {
          SLProgram program = null;
          enumProgram.Next(1, ref program, ref numberOfComponents);
          if (program == null)
            return null;
          ISLPersist input = null;
          try
          {
            input = program.GetInputDevice() as ISLPersist;
            // If a program's input device query throws, that program is skipped as a non-match.
            if ((input != null) && (input.GetClassID() == componentId) && (program.GetInputNumber() == progIndex))
              return program;
          }
          catch
          {
          }
          finally
          {
            if (input != null)
              Marshal.ReleaseComObject(input);
          }
          if (program != null)
            Marshal.ReleaseComObject(program);
        }
      }
      finally
      {
        if (slPersist != null)
          Marshal.ReleaseComObject(slPersist);
      }
    }

    /// <summary>
    /// Works like the instance overload, but takes the device directly and leaves the release of
    /// slDevice to the caller.
    /// </summary>
    public static SLProgram GetProgramByIndex(ISLGraph slGraph, ISLInputDevice slDevice, uint progIndex)
    {
      uint numberOfComponents = 0;
      ISLPersist slPersist = slDevice as ISLPersist;
      if (slPersist == null)
        return null;
      Guid componentId = slPersist.GetClassID();
      SLEnumProgram enumProgram = ((ISLParser)slGraph).GetEnumProgram();
      enumProgram.Reset();
      while (true)
      {
        SLProgram program = null;
        enumProgram.Next(1, ref program, ref numberOfComponents);
        if (program == null)
          return null;
        ISLPersist input = null;
        try
        {
          input = program.GetInputDevice() as ISLPersist;
          if ((input != null) && (input.GetClassID() == componentId) && (program.GetInputNumber() == progIndex))
            return program;
        }
        catch
        {
        }
        finally
        {
          if (input != null)
            Marshal.ReleaseComObject(input);
        }
        if (program != null)
          Marshal.ReleaseComObject(program);
      }
    }

    // Search the programs of this input device for a program identifier.
    public InputProgram GetProgramById(string progrId)
    {
      // Ids are compared case-insensitively and the first match is returned; null if none matches.
      foreach (InputProgram inputProgram in _programs)
      {
        if (String.Compare(inputProgram.Id, progrId, true) == 0)
          return inputProgram;
      }
      return null;
    }

    /// <summary>
    /// Enumerates the live list, so AddProgram or RemoveProgram during enumeration makes the
    /// enumerator throw InvalidOperationException on its next MoveNext.
    /// </summary>
    public IEnumerator<InputProgram> GetProgramEnumerator()
    {
      return _programs.GetEnumerator();
    }

    /// <summary>
    /// Repeats the constructor's device search for use after a settings change. Clock ownership
    /// here comes from _graph.DeviceWithClocks rather than the HasClocks attribute. Returns the
    /// device it added, or null.
    /// </summary>
    private SLInputDevice CreateDevice(ISLGraph slGraph)
    {
      string internalName = null, physicalName = null;
      SLTypeDevice typeDevice = 0;
      SLSubtypeDevice subtypeDevice;

      SLGraphServiceLib.ISLDeviceMgr slDevMgr = new SLGraphServiceLib.SLDeviceMgrClass();
      try
      {
        int devCount = slDevMgr.GetCountInputDevice();
        for (int i = 0; i < devCount; i++)
        {
          ISLInputDeviceEx slDevEx = null;
          subtypeDevice = 0;
          SLInputDevice slInputDevice = null;
          try
          {
            slInputDevice = slDevMgr.GetInputDeviceByIndex(i);
            slInputDevice.GetDeviceInfo(ref internalName, ref physicalName, ref typeDevice);
            slDevEx = slInputDevice as ISLInputDeviceEx;
            if (slDevEx != null)
              slDevEx.GetSubtypeDevice(ref subtypeDevice);
            if (internalName == _filterName)
            {
              if (_type == ((int)typeDevice).ToString())
              {
                // Accepts a device that lacks ISLInputDeviceEx, or any subtype when _subtype is
                // empty, or an exact subtype match.
                if ((slDevEx == null) || (String.IsNullOrEmpty(_subtype)) || (_subtype == ((int)subtypeDevice).ToString()))
                {
                  // Save componentId.
                  try
                  {
                    ISLPersist persist = (ISLPersist)slInputDevice;
                    _componentId = persist.GetClassID();
                    ISLConfig cfg = slInputDevice as ISLConfig;
                    if (_configuration != null)
                    {
                      cfg.Set(_configuration);
                    }
                  }
                  catch
                  {
                  }
                  slGraph.AddInputDevice(slInputDevice);
                  if (_graph.DeviceWithClocks == this)
                    ((ISLClockOwner)slGraph).SetOwner(slInputDevice);
                  return slInputDevice;  // We've finished
                }
              }
            }
          }
          catch
          {
          }
          finally
          {
            if (slInputDevice != null)
              Marshal.ReleaseComObject(slInputDevice);
          }
        }
        // Reached when no device matched or every attempt threw.
        return null;  // An error ocurred.
      }
      finally
      {
        Marshal.ReleaseComObject(slDevMgr);
      }
    }

    /// <summary>
    /// Reads the first Request element of the request document, not xmlObj, and dispatches on its
    /// Request attribute using exact, case-sensitive names. A missing element, a missing attribute
    /// or an unknown name returns false. The whole handler runs under _configurationLock.
    /// </summary>
    public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
    {
      lock (_configurationLock)
      {
        XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
        if (xmlRequest == null)
          return false;

        XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "Request");
        if (xmlAttr == null)
          return false;

        if (xmlAttr.Value == "GetConfiguration")
          return GetConfiguration(xmlResult);
        else if (xmlAttr.Value == "SetConfiguration")
          return SetConfiguration(xmlRequest, xmlResult);
        else if (xmlAttr.Value == "GetStatistics")
          return GetStatistics(xmlResult);
        else if (xmlAttr.Value == "ListProgram")
          return ListPrograms(xmlDocRes, xmlResult);
        else if (xmlAttr.Value == "AddProgram")
          return AddProgram(xmlRequest, xmlDocRes, xmlResult);
        else if (xmlAttr.Value == "RemoveProgram")
          return RemoveProgram(xmlRequest, xmlResult);
        else if (xmlAttr.Value == "SetClocks")
          return SetClocks(xmlRequest, xmlResult);

        return false;
      }
    }

    /// <summary>
    /// Opens the graph by name through a new graph manager, finds this device, and appends its
    /// current settings string as a Configuration attribute. Returns false when the graph or the
    /// device is not found.
    /// </summary>
    private bool GetConfiguration(XmlNode xmlResult)
    {
      SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
      ISLGraph slGraph = null;
      ISLConfig slCfg = null;
      try
      {
        slGraph = slGraphMgr.GetGraphByName(_graph.GraphName) as ISLGraph;
        if (slGraph == null)
          return false;

        slCfg = GetInputDevice(slGraph, _componentId) as ISLConfig;
        if (slCfg == null)
          return false;

        XmlHelper.AppendAttribute(xmlResult, "Configuration", slCfg.Get());
        return true;
      }
      finally
      {
        if (slCfg != null)
          Marshal.ReleaseComObject(slCfg);

        if (slGraph != null)
          Marshal.ReleaseComObject(slGraph);

        Marshal.ReleaseComObject(slGraphMgr);
      }
    }

    /// <summary>
    /// Updates the stored identity and settings from the request attributes, then rebuilds the live
    /// device if anything relevant changed. DisplayName is taken whenever it is present and never
    /// forces a rebuild.
    /// </summary>
    private bool SetConfiguration(XmlNode xmlRequest, XmlNode xmlResult)
    {
      SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
      ISLGraph slGraph = null;
      ISLConfig slCfg = null;
      try
      {
        slGraph = slGraphMgr.GetGraphByName(_graph.GraphName) as ISLGraph;
        if (slGraph == null)
          return false;

        XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "DisplayName");
        if (xmlAttr != null)
        {
          _displayName = xmlAttr.Value;
        }

        bool needToCreate = false;

        xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "FilterName");
        XmlAttribute xmlAttr2 = XmlHelper.GetAttributeByName(xmlRequest, "TypeDevice");
        if ((xmlAttr != null) && (xmlAttr2 != null))
        {
          // Names and types are compared case-insensitively, so changing "3" to "3" or changing
          // only the letter case of the filter name does not force a rebuild.
          if ((_filterName == null) || (_type == null) ||
              (String.Compare(_filterName, xmlAttr.Value, true) != 0) || 
              (String.Compare(_type, xmlAttr2.Value, true) != 0))
          {
            _filterName = xmlAttr.Value;
            _type = xmlAttr2.Value;
            needToCreate = true;   // A new device will be needed.
          }
        }

        xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "SubtypeDevice");
        if (xmlAttr != null)
        {
          // When the stored subtype is empty, any SubtypeDevice attribute counts as a change, even
          // an empty one.
          if (String.IsNullOrEmpty(_subtype) || (String.Compare(_subtype, xmlAttr.Value, true) != 0))
          {
            _subtype = xmlAttr.Value;
            needToCreate = true;   // A new device will be needed.
          }
        }

        bool changeConfig = false;

        // Get XML Configuration.
        xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "Configuration");
        if (xmlAttr != null)
        {
          _configuration = xmlAttr.Value;
          changeConfig = true;  // Config will be set.
        }

        // The old device is removed by class ID, and CreateDevice then searches again, applies
        // _configuration and updates _componentId. A settings-only change also goes through remove
        // and re-add. The result of CreateDevice is ignored, so true is returned even if no device
        // was found.
        if (needToCreate || changeConfig)
        {
          // Delete device.
          slCfg = GetInputDevice(slGraph, _componentId) as ISLConfig;
          if (slCfg != null)
            slGraph.RemoveInputDevice(slCfg);

          // Create device to add graph.
          CreateDevice(slGraph);
        }

        // If device changes all programs will be invalid.
        if (needToCreate)
        {
          foreach (InputProgram inputProgram in _programs)
          {
            inputProgram.ClearStreams();
          }
        }

        return true;
      }
      finally
      {
        if (slCfg != null)
          Marshal.ReleaseComObject(slCfg);

        if (slGraph != null)
          Marshal.ReleaseComObject(slGraph);

        Marshal.ReleaseComObject(slGraphMgr);
      }
    }

    /// <summary>
    /// Asks the graph, through ISLDeviceStatistics, for this device's statistics and appends them
    /// as a Statistics attribute. Returns false when the graph or the device is not found.
    /// </summary>
    private bool GetStatistics(XmlNode xmlResult)
    {
      SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
      ISLGraph slGraph = null;
      ISLConfig slCfg = null;
      try
      {
        slGraph = slGraphMgr.GetGraphByName(_graph.GraphName) as ISLGraph;
        if (slGraph == null)
          return false;

        SLGraphInstanceLib.ISLDeviceStatistics slDevStats = slGraph as SLGraphInstanceLib.ISLDeviceStatistics;

        slCfg = GetInputDevice(slGraph, _componentId) as ISLConfig;
        if (slCfg == null)
          return false;

        String stats = slDevStats.GetStatistics(slCfg);
        XmlHelper.AppendAttribute(xmlResult, "Statistics", stats);
        return true;
      }
      finally
      {
        if (slCfg != null)
          Marshal.ReleaseComObject(slCfg);

        if (slGraph != null)
          Marshal.ReleaseComObject(slGraph);

        Marshal.ReleaseComObject(slGraphMgr);
      }
    }

    /// <summary>
    /// Looks the program up by the request's Id attribute and drops its local links to output
    /// programs before removing it from the list.
    /// </summary>
    private bool RemoveProgram(XmlNode xmlRequest, XmlNode xmlResult)
    {
      InputProgram inputProgram = GetProgramById(XmlHelper.GetAttributeByName(xmlRequest, "Id").Value);
      inputProgram.RemoveOutputProgramsLocal();
      _programs.Remove(inputProgram);
      return true;
    }

    /// <summary>
    /// Builds the program from the Request element itself, checks its streams (the result is
    /// ignored), adds it, and writes it into the response. Unlike the constructor, it does not call
    /// LoadLinks.
    /// </summary>
    private bool AddProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
    {
      InputProgram inputProgram = new InputProgram(_graph, this, xmlRequest);
      inputProgram.CheckStreams();
      _programs.Add(inputProgram);
      inputProgram.Save(xmlDocRes, xmlResult);
      return true;
    }

    /// <summary>
    /// Writes every program under xmlResult in list order.
    /// </summary>
    private bool ListPrograms(XmlDocument xmlDocRes, XmlNode xmlResult)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        inputProgram.Save(xmlDocRes, xmlResult);
      }
      return true;
    }

    /// <summary>
    /// Only records this device on the graph wrapper. Within this class, the COM clock owner is set
    /// from that record the next time CreateDevice runs.
    /// </summary>
    private bool SetClocks(XmlNode xmlRequest, XmlNode xmlResult)
    {
      _graph.DeviceWithClocks = this;
      return true;
    }

    // Save in XML document
    internal void Save(ISLGraph slGraph, XmlDocument xmlDoc, XmlNode xmlInputDevices)
    {
      // Writes identity attributes only; no settings and no programs. FilterName and TypeDevice
      // are written as a pair and HasClocks as "True", matching what the constructor reads back.
      lock (_configurationLock)
      {
        XmlNode xmlInputDevice = xmlInputDevices.AppendChild(xmlDoc.CreateElement("InputDevice"));
        XmlHelper.AppendAttribute(xmlInputDevice, "Id", _id);
        if (_displayName != null)
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "DisplayName", _displayName);
        }
        if (_filterName != null && _type != null)
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "FilterName", _filterName);
          XmlHelper.AppendAttribute(xmlInputDevice, "TypeDevice", _type);
        }
        if (!String.IsNullOrEmpty(_subtype))
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "SubtypeDevice", _subtype);
        }
        if (_graph.DeviceWithClocks == this)
          XmlHelper.AppendAttribute(xmlInputDevice, "HasClocks", "True");
      }
    }

    // Save all configuration.
    internal void SaveConfiguration(ISLGraph slGraph, XmlDocument xmlDoc, XmlNode xmlInputDevices)
    {
      // Writes the same attributes as Save, then the settings and the programs. Settings come from
      // the live device when it is found, otherwise from the stored text, otherwise an empty
      // string.
      lock (_configurationLock)
      {
        XmlNode xmlInputDevice = xmlInputDevices.AppendChild(xmlDoc.CreateElement("InputDevice"));
        XmlHelper.AppendAttribute(xmlInputDevice, "Id", _id);
        if (_displayName != null)
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "DisplayName", _displayName);
        }
        if (_filterName != null && _type != null)
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "FilterName", _filterName);
          XmlHelper.AppendAttribute(xmlInputDevice, "TypeDevice", _type);
        }
        if (!String.IsNullOrEmpty(_subtype))
        {
          XmlHelper.AppendAttribute(xmlInputDevice, "SubtypeDevice", _subtype);
        }
        if (_graph.DeviceWithClocks == this)
          XmlHelper.AppendAttribute(xmlInputDevice, "HasClocks", "True");

        // Get the device
        SLGraphServiceLib.ISLConfig slCfg = GetInputDevice(slGraph, _componentId) as ISLConfig;

        try
        {
          string res = "";
          if (slCfg != null)
          {
            res = slCfg.Get();
          }
          else if (_configuration != null)
          {
            res = _configuration;
          }
          XmlDocument xmlTmpDoc = new XmlDocument();
          // Wrapping in Root lets a fragment with several top-level elements, or none, parse. If
          // the text is not well-formed XML, LoadXml throws after the InputDevice element has
          // already been appended.
          xmlTmpDoc.LoadXml("<Root>" + res + "</Root>");
          XmlNode xmlTmpNode = XmlHelper.GetFirtsElementByName("Root", xmlTmpDoc.ChildNodes);
          XmlHelper.CopyNode(xmlDoc, xmlInputDevice, xmlTmpNode);

          foreach (InputProgram inputProgram in _programs)
          {
            inputProgram.SaveConfiguration(xmlDoc, xmlInputDevice);
          }
        }
        finally
        {
          if (slCfg != null)
            Marshal.ReleaseComObject(slCfg);
        }
      }
    }

    // Load each component depend of this input device.
    internal void LoadComponents(ISLGraph slGraph, SLEnumTitleEngine slSDTEEnum, SLEnumTitleEngine slHDTEEnum, SLEnumEncoder slMPEG2Enum, SLEnumEncoder slAVCEnum)
    {
      ISLInputDevice slDevice = null;
      try
      {
        // Looks up the live device once, hands it (or null if not found) to every program, and
        // releases it only after all programs are done.
        slDevice = GetInputDevice(slGraph, _componentId);
        foreach (InputProgram inputProgram in _programs)
        {
          inputProgram.LoadComponents(slGraph, slSDTEEnum, slHDTEEnum, slMPEG2Enum, slAVCEnum, slDevice);
        }
      }
      finally
      {
        if (slDevice != null)
          Marshal.ReleaseComObject(slDevice);
      }
    }
    // Load each component depend of this input device.
    internal void LoadComponents2(ISLGraph slGraph, SLEnumTitleEngine slSDTEEnum, SLEnumTitleEngine slHDTEEnum, SLEnumEncoder slMPEG2Enum, SLEnumEncoder slAVCEnum, SLEnumSplicer slSplicerEnum)
    {
      ISLInputDevice slDevice = null;
      try
      {
        // Same as LoadComponents, with the splicer enumeration also passed to each program.
        slDevice = GetInputDevice(slGraph, _componentId);
        foreach (InputProgram inputProgram in _programs)
        {
          inputProgram.LoadComponents2(slGraph, slSDTEEnum, slHDTEEnum, slMPEG2Enum, slAVCEnum, slSplicerEnum, slDevice);
        }
      }
      finally
      {
        if (slDevice != null)
          Marshal.ReleaseComObject(slDevice);
      }
    }

    internal void RemoveOutputProgramsLocal(OutputDevice outputDevice)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        // Forwards to every program so each drops its links to the given output device.
        inputProgram.RemoveOutputProgramsLocal(outputDevice);
      }
    }

    internal void RemoveOutputProgramsLocal()
    {
      foreach (InputProgram inputProgram in _programs)
      {
        inputProgram.RemoveOutputProgramsLocal();
      }
    }

    internal bool CheckProgramsStreams()
    {
      bool result = true;

      foreach (InputProgram inputProgram in _programs)
      {
        // Checks every program without stopping at the first failure, so all of them run their
        // checks. Returns false if any check failed and true for an empty list.
        if (!inputProgram.CheckStreams())
          result = false;
      }

      return result;
    }

    internal InputProgram GetInputProgram(TitleEngine titleEngine)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        // Returns the first program that contains the title engine directly.
        if (inputProgram.ContainsTitleEngine(titleEngine))
          return inputProgram;
      }
      return null;
    }

    internal InputProgram GetInputProgram(Encoder encoder)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        // For each program, checks its own encoders first and then those under its title engines
        // before moving to the next program.
        if (inputProgram.ContainsEncoder(encoder))
          return inputProgram;

        IEnumerator<TitleEngine> en = inputProgram.GetTitleEnginesEnumerator();
        en.Reset();
        while (en.MoveNext())
        {
          if (en.Current.ContainsEncoder(encoder))
            return inputProgram;
        }
      }
      return null;
    }

    internal InputProgram GetInputProgram(OutputProgram outputProgram)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        // Per program the search order is: direct output programs, then title engines and their
        // encoders, then the program's encoders, then its splicers. The first hit wins.
        if (inputProgram.ContainsOutputProgram(outputProgram))
          return inputProgram;

        IEnumerator<TitleEngine> entCE = inputProgram.GetTitleEnginesEnumerator();
        entCE.Reset();
        while (entCE.MoveNext())
        {
          if (entCE.Current.ContainsOutputProgram(outputProgram))
            return inputProgram;

          IEnumerator<Encoder> entE = entCE.Current.GetEncodersEnumerator();
          entE.Reset();
          while (entE.MoveNext())
          {
            if (entE.Current.ContainsOutputPrograms(outputProgram))
              return inputProgram;
          }
        }

        IEnumerator<Encoder> en = inputProgram.GetEncodersEnumerator();
        en.Reset();
        while (en.MoveNext())
        {
          if (en.Current.ContainsOutputPrograms(outputProgram))
            return inputProgram;
        }

        IEnumerator<Splicer> ens = inputProgram.GetSplicersEnumerator();
        ens.Reset();
        while (ens.MoveNext())
        {
          if (ens.Current.ContainsOutputPrograms(outputProgram))
            return inputProgram;
        }
      }
      return null;
    }

    internal InputProgram GetInputProgram(Splicer splicer)
    {
      foreach (InputProgram inputProgram in _programs)
      {
        // Only splicers held directly by a program are searched.
        if (inputProgram.ContainsSplicer(splicer))
          return inputProgram;
      }
      return null;
    }
  }
}
