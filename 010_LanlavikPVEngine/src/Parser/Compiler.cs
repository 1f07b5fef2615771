/*
 * Turns formula text into a ComputedTree by running a FormulaCompiler over a text reader, with
 * this compiler passed along, and wrapping the resulting current node as the tree's root. The GOLD
 * parser is built on first access of Parser, with its tables loaded from an embedded resource, and
 * then reused. The ComputedTree overload also copies the input's text and identifiers. In
 * CheckMode it records, in a static dictionary shared by every Compiler instance, which variable
 * codes produced each root node type.
 */
using System.Reflection;

namespace Lanlavik.PV.Engine.Parser
{
  using System;
  using System.IO;
  using System.Collections.Generic;

  using GOLD;

  public class Compiler
  {
    //Fields
    private Parser _parser;
    private INodeRecognizer _nodeRecognizer;

    /// <summary>
    /// Static, so entries gather across all instances and compilations; the shown code never clears
    /// it.
    /// </summary>
    private static readonly Dictionary<NodeType, List<string>> _parsedNodesByType = new Dictionary<NodeType, List<string>>();
    public static Dictionary<NodeType, List<string>> ParsedNodesByType
    {
      get
      {
        return _parsedNodesByType;
      }
    }

    public Parser Parser
    {
      get
      {
        // Lazy initialization of the GOLD parser tables
        if (_parser == null)
        {
          _parser = new Parser();
          // GOLD trims reductions that only wrap a single nonterminal, giving shallower trees.
          _parser.TrimReductions = true;
          //internal structure
          using (Stream stream = Assembly.GetExecutingAssembly().
              GetManifestResourceStream("Lanlavik.PV.Engine.Parser.BellatroPV.egt"))
          {
            using (BinaryReader reader = new BinaryReader(stream))
            {
              _parser.LoadTables(reader);
            }
          }
        }

        return _parser;
      }
    }

    public INodeRecognizer NodeRecognizer
    {
      get
      {
        return _nodeRecognizer;
      }
      private set
      {
        _nodeRecognizer = value;
      }
    }

    public bool CheckMode { get; set; }

    public Compiler(INodeRecognizer nodeRecognizer)
    {
      this.NodeRecognizer = nodeRecognizer;
    }

    public ComputedTree Compile(ComputedTree computedTree)
    {
      // Only the formula text is parsed; the variable codes, ids and FertiMethodId are copied
      // over afterwards.
      ComputedTree ct = Compile(new StringReader(computedTree.FormulaText));
      ct.FormulaText = computedTree.FormulaText;
      ct.FertiMethodId = computedTree.FertiMethodId;
      ct.FertiVariableDescriptionCode = computedTree.FertiVariableDescriptionCode;
      ct.FertiVariableCode = computedTree.FertiVariableCode;
      ct.FertiVariableId = computedTree.FertiVariableId;
      ct.FertiVariableDescriptionId = computedTree.FertiVariableDescriptionId;

      if (CheckMode)
      {
        NodeType nodeType = ct.RootNode.NodeType;
        List<string> list = null;
        // The first compile of code "X" with a BinaryNode root creates [X]. A later "Y" gives [X,
        // Y], and "X" again leaves it unchanged. The remove and add put the same list back under
        // the key.
        if (_parsedNodesByType.ContainsKey(nodeType))
        {
          _parsedNodesByType.TryGetValue(nodeType, out list);
          if (!list.Contains(ct.FertiVariableCode))
          {
            list.Add(ct.FertiVariableCode);
            _parsedNodesByType.Remove(nodeType);
            _parsedNodesByType.Add(nodeType, list);
          }
        }
        else
        {
          _parsedNodesByType.Add(nodeType, new List<string> { ct.FertiVariableCode });
        }
      }
      return ct;
    }

    /// <summary>
    /// Both public overloads route through here; the new tree carries only the root node.
    /// </summary>
    private ComputedTree Compile(TextReader formula)
    {
      FormulaCompiler fc = new FormulaCompiler(formula, this);
      fc.Parse();
      ComputedTree tree = new ComputedTree
      {
        RootNode = fc.CurrentNode
      };

      return tree;
    }

    public ComputedTree Compile(string formula)
    {
      return Compile(new StringReader(formula));
    }
  }
}
