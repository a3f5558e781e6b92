// Stand-in for the graph engine's graph manager (COM SLGraphServiceLib.SLGraphMgrClass). Every
// instance sees one process-wide registry of named graphs; the graphs themselves are the
// SLGraphInstanceLib stand-in's SLGraphClass, created by type name as COM would by class id.
using System;
using System.Collections.Generic;

namespace SLGraphServiceLib
{
    public class SLGraphMgrClass : SLGraphMgr
    {
        private static readonly Dictionary<string, object> _graphs = new Dictionary<string, object>();

        public object CreateGraphByName(string name)
        {
            lock (_graphs)
            {
                if (_graphs.ContainsKey(name))
                    throw new InvalidOperationException("Graph '" + name + "' already exists.");
                object graph = Activator.CreateInstance(Type.GetType("SLGraphInstanceLib.SLGraphClass, SLGraphInstanceLib", true));
                _graphs.Add(name, graph);
                return graph;
            }
        }

        public object GetGraphByName(string name)
        {
            lock (_graphs)
            {
                object graph;
                return _graphs.TryGetValue(name, out graph) ? graph : null;
            }
        }

        public void DeleteGraph(object graph)
        {
            lock (_graphs)
            {
                foreach (KeyValuePair<string, object> pair in _graphs)
                {
                    if (pair.Value == graph)
                    {
                        DeleteGraphByName(pair.Key);
                        return;
                    }
                }
            }
        }

        public void DeleteGraphByName(string name)
        {
            lock (_graphs)
            {
                if (!_graphs.Remove(name))
                    throw new ArgumentException("Graph '" + name + "' does not exist.");
            }
        }
    }
}
