/*
 * Builds the in-memory model of one flowsheet level from a token parser and indexes its blocks,
 * streams, calculators, nested hierarchies and named sections. ParseFlowsheet first consumes the
 * FLOWSHEET connectivity lines, which create blocks and streams and wire them through
 * FillBlockConnectivity. It then reads keyword paragraphs (BLOCK, STREAM, DEF-STREAMS, CALCULATOR,
 * HIERARCHY), which attach input values to objects created earlier or create them on first sight.
 * Each HIERARCHY paragraph recurses into a child InputHierarchy that reads until its matching
 * ENDHIERARCHY. Blocks and streams are kept in name-keyed dictionaries, so a repeated name
 * resolves to one object, and also in lists.
 */
using BelneLia.SimulationService.Extraction;
using BelneLia.SimulationService.Extraction.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace AspenPlusExtraction.InputParsing.InputData
{
  [ExcludeFromCodeCoverage]
  public class InputHierarchy : InputConnectedBlock
  {
    public readonly InputFile InputFile;
    public readonly bool IsSection;
    /// <summary>
    /// Hierarchies holds HIERARCHY children and Sections holds named FLOWSHEET sections; sections
    /// are added only to Sections, and ForEachSubFlowsheet also skips IsSection entries, so the
    /// recursive getters never walk into sections.
    /// </summary>
    public ICollection<InputHierarchy> Hierarchies { get; private set; }
    public ICollection<InputHierarchy> Sections { get; private set; }
    public ICollection<InputBlock> Blocks { get; private set; }
    public ICollection<InputStream> Streams { get; private set; }
    public ICollection<InputUnitOp> Calculators { get; private set; }
    /// <summary>
    /// Maps an outer stream name to the last dotted segment of the port name it is linked to;
    /// CONNECT lines fill it and FillBlockConnectivity reads it back at once.
    /// </summary>
    public Dictionary<string, string> Connections { get; private set; }
    public string StreamClass { get; private set; }
    /// <summary>
    /// Name-keyed indexes behind AddBlock and AddStream; a parent's BlocksDictionary can also hold
    /// blocks owned by its sections, which its Blocks list does not.
    /// </summary>
    private Dictionary<string, InputBlock> BlocksDictionary { get; set; }
    private Dictionary<string, InputStream> StreamsDictionary { get; set; }

    public InputHierarchy(InputFile inputFile) : base(null)
    {
      InputFile = inputFile;
      Initialize();
    }

    public InputHierarchy(InputFile inputFile, InputHierarchy parent, bool isSection) : base(parent)
    {
      IsSection = isSection;
      InputFile = inputFile;
      Initialize();
    }

    /// <summary>
    /// Returns the dictionary's live, read-only value view, so it includes blocks from this
    /// flowsheet's sections and reflects later additions.
    /// </summary>
    public ICollection<InputBlock> GetAllFlowsheetBlocks()
    {
      return BlocksDictionary.Values;
    }

    /// <summary>
    /// Depth-first: this level's blocks first, then each non-section child's blocks in the order
    /// the children were added.
    /// </summary>
    public ICollection<InputBlock> GetAllBlocksRecursive()
    {
      var allblocks = new List<InputBlock>(GetAllFlowsheetBlocks());
      ForEachSubFlowsheet(subflowsheet => allblocks.AddRange(subflowsheet.GetAllBlocksRecursive()));
      return allblocks;
    }

    public ICollection<InputStream> GetAllFlowsheetStreams()
    {
      return StreamsDictionary.Values;
    }

    public ICollection<InputStream> GetAllStreamsRecursive()
    {
      var allstreams = new List<InputStream>(GetAllFlowsheetStreams());
      ForEachSubFlowsheet(subflowsheet => allstreams.AddRange(subflowsheet.GetAllStreamsRecursive()));
      return allstreams;
    }

    public ICollection<InputUnitOp> GetAllUnitOpsRecursive()
    {
      var unitOps = new List<InputUnitOp>(GetAllFlowsheetBlocks());
      unitOps.AddRange(GetAllFlowsheetStreams());
      unitOps.AddRange(Calculators);
      ForEachSubFlowsheet(subflowsheet => unitOps.AddRange(subflowsheet.GetAllUnitOpsRecursive()));
      return unitOps;
    }

    public ICollection<InputUnitOp> GetAllUnitOps()
    {
      var allRootDefinitions = new List<InputUnitOp>(GetAllFlowsheetBlocks());
      allRootDefinitions.AddRange(GetAllFlowsheetStreams());
      return allRootDefinitions;
    }

    /// <summary>
    /// Expects the parser at the start of a flowsheet body. The loop ends when MoveToNextBlock in
    /// the default case returns false, or at this hierarchy's own ENDHIERARCHY, which hands control
    /// back to the parent's loop.
    /// </summary>
    internal void ParseFlowsheet(FileParser parser)
    {
      string nextToken;
      // A line such as "FLOWSHEET SEC1" opens a named section with its own InputHierarchy; a bare
      // "FLOWSHEET" line adds connectivity to this hierarchy directly. The line is skipped first,
      // so the definition parser starts on the next token.
      while ((nextToken = parser.PeekLine()).StartsWith("FLOWSHEET"))
      {
        parser.SkipLine();
        var dataStrings = nextToken.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (dataStrings.Length > 1)
        {
          // Passing this as sectionParent puts the section's streams and hierarchies in this
          // flowsheet, while its blocks are indexed in both.
          var section = new InputHierarchy(InputFile, this, true) {Name = dataStrings[1]};
          section.ParseFlowsheetDefinition(parser, this);
          Sections.Add(section);
        }
        else
          ParseFlowsheetDefinition(parser);
      }

      InputBlock newblock;
      InputUnitOp newUnitOp;
      bool parseFlowsheet = true;
      do
      {
        var token = parser.GetToken();
        switch (token)
        {
          // AddBlock returns any block already made from connectivity, so model and values land on
          // the object that holds the streams.
          case "BLOCK":
            var block = parser.GetToken();
            var model = parser.GetToken();
            newblock = AddBlock(block);
            newblock.Model = model;
            newblock.FillInputValues(parser.ReadUntilNextBlock());
            break;
          case "CALCULATOR":
            string calculatorName = parser.GetToken();
            newUnitOp = new InputUnitOp(this){Name = calculatorName, Model = "CALCULATOR", Type = "CALCULATOR"};
            newUnitOp.FillInputValues(parser.ReadUntilNextBlock());
            Calculators.Add(newUnitOp);
            break;
          case "F":
            // Continuation of previous unit operation
            var prevBlock = Calculators.LastOrDefault();
            // Continuation text only extends the latest calculator's raw definition. With no
            // calculator yet, only the F token is consumed.
            if (prevBlock == null) break;
            prevBlock.AppendToRawInputDefinition(parser.ReadUntilNextBlock());
            break;
          case "DEF-STREAMS":
            var streamClassOrType = parser.GetToken();
            var streamClassOrName = parser.GetToken();
            // Example: "DEF-STREAMS CLS SEC1" with a section named SEC1 sets that section's class.
            // Otherwise the second token is a stream name, and the first token is its model if it
            // is HEAT, MATERIAL or WORK, else its stream class.
            if (TryGetSectionByName(streamClassOrName, out var section))
              section.StreamClass = streamClassOrType;
            else
            {
              var inputStream = AddStream(streamClassOrName);
              if (InputStream.StreamTypes.Contains(streamClassOrType))
                inputStream.Model = streamClassOrType;
              else
                inputStream.StreamClass = streamClassOrType;
            }

            break;
          case "STREAM":
            var streamName = parser.GetToken();
            var inputValues = parser.ReadUntilNextBlock();
            var stream = AddStream(streamName);
            stream.FillInputValues(inputValues);
            break;
          // The child reads its paragraphs up to its ENDHIERARCHY; if no FLOWSHEET follows,
          // InputFileException names the file.
          case "HIERARCHY":
            var hierarchyName = parser.GetToken();
            var hierarchy = AddHierarchy(hierarchyName);
            if (parser.MoveToNextBlock("FLOWSHEET"))
                hierarchy.ParseFlowsheet(parser);
            else
              throw new InputFileException($"Couldn't find any flowsheet declaration for hierarchy {hierarchyName}", InputFile.FilePath);
            break;
          // Only this hierarchy's own name may end the loop; any other name throws.
          case "ENDHIERARCHY":
            var endingHierarchyName = parser.GetToken();
            if (Name.Equals(endingHierarchyName))
              parseFlowsheet = false;
            else
              throw new InputFileException($"Hierarchy {Name} didn't end as expected. Ended as {endingHierarchyName}", InputFile.FilePath);
            break;
          default:
            parseFlowsheet = parser.MoveToNextBlock();
            break;
        }
      } while (parseFlowsheet);
    }

    /// <summary>
    /// Reads BLOCK and HIERARCHY connectivity lines until some other token appears, which
    /// InsertToken pushes back for the caller. With sectionParent set, streams and hierarchies go
    /// to that parent, while blocks stay in this section.
    /// </summary>
    private void ParseFlowsheetDefinition(FileParser parser, InputHierarchy sectionParent = null)
    {
      var isParsing = true;
      while (isParsing)
      {
        var token = parser.GetToken();
        InputBlock inputBlock;
        InputHierarchy inputHierarchy;
        switch (token)
        {
          case "BLOCK":
            token = parser.GetToken();
            inputBlock = AddBlock(token, sectionParent);
            FillBlockConnectivity(parser.GetLine(true), inputBlock, sectionParent);
            break;
          case "HIERARCHY":
            token = parser.GetToken();
            // A hierarchy declared in a section belongs to the section's parent, as its streams do.
            inputHierarchy = (sectionParent ?? this).AddHierarchy(token);
            // A hierarchy may have several CONNECT lines; each is read whole, keyword included,
            // which FillBlockConnectivity uses to recognise port lines.
            while ((token = parser.PeekToken()).Equals("CONNECT"))
            {
              FillBlockConnectivity(parser.GetLine(true), inputHierarchy, sectionParent);
            }
            break;
          default:
            parser.InsertToken(token);
            isParsing = false;
            break;
        }
      }
    }

    /// <summary>
    /// A repeated name returns the existing block unchanged. A new block's ParentFlowsheet is this
    /// hierarchy, which is the section when called from one.
    /// </summary>
    private InputBlock AddBlock(string name, InputHierarchy sectionParent = null)
    {
      if (BlocksDictionary.ContainsKey(name))
        return BlocksDictionary[name];
      var block = new InputBlock(this) {Name = name};
      BlocksDictionary.Add(name, block);
      Blocks.Add(block);
      // The parent gets only an index entry, not a Blocks entry; Dictionary.Add throws
      // ArgumentException if the parent already holds the name.
      sectionParent?.BlocksDictionary.Add(name, block);
      return block;
    }

    /// <summary>
    /// The stream is owned and deduplicated by sectionParent when given, else by this hierarchy;
    /// that owner becomes its ParentFlowsheet and drives its StreamClass lookup.
    /// </summary>
    private InputStream AddStream(string name, InputHierarchy sectionParent = null)
    {
      var section = sectionParent ?? this;
      if (section.StreamsDictionary.ContainsKey(name))
        return section.StreamsDictionary[name];
      var stream = new InputStream(section) { Name = name };
      section.StreamsDictionary.Add(name, stream);
      section.Streams.Add(stream);
      return stream;
    }

    /// <summary>
    /// Searches only direct children and creates a non-section child on first use, so connectivity
    /// and a later HIERARCHY paragraph share one object.
    /// </summary>
    private InputHierarchy AddHierarchy(string name)
    {
      var hierarchy = Hierarchies.FirstOrDefault(hier=>hier.Name.Equals(name));
      if (hierarchy == null)
      {
        hierarchy = new InputHierarchy(InputFile, this, false) {Name = name};
        Hierarchies.Add(hierarchy);
      }

      return hierarchy;
    }

    /// <summary>
    /// Example: "IN=S1 S2 OUT=S3" has IN= at 0 and OUT= at 9, so inlet text starts at 3 and runs 6
    /// characters, giving S1 and S2; outlet text starts at 13, giving S3. IN= is expected before
    /// OUT=, since the inlet length is OUT='s index minus the inlet start.
    /// </summary>
    private void FillBlockConnectivity(string connectivityLine, InputConnectedBlock block, InputHierarchy sectionParent = null)
    {
      var startIdxIn = connectivityLine.IndexOf("IN=");
      var startIdxOut = connectivityLine.IndexOf("OUT=");
      var endIdx = startIdxOut != -1 ? startIdxOut : connectivityLine.Length;
      var inputStreams = new string[0];
      var outputStreams = new string[0];
      InputHierarchy upperHierarchy = null;

      if (startIdxIn != -1)
      {
        startIdxIn += 3;
        inputStreams = connectivityLine.Substring(startIdxIn, endIdx - startIdxIn).Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
      }

      if (startIdxOut != -1)
      {
        startIdxOut += 4;
        outputStreams = connectivityLine.Substring(startIdxOut).Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
      }
      // A CONNECT line links a stream outside the hierarchy to a port stream inside it; only the
      // first name on each side is used, and both sides are expected.
      if (connectivityLine.StartsWith("CONNECT"))
      {
        // Connectivity line corresponds to a port relationship
        upperHierarchy = block as InputHierarchy;
        // Example: CONNECT IN="H.P1" OUT=S5 records Connections[S5] = P1 and keeps only the outer
        // outlet S5; mapping S5 a second time makes Add throw.
        if (inputStreams[0].Contains("."))
        {
          upperHierarchy.Connections.Add(outputStreams[0], inputStreams[0].Trim('"').Split('.').Last());
          // Ignore this to avoid duplicates. Represented as upper hierarchy input streams connecting internal block which will be parsed
          inputStreams = new string[0];

        }
        else
        {
          // Mirror case: the outer name is on the IN side and the dotted port on the OUT side, so
          // only inlets are kept.
          upperHierarchy.Connections.Add(inputStreams[0], outputStreams[0].Trim('"').Split('.').Last());
          outputStreams = new string[0];
        }
        
      }

      // On port lines, the outer stream and the hierarchy's inner stream of the mapped name point
      // at each other; on ordinary lines, the stream's Output is the block. Either way, the outer
      // stream joins the block's InputStreams, and outlets below do the same with Input and Output
      // swapped.
      foreach (var inStream in inputStreams)
      {
        var stream = AddStream(inStream, sectionParent);
        if (upperHierarchy != null)
        {
          var upperStreamName = upperHierarchy.Connections[inStream];
          var upperStreamInput = AddStream(upperStreamName, upperHierarchy);
          stream.Output = upperStreamInput;
          upperStreamInput.Input = stream;
        }
        else
          stream.Output = block;
        block.InputStreams.Add(stream);
      }

      foreach (var outStream in outputStreams)
      {
        var stream = AddStream(outStream, sectionParent);
        if (upperHierarchy != null)
        {
          var upperStreamName = upperHierarchy.Connections[outStream];
          var upperStreamOutput = AddStream(upperStreamName, upperHierarchy);
          stream.Input = upperStreamOutput;
          upperStreamOutput.Output = stream;
        }
        else
          stream.Input = block;
        block.OutputStreams.Add(stream);
      }
    }

    private bool TryGetSectionByName(string sectionName, out InputHierarchy section)
    {
      section = Sections.FirstOrDefault(sect => sect.Name.Equals(sectionName));
      return section != null;
    }

    private void ForEachSubFlowsheet(Action<InputHierarchy> action)
    {
      foreach (var subHierarchy in Hierarchies)
      {
        if (subHierarchy.IsSection) continue;
        action(subHierarchy);
      }
    }

    private void Initialize()
    {
      Hierarchies = new List<InputHierarchy>();
      Sections = new List<InputHierarchy>();
      Blocks = new List<InputBlock>();
      Streams = new List<InputStream>();
      BlocksDictionary = new Dictionary<string, InputBlock>();
      StreamsDictionary = new Dictionary<string, InputStream>();
      Connections = new Dictionary<string, string>();
      Calculators = new List<InputUnitOp>();
    }
  }
}
