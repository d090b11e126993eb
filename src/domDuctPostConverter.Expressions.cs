/*
 * Translates the DuctPost option file into the target option file. It adjusts individual words and
 * parameters, distributes the branches of the "cycle start" block across the cycle commands, and
 * acts as an expression visitor that rewrites parsed DuctPost expressions as script text in the
 * shared builder m_sbExpression. Expression visits resolve names through two lookup tables:
 * m_predefinedExpression maps expression text to parameters, and m_mapExpressionToScript maps it
 * to handlers. Each handler built here pairs a text-producing delegate with an optional Creator
 * that registers a parameter or appends script text. ReadBranchExpression pulls out the values
 * that a branch condition compares a variable against.
 */
using System.Collections.Generic;
using System.Text;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Utilities;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
  {
    /// <summary>
    /// Disables the command's last block when the DuctPost block ends in a line whose final item
    /// carries a semicolon. A block with no elements leaves the command untouched.
    /// </summary>
    public void FixToolChangeG54(domDuctPostBlock a_block, domCommandBase a_cmd)
    {
      if(a_block.Elements.Count == 0)
        return;

      // Only a trailing line element is checked. Any other kind of last element leaves the command
      // as it is.
      if(a_block.Elements[a_block.Elements.Count-1] is domDuctPostBlockElementLine)
      {
        domDuctPostBlockElementLine line = a_block.Elements[a_block.Elements.Count - 1] as domDuctPostBlockElementLine;
        if(line[line.Count-1].ContainsSemicolon)
          a_cmd.Blocks[a_cmd.Blocks.Count - 1].Disabled = true;
      }
    }
        /// <summary>
        /// Replaces the word's parameter value with a freshly created Time-typed value. An unknown
        /// word id, or a word without a parameter, is silently ignored.
        /// </summary>
        private void FixTimeParameter(string a_id)
        {
            if (!m_ductPostOptFile.Words.ContainsKey(a_id))
                return;

            domParameterBase fpParameter = m_ductPostOptFile.Words[a_id].Parameter;
            if (fpParameter == null)
                return;

            fpParameter.ParameterValue = domFactory<domParameterFactory>.Instance.CreateParameterValue(eValueType.Time);
        }
        /// <summary>
        /// Sets the word parameter's format dependency to IsDependent. A null word or a word
        /// without a parameter is ignored.
        /// </summary>
        private void MakeParameterDependent(domWord a_word)
        {
            if (a_word == null || a_word.Parameter == null)
                return;

            a_word.Parameter.Format.Dependency = eDependency.IsDependent;
        }

        /// <summary>
        /// Splits the "cycle start" block into per-cycle commands. With no branches, the whole
        /// block becomes the SY command. Otherwise the header goes to SY, and each numbered branch,
        /// followed by the footer, goes to its own cycle command.
        /// </summary>
        private void HandleCycleStart()
        {
            domDuctPostBlock dpBlock = m_ductPostOptFile.Blocks["cycle start"];
            if (dpBlock.Elements.Count == 0)
                return;

            domCommandBase cycle = m_optFile.Commands["SY"];

            domBranchedBlockData data = ReadBranchedBlock("cycle", dpBlock);
            if (data.Branches.Count == 0)
            {
                // Points the shared current-command fields at SY and marks it Suggested before
                // visiting the elements, so the visit runs against SY's block list.
                m_currentCommand = cycle;
                m_sCurrentBlock = "cycle start";
                m_currentCommand.State = eCommandState.Suggested;
                m_currentBlockList = m_currentCommand.Blocks;
                dpBlock.Elements.Accept(this);
                return;
            }

            // The header always goes to SY. Branch numbers below are string keys, so only the
            // exact texts "1" to "13" are recognised.
            cycle.Blocks.AddRange(data.Header);

            if (data.Branches.ContainsKey("1"))
            {
                domCommandBase peck = m_optFile.Commands["CS"];
                peck.Blocks.AddRange(data.Branches["1"]);
                peck.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("2"))
            {
                domCommandBase backbore = m_optFile.Commands["CB"];
                backbore.Blocks.AddRange(data.Branches["2"]);
                backbore.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("3"))
            {
                domCommandBase tap = m_optFile.Commands["CD"];
                tap.Blocks.AddRange(data.Branches["3"]);
                tap.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("4"))
            {
                domCommandBase bringback = m_optFile.Commands["CT"];
                bringback.Blocks.AddRange(data.Branches["4"]);
                bringback.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("5"))
            {
                domCommandBase borewithdwell = m_optFile.Commands["BA"];
                borewithdwell.Blocks.AddRange(data.Branches["5"]);
                borewithdwell.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("6"))
            {
                domCommandBase boreandpause = m_optFile.Commands["BB"];
                boreandpause.Blocks.AddRange(data.Branches["6"]);
                boreandpause.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("7"))
            {
                domCommandBase broachandpause = m_optFile.Commands["BC"];
                broachandpause.Blocks.AddRange(data.Branches["7"]);
                broachandpause.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("8"))
            {
                domCommandBase broach = m_optFile.Commands["BD"];
                broach.Blocks.AddRange(data.Branches["8"]);
                broach.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("9"))
            {
                domCommandBase borewithdrag = m_optFile.Commands["BE"];
                borewithdrag.Blocks.AddRange(data.Branches["9"]);
                borewithdrag.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("10"))
            {
                domCommandBase bore = m_optFile.Commands["CA"];
                bore.Blocks.AddRange(data.Branches["10"]);
                bore.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("11"))
            {
                domCommandBase reamandpause = m_optFile.Commands["CH"];
                reamandpause.Blocks.AddRange(data.Branches["11"]);
                reamandpause.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("12"))
            {
                domCommandBase drill = m_optFile.Commands["CG"];
                drill.Blocks.AddRange(data.Branches["12"]);
                drill.Blocks.AddRange(data.Footer);
            }
            if (data.Branches.ContainsKey("13"))
            {
                domCommandBase teach = m_optFile.Commands["CE"];
                teach.Blocks.AddRange(data.Branches["13"]);
                teach.Blocks.AddRange(data.Footer);
            }

            // Final pass over the cycle setup commands. Any command that received no blocks, from
            // this method or earlier, is marked Unsupported with a message, and every other one is
            // marked Suggested.
            foreach (domCommandBase command in m_optFile.Commands.Find(cc => domCommandBase.IsCycleSetup(cc.Id)))
            {
                if (command.Blocks.IsEmpty)
                {
                    command.State = eCommandState.Unsupported;
                    command.DisallowedMessage = "Cycle not supported";
                }
                else command.State = eCommandState.Suggested;
            }
        }

        /// <summary>
        /// Entry point of the option-file visit. It derives defaults from DuctPost flags and codes,
        /// then runs the four initialisers in a fixed order. It always returns true.
        /// </summary>
        public bool VisitOptfileStart(domDuctPostOptFile a_item)
    {
                // Only the exact flag text "incremental" selects incremental mode. Any other value
                // falls back to Absolute.
                if (m_ductPostOptFile.Flags["coordinates"].ToString().Equals("incremental")) m_incrementalityDefault = eIncrementality.Incremental;
                else m_incrementalityDefault = eIncrementality.Absolute;
                // A G3 word formatted one character wide is widened to two. Other widths are kept.
                if (a_item.Words["G3"].Format.FieldWidth == 1) a_item.Words["G3"].Format.FieldWidth = 2;
                m_optFile.ArcsSplines.ArcPlanarTolerance = 0.017;
                m_optFile.ArcsSplines.MinHeight = 0.0002;

                AssignCodeGroupsWithParameters();

                // Prefers the word of the "off" code and falls back to the "on" code's word when
                // the off code has none. The same rule applies to the spindle line below.
                domWord coolantWord = (a_item.Codes["coolant off"].Word != null) ? a_item.Codes["coolant off"].Word : a_item.Codes["coolant on"].Word;
                domWord spindleWord = (a_item.Codes["spindle off"].Word != null) ? a_item.Codes["spindle off"].Word : a_item.Codes["spindle on cw"].Word;

                // The special M1 resolver is enabled when either the coolant word or the spindle
                // word is named M1. It stays off when both are null.
                m_bUseSpecialM1Resolver = false;

                if (coolantWord != null)
                {
                    m_bUseSpecialM1Resolver = (coolantWord.Name == "M1");
                }

                if (spindleWord != null)
                {
                    m_bUseSpecialM1Resolver = m_bUseSpecialM1Resolver || (spindleWord.Name == "M1");
                }

                InitialiseKinematics();
                InitialiseInfo();
                InitialiseSettings();
                InitialiseExpressionData();

                return true;
    }

    /// <summary>
    /// Returns the text of the absolute-data code when the coordinates flag is "absolute", and of
    /// the incremental-data code for any other flag value.
    /// </summary>
    private string GetCoordinatesCode()
    {
      domCode code = (m_ductPostOptFile.Flags["coordinates"].ToString().Equals("absolute")) ? 
                   m_ductPostOptFile.Codes["absolute data"] : 
                   m_ductPostOptFile.Codes["incremental data"];
      // A code that is a string, or has no Value, is written as its Number. Otherwise its Value is
      // used. CreateCodeFunction applies the same rule.
      return (code.IsString || code.Value == null) ? code.Number.ToString() : code.Value.ToString();
    }

    /// <summary>
    /// Registers expression text against a parameter looked up by its name in the target option
    /// file.
    /// </summary>
    private void AddPredefinedExpressionToParam(string a_sExpressionText, string a_sParamName)
    {
      m_predefinedExpression.Add(
        a_sExpressionText,
        m_optFile.Parameters.ByName[a_sParamName]);
    }

    /// <summary>
    /// Overload that takes a retriever directly, such as one from GetUserParamRetriever, which
    /// creates its parameter lazily.
    /// </summary>
    private void AddPredefinedExpressionToParam(string a_sExpressionText, domRetriever<domParameterBase> a_param)
    {
      m_predefinedExpression.Add(
        a_sExpressionText,
        a_param);
    }
    /// <summary>
    /// Returns the minor-word handler text registered for the current block, but only for index
    /// "1". Any other index, or a block without a handler, gives an empty string.
    /// </summary>
    private string HandleMinorWord(IExpression a_expression)
    {
      string sResult = string.Empty;
      domExpressionIndexer variable = a_expression as domExpressionIndexer;

      if (variable.Index.ToString().Equals("1")) // it's a 1st minor word
      {
        if (m_minorWordHandlers.ContainsKey(m_sCurrentBlock))
          sResult = m_minorWordHandlers[m_sCurrentBlock];
      }

      return sResult;
    }
    /// <summary>
    /// Wraps CreateUserParameter in a retriever so the user parameter is created only when first
    /// requested.
    /// </summary>
    private domRetriever<domParameterBase> GetUserParamRetriever(string a_sName, eValueType a_type)
    {
      return new domRetriever<domParameterBase>(() => CreateUserParameter(a_sName, a_type));
    }

    /// <summary>
    /// Builds a handler that emits an ON test against the named switch parameter. For the name
    /// "mist" it yields GetParam("%p(mist)%") == "ON". The Creator makes the switch parameter
    /// itself.
    /// </summary>
    private domExpressionHandler GetSwitchParamHandler(string a_sName)
    {
      return new domExpressionHandler() {
        Handler = (e) =>  "GetParam(\"%p(" + a_sName + ")%\") == \"ON\"",
        Creator = () => CreateSwitchParameter(a_sName)
      };
    }
    /// <summary>
    /// Counterpart of GetSwitchParamHandler that tests for "OFF". It uses the same Creator, so both
    /// handlers refer to one parameter per name.
    /// </summary>
    private domExpressionHandler GetNegativeSwitchParamHandler(string a_sName)
    {
      return new domExpressionHandler()
      {
        Handler = (e) => "GetParam(\"%p(" + a_sName + ")%\") == \"OFF\"",
        Creator = () => CreateSwitchParameter(a_sName)
      };
    }
    /// <summary>
    /// Builds a Real-valued handler for an axis key. a_sResult is a format string whose {0}
    /// receives the axis letter, so "Get{0}()" on a Z axis gives "GetZ()". Keys without a
    /// parameter, or with an unrecognised axis, yield the constant "0.0".
    /// </summary>
    private domExpressionHandler GetAxisHandler(domKey a_axisKey, string a_sResult, string a_sFunction = null)
    {
      if (a_axisKey.CorrespondingParameter == null)
        return (domExpressionHandler)"0.0"; // 0.0 by default

      domParameterAxis axisParam = a_axisKey.CorrespondingParameter as domParameterAxis;
      // The axis letter is the last character of the parameter name.
      string axisName = axisParam.Name.Substring(axisParam.Name.Length - 1, 1);

      if(axisName != "X" && axisName != "Y" && axisName != "Z" && axisName != "A" && axisName != "B" && axisName != "C")
      {
              return (domExpressionHandler)"0.0"; // 0.0 by default
      }

      // When a_sFunction is given, the handler also gets a Creator that appends the function's UI
      // text for this axis to the script.
      return a_sFunction == null ? 
        new domExpressionHandler() {
          Handler = (e) => string.Format(a_sResult, axisName),
          ValueType = eValueType.Real
        } :
        new domExpressionHandler() {
          Handler = (e) => string.Format(a_sResult, axisName),
          Creator = () => m_optFile.Script.AppendUiText(a_sFunction, axisName),
          ValueType = eValueType.Real
        };
    }

    /// <summary>
    /// Builds a handler that writes collection(index), optionally followed by .accessor. The index
    /// is visited through the same visitor, so nested names are translated too. For example,
    /// collection "Tool", index 3 and accessor "Diameter" give Tool(3).Diameter.
    /// </summary>
    private domExpressionHandler GetIndexerHandler(eValueType a_vt, string a_sCollection, string a_sAccessor = null)
    {
      return new domExpressionHandler()
      {
        ValueType = a_vt,
        FullHandler = ((e, v) => {
          v.Append(a_sCollection + "(");
          (e as domExpressionIndexer).Index.Accept(v);
          v.Append(")");
          if (!string.IsNullOrEmpty(a_sAccessor))
            v.Append("." + a_sAccessor);
        })
      };
    }

    private domExpressionHandler GetIndexerHandlerFunctional(eValueType a_vt, string a_sFunction, object[] a_args = null)
    {
      domExpressionHandler handler = GetIndexerHandler(a_vt, a_sFunction);
      // Adds a Creator that appends the resource text named by a_sFunction to the script. The text
      // is first passed through string.Format with a_args when arguments are supplied.
      handler.Creator = () => m_optFile.Script.AppendUiText(a_args != null ? 
        string.Format(global::Veltelio.Postprocessor.Dom.DuctPostImporter.Properties.Resources.ResourceManager.GetString(a_sFunction), a_args) : 
        global::Veltelio.Postprocessor.Dom.DuctPostImporter.Properties.Resources.ResourceManager.GetString(a_sFunction));
      return handler;
    }
    /// <summary>
    /// Builds a handler that emits a parameterless call such as name() and registers the resource
    /// text of the same name as its Creator.
    /// </summary>
    private domExpressionHandler GetExpressionHandlerFunctional(eValueType a_vt, string a_sFunction)
    {
      return new domExpressionHandler()
      {
        ValueType = a_vt,
        Handler = (e) => a_sFunction + "()",
        Creator = () => m_optFile.Script.AppendUiText(global::Veltelio.Postprocessor.Dom.DuctPostImporter.Properties.Resources.ResourceManager.GetString(a_sFunction))
      };
    }

    /// <summary>
    /// Generates a script function that switches on the code group's parameter value. Each code's
    /// state becomes a case returning that code's number or value, and unmatched states return 0.
    /// </summary>
    private string CreateCodeFunction(string a_sCodeGroupId)
    {
      // Spaces are removed from the group id, so "coolant type" produces GetcoolanttypeCode(). No
      // newline is added here, so the opening brace follows on the same line.
      StringBuilder sb = new StringBuilder(string.Format("function Get{0}Code()", a_sCodeGroupId.Replace(" ", "")));
      sb.AppendLine("{");
      sb.AppendLine("  switch(GetParam(\"%p(" + a_sCodeGroupId + ")%\")) {");
      foreach (domCode code in m_ductPostOptFile.CodeGroups[a_sCodeGroupId].Codes)
      {
        string sCode = (code.IsString || code.Value == null) ? code.Number.ToString() : code.Value.ToString();
        sb.AppendLine("    case \"" + code.State + "\": return " + sCode + ";");
      }
      sb.AppendLine("  }");
      sb.AppendLine("  return 0;");
      sb.AppendLine("}");

      return sb.ToString();
    }

    /// <summary>
    /// Routes the parameter ids CO, SE and CU to the coolantcode, spindlecode and toolcomp script
    /// handlers. It returns false for any other id so the caller emits a plain GetParam.
    /// </summary>
    private bool HandleCodeRelatedParameters(string a_sId, IExpression a_expr)
    {
      if (a_sId.Equals("CO"))
      {
        m_mapExpressionToScript["coolantcode"].Handle(a_expr, this);
        return true;
      }

      if (a_sId.Equals("SE"))
      {
        m_mapExpressionToScript["spindlecode"].Handle(a_expr, this);
        return true;
      }

      if (a_sId.Equals("CU"))
      {
        m_mapExpressionToScript["toolcomp"].Handle(a_expr, this);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Tries the two known translations of an expression in turn. First it looks for a parameter,
    /// either through a word index or a predefined name; then it checks the lower-cased text in the
    /// script map. It returns false when neither applies, so the caller continues with its own
    /// handling.
    /// </summary>
    private bool HandlePredefinedExpression(IExpression a_expr)
    {
      string sExprText = a_expr.ToString().ToLowerInvariant();

      // Parameter matches take priority over script-map entries for the same text.
      domParameterBase param = TreatExpressionAsParameter(a_expr);
      if (param != null)
      {
        if (!HandleCodeRelatedParameters(param.Id, a_expr))
          m_sbExpression.Append("GetParam(\"%p(" + param.Name + ")%\")");
        return true;
      }

      if (m_mapExpressionToScript.ContainsKey(sExprText))
      {
        m_mapExpressionToScript[sExprText].Handle(a_expr, this);
        return true;
      }

      return false;
    }

    /// <summary>
    /// A bare variable must be predefined. Anything else aborts the conversion with an exception.
    /// </summary>
    public void VisitExpressionVariable(domExpressionVariable a_acceptor)
    {
      if (HandlePredefinedExpression(a_acceptor))
        return;

      throw new uException("unknown block variable ({0})", a_acceptor.Name);
    }

    /// <summary>
    /// String values are wrapped in double quotes. Numbers and other values are appended in their
    /// ToString form.
    /// </summary>
    public void VisitExpressionValue(domExpressionValue a_acceptor)
    {
      if (a_acceptor.Value is string)
        m_sbExpression.Append("\"" + a_acceptor.ToString() + "\"");
      else m_sbExpression.Append(a_acceptor.ToString());
    }

    /// <summary>
    /// The whole unary expression is checked against the predefined tables first. Only when it is
    /// not matched are the operator and operand written separately.
    /// </summary>
    public void VisitExpressionUnary(domExpressionUnary a_acceptor)
    {
      if (HandlePredefinedExpression(a_acceptor))
        return;

      AppendOperator(a_acceptor.Operator);
      a_acceptor.Subexpression.Accept(this);
    }

    public void VisitExpressionBinary(domExpressionBinary a_acceptor)
    {
                    // An equality whose left side is specialrecordcode is replaced by the literal
                    // true before any other lookup, regardless of the right side.
                    if (a_acceptor.Operator == eOperator.Equal && a_acceptor.First.ToString().ToLowerInvariant() == "specialrecordcode")
                    {
                        m_sbExpression.Append("true");
                        return;
                    }

      if (HandlePredefinedExpression(a_acceptor))
        return;

      // Parentheses are added only when the expression reports that grouping is needed, which
      // keeps operator precedence in the emitted script.
      bool requireGrouping = a_acceptor.IsGroupingRequired();
      if (requireGrouping)
        m_sbExpression.Append("(");

      a_acceptor.First.Accept(this);
      AppendOperator(a_acceptor.Operator);
      a_acceptor.Second.Accept(this);

      if (requireGrouping)
        m_sbExpression.Append(")");
    }

    /// <summary>
    /// Resolves an indexer in a fixed order. It tries the predefined tables on the whole text, then
    /// the toolnum index case, then the "$name" script map, then the "$name" parameter table, then
    /// a constant word index. If none applies, it throws.
    /// </summary>
    public void VisitExpressionIndexer(domExpressionIndexer a_acceptor)
    {
      string sExprText = a_acceptor.Name.ToLowerInvariant();

      if (HandlePredefinedExpression(a_acceptor))
        return;

      // An indexer whose index starts with toolnum is handled like a plain variable named after
      // the indexer, ignoring the index.
      domExpressionVariable exprIndex = a_acceptor.Index as domExpressionVariable;
      if (exprIndex != null && exprIndex.Name.StartsWith("toolnum", System.StringComparison.OrdinalIgnoreCase))
      {
        VisitExpressionVariable(new domExpressionVariable() { Name = sExprText });
        return;
      }

      if (m_mapExpressionToScript.ContainsKey("$" + sExprText))
      {
        m_mapExpressionToScript["$" + sExprText].Handle(a_acceptor, this);
        return;
      }

      if (m_predefinedExpression.ContainsKey("$" + sExprText))
      {
        domParameterBase param = m_predefinedExpression["$" + sExprText];
        // Non-real parameters are read with a second argument of false, while real ones use the
        // single-argument form.
        string unitType = param.ParameterValue.IsReal ? "" : ", false";
        m_sbExpression.Append("GetParam(\"%p(" + param.Name + ")%\"" + unitType + ")");
        return;
      }

      // A constant index is taken as a position in the word sequence, and the word is then treated
      // as a variable by its name.
      if (a_acceptor.Index.Type == eExpressionType.Value)
      {
        domWord word = TreatExpressionAsWord(a_acceptor);
        if (word != null)
        {
          VisitExpressionVariable(new domExpressionVariable() { Name = word.Name });
          return;
        }
      }

      throw new uException("unknown indexer ({0})", sExprText);
    }

    /// <summary>
    /// Translates a mapper into a read of its word's parameter. An unknown word throws. A word
    /// without a parameter emits 0 and raises a warning instead of failing.
    /// </summary>
    public void VisitExpressionMapper(domExpressionMapper a_acceptor)
    {
      if (!m_ductPostOptFile.Words.ContainsKey(a_acceptor.Name))
        throw new uException("can't access an unknown word: ({0})", a_acceptor.Name);

      domParameterBase param = m_ductPostOptFile.Words[a_acceptor.Name].Parameter;
      if (param == null)
      {
        ThrowWarning("undefined value of '{0}' word is used in expressions, zero is used instead", a_acceptor.Name);
        m_sbExpression.Append("0");
        return;      
      }

      if (HandleCodeRelatedParameters(param.Id, a_acceptor))
        return;
      m_sbExpression.Append("GetParam(\"%p(" + param.Name + ")%\")");
    }

    private void AppendOperator(eOperator a_operator)
    {
      m_sbExpression.Append(domHelper.OperatorToString(a_operator));
    }

    /// <summary>
    /// Appends raw text to the expression being built.
    /// </summary>
    public void Append(object a_value)
    {
      m_sbExpression.Append(a_value);
    }

    /// <summary>
    /// Looks up a word by its 1-based position in the word sequence. The index must be a constant,
    /// or the method throws.
    /// </summary>
    private domWord TreatExpressionAsWord(domExpressionIndexer a_expression)
    {
      if (a_expression.Index.Type != eExpressionType.Value)
        throw new uException("word index must be constant");

      int index = int.Parse(a_expression.Index.ToString());
      // With five words, index 5 returns WordSequence[4], and index 6 throws.
      if (index > m_ductPostOptFile.WordSequence.Count)
        throw new uException("word index is out of range");

      return m_ductPostOptFile.WordSequence[index - 1];
    }

    /// <summary>
    /// Finds the parameter behind an expression. The word and wordstring indexers return their
    /// word's parameter, which may be null. Other expressions are looked up by lower-cased text in
    /// m_predefinedExpression, and null is returned when there is no match.
    /// </summary>
    private domParameterBase TreatExpressionAsParameter(IExpression a_expression)
    {
      string sExprText = a_expression.ToString().ToLowerInvariant();

      if (a_expression.Type == eExpressionType.Indexer) 
      {
        domExpressionIndexer exprIndexer = a_expression as domExpressionIndexer;
        string sExprType = exprIndexer.Name.ToLowerInvariant();

        if (string.Compare(sExprType, "word") == 0 || string.Compare(sExprType, "wordstring") == 0)
        {
          return TreatExpressionAsWord(a_expression as domExpressionIndexer).Parameter;
        }
        else if(exprIndexer.Index.ToString().StartsWith("toolnum", System.StringComparison.OrdinalIgnoreCase))
        {
          // For toolnum-indexed indexers only the indexer name is used as the key, so every tool
          // index maps to one parameter.
          sExprText = sExprType;
        }
      }

      return m_predefinedExpression.ContainsKey(sExprText) ? m_predefinedExpression[sExprText] : null;
    }

    /// <summary>
    /// Creates a user command with a new guid under the given name and returns the result of adding
    /// it to the command list.
    /// </summary>
    private domCommandBase CreateCommandUser(string a_sName)
    {
      domCommandUser cmd = domFactory<domCommandFactory>.Instance.CreateCommandUser(domGuid.Create(), a_sName);
      return m_optFile.Commands.Add(cmd);
    }

    /// <summary>
    /// Collects the values that a branch condition compares a_variable against. For example, cycle
    /// == 1 || cycle == 2 gives "1" and "2". Non-binary expressions, and comparisons against other
    /// names, give an empty list.
    /// </summary>
    public List<BranchExpressionData> ReadBranchExpression(string a_variable, IExpression a_expr)
    {
      List<BranchExpressionData> values = new List<BranchExpressionData>();

      domExpressionBinary expr = a_expr as domExpressionBinary;
      if (expr == null)
        return values;

      if (expr.Operator == eOperator.Equal)
      {
        // The variable name is matched without regard to case, and the right-hand side is kept as
        // text.
        if (string.Compare(expr.First.ToString(), a_variable, true) == 0)
          values.Add(new BranchExpressionData { Value = expr.Second.ToString() });
      }
            else if(expr.Operator == eOperator.And)
            {
                // In a conjunction, a side that yields exactly one value is recorded with the
                // other side kept as Additional. So (cycle == 3) && x gives Value "3" with
                // Additional x.
                List<BranchExpressionData> compFirst = ReadBranchExpression(a_variable, expr.First);
                if (compFirst.Count == 1)
                    values.Add(new BranchExpressionData { Value = compFirst[0].Value, Additional = expr.Second });

                List<BranchExpressionData> compSecond = ReadBranchExpression(a_variable, expr.Second);
                if (compSecond.Count == 1)
                    values.Add(new BranchExpressionData { Value = compSecond[0].Value, Additional = expr.First });
            }
            else if (expr.Operator == eOperator.Or)
      {
                // A disjunction simply concatenates the values found on both sides.
                values.AddRange(ReadBranchExpression(a_variable, expr.First));
                values.AddRange(ReadBranchExpression(a_variable, expr.Second));
      }
      return values;
    }
  }
}
