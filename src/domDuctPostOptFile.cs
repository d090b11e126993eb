/*
 * Holds a DuctPost option file as named maps of words, keys, codes, code groups, blocks and flags,
 * which are filled through the Add methods. The constructor creates the standard code groups and
 * gives each known flag a default of its expected kind, so every such flag has a value even when
 * the file never sets it. Keys and codes look up their word by name in Words when they are
 * created, so words must be added first. Accept visits the words in definition order and then the
 * blocks.
 */
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;

using DTVector = Veltelio.Postprocessor.Dom.Fundamental.Vector;
using HyperMath.Veltelio.Postprocessor.DuctPostImporter;

using ppSpindleMode = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppSpindle = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppMACH = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppRotateAxis = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using Veltelio.Postprocessor.Dom.Common;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  /// <summary>
  /// DuctPost option file: its words, keys, codes, code groups, blocks and flags, as a reader fills them.
  /// </summary>
  public class domDuctPostOptFile
  {
    /// <summary>
    /// Code groups created by the constructor. AddCode callers can fetch them from CodeGroups by
    /// these names.
    /// </summary>
    private static readonly string[] s_codeGroups = {
      "Azimuth Clamp", "Clamp", "Data Type", "Coolant Mode", "Cutter Compensation Mode", "Drilling Cycle Type", "Feed Mode",
      "Motion Mode", "Output Linear Units", "Plane Mode", "Spindle Mode", "Tool Length Compensation Mode" };

    /// <summary>
    /// Flags whose default is false.
    /// </summary>
    private static readonly string[] s_offFlags = {
      "block order", "clear modal words for cycles", "expand helical drilling cycles", "full rewind at limit", "go home output",
      "linearise first move", "linearise multiaxis moves", "message output", "multiaxis coordinate transform", "multiaxis toollength used",
      "retract at angular limit", "spindle azimuth rotation", "spindle elevation rotation", "suppress xy arc", "suppress xz arc",
      "suppress yz arc", "tlo output", "use fiveaxis always", "use hole top in cycles", "use partid", "use progid",
      "use toolpath safe heights", "use true safez in cycles", "workplane origin shift" };

    /// <summary>
    /// Numeric flags whose default is 0.
    /// </summary>
    private static readonly string[] s_zeroFlags = {
      "arc minimum radius", "arc radius limit", "counter start", "integer 4", "integer 51", "integer 54", "integer 55", "integer 69",
      "integer 71", "integer 72", "maximum block number", "maximum feedrate", "maximum segment", "maximum tape blocks",
      "maximum tape length", "minimum feedrate", "program id start", "rapid feedrate", "segment type", "special zero", "split move",
      "tape split retract distance", "tool reset coordinates", "withdrawal amount" };

    private readonly domKeyWordMap<domWord> m_words = new domKeyWordMap<domWord>();
    private readonly domWordContainerMap<domKey> m_keys = new domWordContainerMap<domKey>();
    private readonly domWordContainerMap<domCode> m_codes = new domWordContainerMap<domCode>();
    private readonly domKeyWordMap<domCodeGroup> m_codeGroups = new domKeyWordMap<domCodeGroup>();
    private readonly domKeyWordMap<domDuctPostBlock> m_blocks = new domKeyWordMap<domDuctPostBlock>();
    private readonly domKeyWordMap<object> m_flags = new domKeyWordMap<object>();
    private readonly List<string> m_wordOrder = new List<string>();
    private readonly List<domWord> m_wordSequence = new List<domWord>();

    public domDuctPostOptFile()
    {
      foreach (string name in s_codeGroups) m_codeGroups.Add(name, new domCodeGroup(name));

      // flag defaults, boxed as the converter reads them
      foreach (string flag in s_offFlags) m_flags.Add(flag, false);
      foreach (string flag in s_zeroFlags) m_flags.Add(flag, 0d);
      // Twenty flags, from 'character 1' to 'character 20', start as empty strings.
      for (int i = 1; i <= 20; i++) m_flags.Add("character " + i, string.Empty);
      m_flags.Add("block increment", 1d);
      m_flags.Add("block start", 1d);
      m_flags.Add("counter increment", 1d);
      m_flags.Add("workplane angle convention", 1d);
      // Flags with several values default to zeroed arrays: four entries for circle and spindle
      // output, and two for coolant output and cutter compensation.
      m_flags.Add("circle output", new double[4]);
      m_flags.Add("coolant output", new double[2]);
      m_flags.Add("cutter compensation", new double[2]);
      m_flags.Add("spindle output", new double[4]);
      m_flags.Add("azimuth axis units", "degrees");
      m_flags.Add("elevation axis units", "degrees");
      m_flags.Add("coordinates", "absolute");
      m_flags.Add("option file units", "metric");
      m_flags.Add("units", "metric");
      m_flags.Add("point", ".");
      m_flags.Add("retract and reconfigure style", "none");
      m_flags.Add("spline type", "none");
      m_flags.Add("workplane angles", "none");
      m_flags.Add("zero", "0");
    }

    public string FileName;

    public domKeyWordMap<domWord> Words { get { return m_words; } }
    public domWordContainerMap<domKey> Keys { get { return m_keys; } }
    public domWordContainerMap<domCode> Codes { get { return m_codes; } }
    public domKeyWordMap<domCodeGroup> CodeGroups { get { return m_codeGroups; } }
    public domKeyWordMap<domDuctPostBlock> Blocks { get { return m_blocks; } }
    public domKeyWordMap<object> Flags { get { return m_flags; } }

    // DuctPost word order; "msg" stands for the message
    public List<string> WordOrder { get { return m_wordOrder; } }

    // words in the order they were defined: word[n] is the n-th
    public List<domWord> WordSequence { get { return m_wordSequence; } }

    /// <summary>
    /// Words added here are marked as system words. Each is recorded both by name and in the
    /// definition-order sequence that Accept walks.
    /// </summary>
    public void AddWord(string a_name, string a_addressLetter)
    {
      domWord word = new domWord(a_name, a_addressLetter) { IsSystem = true };
      m_words.Add(a_name, word);
      m_wordSequence.Add(word);
    }

    public void AddCode(string a_name, int a_number, domCodeGroup a_group, string a_wordName, object a_value, string a_state,
      domCodeAssociationData a_association, params string[] a_activatingBlocks)
    {
      domCode code = new domCode(a_name) { Number = a_number, CodeGroup = a_group, Value = a_value, State = a_state, Association = a_association };
      // A null word name leaves the code without a word. Otherwise the word is fetched from Words
      // by name, so it should already have been added.
      if (a_wordName != null) code.Word = m_words[a_wordName];
      code.ActivatingBlocks.AddRange(a_activatingBlocks);
      m_codes.Add(a_name, code);
    }

    /// <summary>
    /// a_association defaults to null, so a key can be added with only a name, a word and a value
    /// type.
    /// </summary>
    public void AddKey(string a_name, string a_wordName, eValueType a_valueType, domKeyAssociationData a_association = null, params string[] a_activatingBlocks)
    {
      domKey key = new domKey(a_name) { ValueType = a_valueType, Association = a_association };
      if (a_wordName != null) key.Word = m_words[a_wordName];
      key.ActivatingBlocks.AddRange(a_activatingBlocks);
      m_keys.Add(a_name, key);
    }

    public void AddBlock(string a_name, domRetriever<domCommandBase> a_retriever)
    {
      // Stores the retriever as given. The command is created only when the retriever is first
      // converted.
      m_blocks.Add(a_name, new domDuctPostBlock(a_name) { Retriever = a_retriever });
    }

    public void Accept(IDPOptfileVisitor a_visitor)
    {
      // When the start call returns false, the whole walk is skipped, including the end call.
      if (!a_visitor.VisitOptfileStart(this)) return;
      // Words are visited in definition order. Blocks follow in the order of the map's Values,
      // with VisitBlockListStart called between the two.
      foreach (domWord word in m_wordSequence) word.Accept(a_visitor);
      a_visitor.VisitBlockListStart();
      foreach (domDuctPostBlock block in m_blocks.Values) block.Accept(a_visitor);
      a_visitor.VisitOptfileEnd(this);
    }
  } // domDuctPostOptFile
}
