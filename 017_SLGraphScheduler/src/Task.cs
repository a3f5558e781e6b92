using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SLStreamCapture;

namespace SLGraphScheduler
{
    enum TaskState
    {
        Stopped,
        Running,
        Error
    }

    /// <summary>
    /// A named set of graphs that the schedule starts and stops together. Each graph depends on the
    /// graphs added to the task before it, so graphs start in the order they were added and stop
    /// in the reverse order. A task whose start fails stays in Error, with its graphs stopped, and
    /// the schedule no longer starts it.
    /// </summary>
    class Task
    {
        private string _name;
        private SLGraphScheduler _scheduler;
        private List<Graph> _graphList = new List<Graph>();
        private volatile TaskState _state = TaskState.Stopped;

        internal Task(string name, SLGraphScheduler scheduler)
        {
            _name = name;
            _scheduler = scheduler;
        }

        internal string Name
        {
            get { return _name; }
        }

        internal TaskState State
        {
            get { return _state; }
        }

        internal List<Graph> GraphList
        {
            get { return _graphList; }
        }

        /// <summary>
        /// Starts every graph that is not running yet, dependencies first. Called by the schedule
        /// on every pass while the task is due, so running graphs are left alone.
        /// </summary>
        internal void Start()
        {
            if (_state == TaskState.Error)
                return;
            foreach (Graph graph in GetStartOrder())
            {
                if (!graph.Start())
                {
                    StopGraphs();
                    _state = TaskState.Error;
                    return;
                }
            }
            _state = TaskState.Running;
        }

        /// <summary>
        /// Stops the running graphs, dependants first. An Error state is kept.
        /// </summary>
        internal void Stop()
        {
            StopGraphs();
            if (_state == TaskState.Running)
                _state = TaskState.Stopped;
        }

        private void StopGraphs()
        {
            List<Graph> order = GetStartOrder();
            for (int i = order.Count - 1; i >= 0; i--)
                order[i].Stop();
        }

        /// <summary>
        /// Works on a copy of the graph list taken without ModificationLock: Stop is also called
        /// with the schedule's list locked, which the schedule thread locks after ModificationLock.
        /// </summary>
        private List<Graph> GetStartOrder()
        {
            List<Graph> pending = new List<Graph>(_graphList.ToArray());
            pending.RemoveAll(g => g == null);
            List<Graph> order = new List<Graph>();
            while (pending.Count > 0)
            {
                Graph next = pending.Find(g => g.GraphDependencies.TrueForAll(d => !pending.Contains(d)));
                if (next == null)
                    next = pending[0];
                pending.Remove(next);
                order.Add(next);
            }
            return order;
        }

        /// <summary>
        /// Moves the graph into this task; it depends on the graphs already in it.
        /// </summary>
        private void AddGraph(Graph graph)
        {
            if (graph.Task != null)
            {
                foreach (Graph graph2 in graph.Task.GraphList)
                    graph2.GraphDependencies.Remove(graph);
                graph.Task.GraphList.Remove(graph);
            }
            graph.GraphDependencies.Clear();
            graph.GraphDependencies.AddRange(_graphList);
            _graphList.Add(graph);
            graph.Task = this;
        }

        private Graph FindGraph(XmlNode xmlNode, string nameAttr)
        {
            XmlAttribute serverAttr = XmlHelper.GetAttributeByName(xmlNode, "Server");
            XmlAttribute graphAttr = XmlHelper.GetAttributeByName(xmlNode, nameAttr);
            if (serverAttr == null || graphAttr == null)
                return null;
            GraphServer server = _scheduler.GetServerByName(serverAttr.Value);
            return server == null ? null : server.FindGraphByName(graphAttr.Value);
        }

        internal void SaveState(XmlNode xmlTask)
        {
            XmlHelper.AppendAttribute(xmlTask, "Name", _name);
            foreach (Graph graph in _graphList)
            {
                XmlNode xmlGraph = xmlTask.AppendChild(xmlTask.OwnerDocument.CreateElement("Graph"));
                XmlHelper.AppendAttribute(xmlGraph, "Server", graph.Server.Name);
                XmlHelper.AppendAttribute(xmlGraph, "Name", graph.Name);
            }
        }

        /// <summary>
        /// Graphs that no longer exist on their server are skipped.
        /// </summary>
        internal void LoadState(XmlNode xmlTask)
        {
            foreach (XmlNode xmlGraph in xmlTask.ChildNodes)
            {
                if (xmlGraph.NodeType != XmlNodeType.Element || xmlGraph.Name != "Graph")
                    continue;
                Graph graph = FindGraph(xmlGraph, "Name");
                if (graph != null)
                    AddGraph(graph);
            }
        }

        /// <summary>
        /// Handles AddGraph (Server and Graph attributes of the request).
        /// </summary>
        internal bool ProcessRequest(XmlNode xmlObj, string request, out string result)
        {
            result = "";
            XmlDocument xmlRequest = new XmlDocument();
            xmlRequest.XmlResolver = null;
            xmlRequest.LoadXml(request);
            XmlNode xmlReq = XmlHelper.GetFirtsElementByName(xmlRequest.ChildNodes, "Request");
            if (xmlReq == null)
                return false;
            XmlAttribute reqAttr = XmlHelper.GetAttributeByName(xmlReq, "Request");
            XmlDocument xmlRes = new XmlDocument();
            XmlNode xmlResult = xmlRes.AppendChild(xmlRes.CreateElement("Result"));
            bool res = false;
            if (reqAttr != null && reqAttr.Value == "AddGraph")
            {
                lock (_scheduler.ModificationLock)
                {
                    Graph graph = FindGraph(xmlReq, "Graph");
                    if (graph == null)
                    {
                        XmlHelper.AddErrorDescription(xmlResult, 2, "Graph with such name does not exist.");
                    }
                    else
                    {
                        AddGraph(graph);
                        _scheduler.SetModified();
                        res = true;
                    }
                }
            }
            else
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Request type is invalid.");
            }
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                xmlRes.Save(sw);
                result = sw.ToString();
            }
            return res;
        }
    }
}
