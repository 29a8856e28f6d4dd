/*
 * Builds a directed graph in memory and renders it as Graphviz DOT text. Callers create nodes by
 * name through GetOrCreateNode, connect them with CreateEdge, group nodes into Subgraph blocks,
 * and set attributes through typed properties or the raw Properties dictionaries. GetAsDot writes
 * graph attributes, subgraphs, node statements and edges, in that order. Each Edge registers
 * itself with both of its endpoint nodes when constructed, which is how a node knows its edge
 * count and its neighbours. Node names serve as dictionary keys and are written unquoted into the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Graph
{
	public Graph()
	{
	}

	/// <summary>
	/// Setting this stores the float for the getter and also writes its string form into the graph
	/// attribute map that GetAsDot emits as nodesep.
	/// </summary>
	public float NodeSeparation
	{
		get
		{
			return _nodeSep;
		}
		set
		{
			_properties["nodesep"] = value.ToString();
			_nodeSep = value;
		}
	}

	/// <summary>
	/// TopBottom writes rankdir=TB and any other value writes LR. Until this setter is first
	/// called, no rankdir attribute is emitted, even though the field starts as TopBottom.
	/// </summary>
	public Graph.RankDir RankDirection
	{
		get
		{
			return _rankDir;
		}
		set
		{
			if (value == Graph.RankDir.TopBottom)
			{
				_properties["rankdir"] = "TB";
			}
			else
			{
				_properties["rankdir"] = "LR";
			}
			_rankDir = value;
		}
	}

	/// <summary>
	/// Raw text written on the line after the opening brace of the digraph. When it is null,
	/// AppendLine writes only an empty line.
	/// </summary>
	public string ExtraContent { get; set; }

	/// <summary>
	/// Repeated calls with the same name return the same Node, so every edge and subgraph referring
	/// to that name shares one object.
	/// </summary>
	public Graph.Node GetOrCreateNode(string name)
	{
		if (!_nodes.ContainsKey(name))
		{
			_nodes[name] = new Graph.Node(name);
		}
		return _nodes[name];
	}

	/// <summary>
	/// HasEdgeTo checks neighbours in both directions, so if B -&gt; A already exists,
	/// CreateEdge(A, B) returns that edge rather than adding A -&gt; B. Only here is a new edge
	/// added to the graph's edge list. Its constructor links it into both nodes.
	/// </summary>
	public Graph.Edge CreateEdge(Graph.Node from, Graph.Node to)
	{
		if (from.HasEdgeTo(to))
		{
			return from.GetEdgeTo(to);
		}

        Graph.Edge edge = new Graph.Edge(from, to);
        this._edges.Add(edge);
        return edge;
	}

	/// <summary>
	/// Endpoints that do not exist yet are created implicitly, so an edge between two new names
	/// also adds both nodes.
	/// </summary>
	public Graph.Edge CreateEdge(string from, string to)
	{
		Graph.Node fromNode = this.GetOrCreateNode(from);
		Graph.Node toNode = this.GetOrCreateNode(to);
        return this.CreateEdge(fromNode, toNode);
	}

	/// <summary>
	/// Subgraphs are written in creation order. Nodes must be placed in one through AddNode, and
	/// the subgraph emits only their names.
	/// </summary>
	public Graph.Subgraph CreateSubgraph()
	{        
        Graph.Subgraph item = new Graph.Subgraph();
		_subgraphs.Add(item);
		return item;
	}

	/// <summary>
	/// A node gets its own statement only if it has no edges (it would not appear otherwise) or if
	/// it has attributes. A node with both attributes and edges appears once in its statement and
	/// again in each edge line. Example: node a with Color "red" and edge a -&gt; b gives the lines
	/// a [color="red"] and a -&gt; b.
	/// </summary>
	public string GetAsDot()
	{
        StringBuilder stringBuilder = new StringBuilder();
		
		stringBuilder.AppendLine("digraph generated_graph {");
		stringBuilder.AppendLine(ExtraContent);

        // Graph attributes are written unquoted, one per line, e.g. nodesep=0.5 and rankdir=LR.
        var properties = from kvp in _properties select kvp.Key + "=" + kvp.Value;
        stringBuilder.Append(String.Join("\n", properties.ToArray()));
		stringBuilder.AppendLine();
		stringBuilder.AppendLine();
		
		foreach (Graph.Subgraph subgraph in _subgraphs)
		{
            stringBuilder.Append(subgraph.GetAsDot());
			stringBuilder.AppendLine();
		}

		foreach (KeyValuePair<string, Graph.Node> keyValuePair in _nodes)
		{
			// An isolated node with no attributes still gets a statement, written as name [].
			if (keyValuePair.Value.EdgeCount == 0 || keyValuePair.Value.Properties.Count != 0)
			{
                var nodeProperties = from kvp in keyValuePair.Value.Properties select kvp.Key + "=\"" + kvp.Value + "\"";
                stringBuilder.Append(keyValuePair.Key);
                stringBuilder.Append(" [");
                stringBuilder.Append(String.Join(",", nodeProperties.ToArray()));
				stringBuilder.AppendLine("]");
			}
		}
        
        // Edges are written in creation order. An edge with Label "x" becomes a -> b [label="x"].
        foreach (Graph.Edge edge in _edges)
		{
            stringBuilder.Append(edge.Node1.Name + " -> " + edge.Node2.Name);
			if (edge.Properties.Count == 0)
			{
				stringBuilder.AppendLine();
			}
			else
			{
                var edgeProperties = from kvp in edge.Properties select kvp.Key + "=\"" + kvp.Value + "\"";

				stringBuilder.Append(" [");
                stringBuilder.Append(String.Join(",", edgeProperties.ToArray()));
				stringBuilder.AppendLine("]");
			}
		}
		stringBuilder.AppendLine("}");

		return stringBuilder.ToString();
	}

    private float _nodeSep;
    private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
    private Graph.RankDir _rankDir = Graph.RankDir.TopBottom;
    /// <summary>
    /// Keyed by node name. Insertion order sets the order of node statements in the output.
    /// </summary>
    private Dictionary<string, Graph.Node> _nodes = new Dictionary<string, Graph.Node>();
    private List<Graph.Edge> _edges = new List<Graph.Edge>();
    private List<Graph.Subgraph> _subgraphs = new List<Graph.Subgraph>();
    /// <summary>
    /// The constructor registers the edge with both endpoints. Constructing an Edge directly
    /// therefore changes those nodes even though the edge is never added to a graph's edge list.
    /// </summary>
    public class Edge
    {
        public Edge(Graph.Node node1, Graph.Node node2)
        {
            Node1 = node1;
            Node2 = node2;

            node1.AddEdgeReference(this);
            node2.AddEdgeReference(this);
        }

        /// <summary>
        /// When no label is set, TryGetValue replaces the initial empty string with null, so the
        /// getter returns null. Style behaves the same way.
        /// </summary>
        public string Label
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("label", out result);
                return result;
            }
            set
            {
                _properties["label"] = value;
            }
        }

        public string Style
        {
            get
            {
                string empty = string.Empty;
                _properties.TryGetValue("style", out empty);
                return empty;
            }
            set
            {
                _properties["style"] = value;
            }
        }

        public Graph.Node Node1 { get; private set; }

        public Graph.Node Node2 { get; private set; }

        public Dictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Holds a node's DOT attributes plus the set of edges touching it and the set of neighbouring
    /// nodes, both filled by Edge construction.
    /// </summary>
    public class Node
    {
        public Node(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Color
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("color", out result);
                return result;
            }
            set
            {
                _properties["color"] = value;
            }
        }

        public string FillColor
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("fillcolor", out result);
                return result;
            }
            set
            {
                _properties["fillcolor"] = value;
            }
        }

        public string Label
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("label", out result);
                return result;
            }
            set
            {
                _properties["label"] = value;
            }
        }

        public string Style
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("style", out result);
                return result;
            }
            set
            {
                _properties["style"] = value;
            }
        }

        public string Shape
        {
            get
            {
                string result = string.Empty;
                _properties.TryGetValue("shape", out result);
                return result;
            }
            set
            {
                _properties["shape"] = value;
            }
        }

        public Dictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Counts edges touching this node in either direction. Because _edges is a HashSet, a
        /// self-loop registered twice counts once.
        /// </summary>
        public int EdgeCount
        {
            get
            {
                return _edges.Count;
            }
        }

        /// <summary>
        /// Called by the Edge constructor once for each endpoint. The opposite endpoint is recorded
        /// as a neighbour. For a self-loop both ends are this node, so no neighbour is recorded.
        /// </summary>
        public void AddEdgeReference(Graph.Edge edge)
        {
            _edges.Add(edge);
            
            if (edge.Node1 != this) _linkedNodes.Add(edge.Node1);
            if (edge.Node2 != this) _linkedNodes.Add(edge.Node2);
        }

        public bool HasEdgeTo(Graph.Node node)
        {
            return _linkedNodes.Contains(node);
        }

        /// <summary>
        /// Scans this node's edges for one joining the two nodes in either direction and returns
        /// the first match. Returns null when the nodes are not neighbours.
        /// </summary>
        public Graph.Edge GetEdgeTo(Graph.Node node)
        {
            if (!HasEdgeTo(node))
            {
                return null;
            }
            foreach (Graph.Edge edge in _edges)
            {
                if (edge.Node1 == this && edge.Node2 == node)
                {
                    return edge;
                }
                if (edge.Node2 == this && edge.Node1 == node)
                {
                    return edge;
                }
            }
            return null;
        }

        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly HashSet<Edge> _edges = new HashSet<Edge>();
        private readonly HashSet<Node> _linkedNodes = new HashSet<Node>();
    }

    /// <summary>
    /// An anonymous { } block in the DOT output, holding unquoted attributes and a list of node
    /// names.
    /// </summary>
    public class Subgraph
    {
        public Subgraph()
        {
        }

        public Graph.Rank Rank
        {
            get
            {
                return _rank;
            }
            set
            {
                // Choosing None removes the rank attribute. Any other value is written lower-case,
                // e.g. Rank.Sink becomes rank=sink.
                if (value == Graph.Rank.None)
                {
                    _properties.Remove("rank");
                }
                else
                {
                    _properties["rank"] = value.ToString().ToLower();
                    _rank = value;
                }
            }
        }

        public Dictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        public List<Graph.Node> Nodes
        {
            get
            {
                return _nodes;
            }
        }

        /// <summary>
        /// Example output with Rank.Same and nodes A and B: "{", "rank=same", "A", "B", "}" on
        /// separate lines.
        /// </summary>
        public string GetAsDot()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("{");

            var properties = from kvp in _properties select kvp.Key + "=" + kvp.Value + string.Empty;
            stringBuilder.Append(string.Join("\n", properties.ToArray()));
            stringBuilder.AppendLine();

            foreach (Graph.Node node in _nodes)
            {
                stringBuilder.AppendLine(node.Name);
            }
            stringBuilder.AppendLine("}");
            
            return stringBuilder.ToString();
        }

        /// <summary>
        /// No duplicate check is made. Adding the same node twice writes its name twice.
        /// </summary>
        public void AddNode(Graph.Node node)
        {
            _nodes.Add(node);
        }

        private Graph.Rank _rank;
        private List<Graph.Node> _nodes = new List<Graph.Node>();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
    }

    

    /// <summary>
    /// Apart from None, the lower-cased names match the DOT rank values same, source, min, max and
    /// sink.
    /// </summary>
    public enum Rank
    {
        None,
        Same,
        Source,
        Min,
        Max,
        Sink
    }

    public enum RankDir
    {
        LeftRight,
        TopBottom
    }
}
