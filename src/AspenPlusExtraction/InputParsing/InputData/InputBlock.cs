/*
 * Flowsheet block node whose Type is always BLOCK, adding nothing else to InputConnectedBlock.
 */
using System.Diagnostics.CodeAnalysis;

namespace AspenPlusExtraction.InputParsing.InputData
{
  [ExcludeFromCodeCoverage]
  public class InputBlock : InputConnectedBlock
  {
    public InputBlock(InputHierarchy parentFlowsheet) : base(parentFlowsheet)
    {
      Type = "BLOCK";
    }
  }
}
