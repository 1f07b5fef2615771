/*
 * Holds a compiled formula's root node together with its source text and the variable and method
 * identifiers it belongs to.
 */
using System;

namespace Lanlavik.PV.Engine.Parser
{
  public class ComputedTree
  {

    public ComputedTree() {}
    
    public string FormulaText { get; set; }
    public string FertiVariableDescriptionCode { get; set; }
    public string FertiVariableCode { get; set; }
    public int FertiVariableDescriptionId { get; set; }
    public int FertiVariableId { get; set; }
    public Guid FertiMethodId { get; set; }
    public Node RootNode { get; set; }
  }
}
