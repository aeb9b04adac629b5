/*
 * Base node for each parsed unit operation: it keeps the raw paragraph text, parses its KEY=VALUE
 * pairs into Values and collects HCURVE and CONV numbers as special values. TryGetInputValue finds
 * values by exact or suffix name. TryGetVariableCxsPaths expands a variable name into dotted paths
 * by applying a list of sentence ids over substreams, components, connected streams or those
 * special values. FillInputValues must run before either lookup sees data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BelneLia.SimulationService.Extraction.Input;

namespace AspenPlusExtraction.InputParsing.InputData
{
  [ExcludeFromCodeCoverage]
  public class InputUnitOp
  {
    public string Name { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public string RawInputDefinition { get; private set; }
    public InputHierarchy ParentFlowsheet { get; private set; }
    public Dictionary<string, InputValue> Values { get; private set; } = new Dictionary<string, InputValue>();
    private Dictionary<string, ICollection<string>> SpecialValues { get; set; } = new Dictionary<string, ICollection<string>>();

    public InputUnitOp(InputHierarchy parentFlowsheet)
    {
      ParentFlowsheet = parentFlowsheet;
    }

    /// <summary>
    /// Each call replaces earlier values. A token containing &lt; that follows a pair becomes that
    /// pair's second InputValue argument, without angle brackets; "A=1 &lt;X&gt; B=2" gives A (1,
    /// X) and B (1 replaced by 2, empty). The first pair for a key wins, and HCURVE or CONV put the
    /// next token under CURVENO or REACNO.
    /// </summary>
    public void FillInputValues(string unitOpDefinition)
    {
      RawInputDefinition = unitOpDefinition;
      Values.Clear();
      SpecialValues.Clear();
      var valuesArray = unitOpDefinition.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < valuesArray.Length; i++)
      {
        var valuepair = valuesArray[i];
        if (valuepair.Contains("="))
        {
          // For "A=B=C" only B is kept as the value.
          var pair = valuepair.Split('=');
          if (!Values.ContainsKey(pair[0]))
          {
            if (i < valuesArray.Length - 1 && valuesArray[i + 1].Contains("<"))
              Values.Add(pair[0], new InputValue(pair[1], valuesArray[++i].Trim('<', '>')));
            else
              Values.Add(pair[0], new InputValue(pair[1], string.Empty));
          }
        }
        else if (valuepair.Equals("HCURVE"))
          AddToSpecialValues("CURVENO", valuesArray[++i]);
        else if (valuepair.Equals("CONV"))
          AddToSpecialValues("REACNO", valuesArray[++i]);
      }
    }

    /// <summary>
    /// Only the raw text grows, joined by a newline; Values and special values still reflect the
    /// last FillInputValues call.
    /// </summary>
    public void AppendToRawInputDefinition(string definitionContinuation)
    {
      RawInputDefinition = $"{RawInputDefinition}\n{definitionContinuation}";
    }

    /// <summary>
    /// A name starting with '-' matches keys ending in it. A single match is used as it is; with
    /// several, the first in Values' enumeration order that starts with MOLE, MASS or STDVOL wins,
    /// and if none does the result is false. For example, "-FLOW" with only MASS-FLOW present
    /// returns it. Other names need an exact key.
    /// </summary>
    public bool TryGetInputValue(string tkwName, out InputValue inputValue)
    {
      if (tkwName.StartsWith("-"))
      {
        var subtkwInputValues = new List<string>();
        foreach (var value in Values.Keys)
        {
          if(value.EndsWith(tkwName))
            subtkwInputValues.Add(value);
        }
        var key = string.Empty;
        if (subtkwInputValues.Count == 1)
          key = subtkwInputValues[0];
        else if (subtkwInputValues.Count > 0)
        {
          var subfhValues = new [] {"MOLE", "MASS", "STDVOL"};
          foreach (var tkwRawValue in subtkwInputValues)
          {
            foreach (var subfhValue in subfhValues)
            {
              if (!tkwRawValue.StartsWith(subfhValue)) continue;
              key = tkwRawValue;
              break;
            }

            if (!string.IsNullOrEmpty(key))
              break;
          }
        }
        if (!string.IsNullOrEmpty(key))
        {
          inputValue = Values[key];
          return true;
        }
      }
      else if (Values.ContainsKey(tkwName))
      {
        inputValue = Values[tkwName];
        return true;
      }

      inputValue = null;
      return false;
    }

    /// <summary>
    /// Builds a tree rooted at variableName, where each sentence id adds one level of children
    /// under every node of the previous level, then flattens it. Example: ids SSID and CID on a
    /// stream with substream S and components A and B give FLOW.S.A and FLOW.S.B. An unknown id
    /// returns false with the paths built so far.
    /// </summary>
    public bool TryGetVariableCxsPaths(ICollection<string> sentenceIds, string variableName , out ICollection<string> variablePaths)
    {
      var inputPathNode = new InputVariableNode { Name = variableName };
      var parentNodes = new List<InputVariableNode>(new[] {inputPathNode});
      var children = new List<InputVariableNode>();
      foreach (var sentenceId in sentenceIds)
      {
        children.Clear();
        switch (sentenceId)
        {
          case "SSID":
            // If the type check fails, or a level yields no children, parentNodes becomes empty
            // and every later id adds nothing, so paths stop at the last filled level.
            if (!(this is InputStream inputStream)) break;
            foreach (var parentNode in parentNodes)
            {
              foreach (var substream in InputFile.GetSubstreamsFromStreamClass(inputStream.StreamClass))
              {
                var node = new InputVariableNode { Name = substream };
                children.Add(node);
                parentNode.Children.Add(node);
              }
            }
            break;
          // Components are looked up by the parent node's name, so CID expects to follow SSID.
          case "CID":
            if (!(this is InputStream)) break;
            foreach (var parentNode in parentNodes)
            {
              foreach (var component in ParentFlowsheet.InputFile.GetComponentsBySubstream(parentNode.Name))
              {
                var node = new InputVariableNode { Name = component };
                children.Add(node);
                parentNode.Children.Add(node);
              }
            }
            break;
          // SID lists a connected block's outlet stream names, and IN lists its inlet stream
          // names.
          case "SID":
            if (!(this is InputConnectedBlock connectedBlock)) break;
            foreach (var parentNode in parentNodes)
            {
              foreach (var stream in connectedBlock.OutputStreams)
              {
                var node = new InputVariableNode { Name = stream.Name };
                children.Add(node);
                parentNode.Children.Add(node);
              }
            }
            break;
          case "IN":
            if (!(this is InputConnectedBlock cnctBlock)) break;
            foreach (var parentNode in parentNodes)
            {
              foreach (var stream in cnctBlock.InputStreams)
              {
                var node = new InputVariableNode { Name = stream.Name };
                children.Add(node);
                parentNode.Children.Add(node);
              }
            }
            break;
          default:
            // CURVENO and REACNO exist only if FillInputValues met HCURVE or CONV tokens.
            if (SpecialValues.ContainsKey(sentenceId))
            {
              foreach (var parentNode in parentNodes)
              {
                foreach (var specialValue in SpecialValues[sentenceId])
                {
                  var node = new InputVariableNode { Name = specialValue };
                  children.Add(node);
                  parentNode.Children.Add(node);
                }
              }
            }
            else
            {
              variablePaths = InputNodeTreeToPaths(inputPathNode);
              return false;
            }
            break;
        }
        parentNodes = new List<InputVariableNode>(children);
      }

      variablePaths = InputNodeTreeToPaths(inputPathNode);
      return true;
    }

    /// <summary>
    /// Depth-first: each leaf yields one path of names joined by dots from the root, and a root
    /// with no children yields just its own name.
    /// </summary>
    private ICollection<string> InputNodeTreeToPaths(InputVariableNode parentNode, string path = "")
    {
      var variablePaths = new List<string>();
      if (string.IsNullOrEmpty(path))
        path = parentNode.Name;
      else
        path = $"{path}.{parentNode.Name}";
      if (parentNode.Children.Count > 0)
      {
        foreach (var node in parentNode.Children)
        {
          variablePaths.AddRange(InputNodeTreeToPaths(node, path));
        }
      }
      else
        return new[] {path};

      return variablePaths;
    }

    /// <summary>
    /// Values under a key are kept in arrival order, duplicates included.
    /// </summary>
    private void AddToSpecialValues(string key, string value)
    {
      if (SpecialValues.ContainsKey(key))
        SpecialValues[key].Add(value);
      else
        SpecialValues.Add(key, new List<string> { value });
    }
  }
}
