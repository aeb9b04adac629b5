/*
 * Base for unit operations with stream connectivity: each instance starts with its own empty inlet
 * and outlet lists, which InputHierarchy fills while reading IN= and OUT= connectivity lines.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace AspenPlusExtraction.InputParsing.InputData
{
  [ExcludeFromCodeCoverage]
  public abstract class InputConnectedBlock : InputUnitOp
  {
    public ICollection<InputStream> InputStreams { get; set; }
    public ICollection<InputStream> OutputStreams { get; set; }

    protected InputConnectedBlock(InputHierarchy parentFlowsheet) : base(parentFlowsheet)
    {
      InputStreams = new List<InputStream>();
      OutputStreams = new List<InputStream>();
    }
  }
}
