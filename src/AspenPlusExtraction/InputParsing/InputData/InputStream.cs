/*
 * Stream node between unit operations: Input and Output hold the upstream and downstream unit ops,
 * Model defaults to MATERIAL, and StreamClass falls back through the enclosing flowsheets.
 */
using System.Diagnostics.CodeAnalysis;

namespace AspenPlusExtraction.InputParsing.InputData
{
  [ExcludeFromCodeCoverage]
  public class InputStream : InputUnitOp
  {
    public InputUnitOp Input { get; set; }
    public InputUnitOp Output { get; set; }

    /// <summary>
    /// Resolved lazily: an empty value is replaced by the class of the nearest flowsheet up the
    /// ParentFlowsheet chain that has one, else by the InputFile's class. A found value is cached,
    /// so later changes up the chain are not seen; an empty result is looked up again next time.
    /// </summary>
    public string StreamClass
    {
      get
      {
        if (string.IsNullOrEmpty(_StreamClass))
        {
          for (var currentFlowsheet = ParentFlowsheet; currentFlowsheet != null; currentFlowsheet = currentFlowsheet.ParentFlowsheet)
          {
            if (!string.IsNullOrEmpty(currentFlowsheet.StreamClass))
            {
              _StreamClass = currentFlowsheet.StreamClass;
              return _StreamClass;
            }
          }

          if (string.IsNullOrEmpty(_StreamClass)) _StreamClass = ParentFlowsheet.InputFile.StreamClass;
        }

        return _StreamClass;
      }
      set => _StreamClass = value;
    }

    public static string[] StreamTypes { get; } = {"HEAT", "MATERIAL", "WORK"};
    private string _StreamClass = string.Empty;

    public InputStream(InputHierarchy parentFlowsheet) : base(parentFlowsheet)
    {
      Model = "MATERIAL";
      Type = "STREAM";
    }
  }
}
