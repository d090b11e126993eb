using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile.Compatibility3.Functions;
using Veltelio.Postprocessor.Dom.Optfile.Compatibility3.System;

/*
* domDuctPostConverter.cs
*
* This contains the implementation of the class that converts domDuctPostOptFile
* objects into domOptfile content. It implements the interface IDPOptfileVisitor,
* being the visitor in a visitor pattern.
*
*/

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
	{
		#region IDPOptfileVisitor Members

		/// <summary>
		/// Takes a DornBlockItemKey* and creates a domBlockItemParameter* to be added to the POST block
		/// </summary>
		/// <param name="a_item">An item of a block in a DPOptFile</param>
		public void VisitBlockItemKey(domDuctPostBlockItemKey a_item)
		{
			//do not output those items with empty key
			if (!a_item.Key.IsAssigned)
			{
				return;
			}
			// This uses the word's parameter, which VisitWord assigns, so the word must have been
			// visited before its block items.
			domBlockItemParameter itemparam = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(a_item.Word.Parameter);

			if (a_item.Value.Expression != null)
			{
				itemparam.ValueHolder = CreateValueHolderFromExpression(a_item.Word, a_item.Word.Parameter, a_item.Value.Expression);

				// In the "tool change first" block, azimuth and elevation axis items also append a
				// SetUpdatedProperty call with "false" for that key to the LF command body.
				if ((m_sCurrentBlock == "tool change first" && (a_item.Key.Name == "azimuth axis" || a_item.Key.Name == "elevation axis")))
				{
					SetUpdatedProperty(m_cmdFunctions["LF"].Body, a_item.Key.Name, "false", false);

				}
			}
			else if (a_item.Value.Key != null && a_item.Value.Key.Parameter != null)
			{
				itemparam.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Key, a_item.Value.Key.Parameter);
			}

			// Only these two modes are copied from the item. Any other mode leaves the factory
			// default in place.
			if(a_item.OutputToTape == eOutputToTape.InPostBlock || a_item.OutputToTape == eOutputToTape.InPostSwitch)
				itemparam.OutputToTape = a_item.OutputToTape;

			// A non-modal system word that has a value, or that activates the current block, is
			// forced into the block, unless the item already asked for switch output, which then
			// wins.
			if (!a_item.Word.Format.GetModal(a_item.Word, m_blockOrder))
			{
				if (a_item.Word.IsSystem)
				{
					if (!a_item.Value.IsEmpty || a_item.Word.IsBlockActivating(m_sCurrentBlock))
					{
						if (a_item.OutputToTape != eOutputToTape.InPostSwitch)
							itemparam.OutputToTape = eOutputToTape.InPostBlock;
					}
				}
			}

			//force not to output "TLO" word by default
			if (!(Boolean)(m_ductPostOptFile.Flags["tlo output"]))
			 {
				if (a_item.Key.Name.Equals("tool length") && itemparam.OutputToTape != eOutputToTape.InPostBlock)
				{
					itemparam.OutputToTape = eOutputToTape.InPostSwitch;
				}
			}


			// Empty items whose key parameter is not needed in the current block are moved to
			// switch output. A forced InPostBlock is never overridden.
			if (a_item.Value.IsEmpty && a_item.Key.Parameter != null)
			{
				if (!IsParameterNeededInContext(a_item.Key.Parameter.Name, m_sCurrentBlock))
				{
					if (itemparam.OutputToTape != eOutputToTape.InPostBlock)
						itemparam.OutputToTape = eOutputToTape.InPostSwitch;  
				}
			}

			//CutterFlex2258: set the default peck depth param
			if (a_item.Key.Name == "drill peck depth" && itemparam.ValueHolder.Type == eParameterValueHolderType.Null)
				itemparam.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Function, "GetDrillingPeckDepth");

			// Runs after all output and value adjustments, so it sees the final state of the item
			// before it joins the block.
			PreAddParamItem(itemparam, a_item.Word);
			m_currentBlock.Add(itemparam);
		}

		/// <summary>
		/// Returns true when the expression only reads the word itself. That can be by name
		/// (word{x} or wordstring{x}), by position (word[n]), or through the CO, SE or CU
		/// built-ins. Both sides are lowercased, but the parameter ids are matched
		/// case-sensitively.
		/// </summary>
		private Boolean CheckExcessiveWordAssignation(domWord a_word, IExpression a_expr)
		{
			String sExprText = a_expr.ToString().ToLowerInvariant();
			String sWordName = a_word.Name.ToLowerInvariant();

			//check if the expression is only an assignation to the current word
			if (String.Compare(sExprText, "word{" + sWordName + "}") == 0
				|| String.Compare(sExprText, "wordstring{" + sWordName + "}") == 0)
			{
				return true;
			}

			//That check does not suffice as we might be using indices
			Int32 iWordIndex = m_ductPostOptFile.WordSequence.IndexOf(a_word) + 1;
			// WordSequence is zero-based while expression indices are one-based, so the third word
			// matches "word[3]". A word missing from the sequence gives "word[0]".
			if (String.Compare(sExprText, "word[" + iWordIndex.ToString() + "]") == 0)
			{
				return true;
			}

			if (String.Compare(a_word.Parameter.Id, "CO") == 0)
			{
				if (String.Compare(sExprText, "coolantcode") == 0)
				{
					return true;
				}
			}
			else if (String.Compare(a_word.Parameter.Id, "SE") == 0)
			{
				if (String.Compare(sExprText, "spindlecode") == 0)
				{
					return true;
				}
			}
			else if (String.Compare(a_word.Parameter.Id, "CU") == 0)
			{
				if (String.Compare(sExprText, "toolcomp") == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Deduces the ValueHolder for a param according to an expression (or to a key name).
		/// </summary>
		/// <param name="a_param">The param the ValueHolder is made for</param>
		/// <param name="a_expr">The expression that guides the value of the parameter param</param>
		/// <returns>The ParameterValueHolder for the <paramref name="a_param"/></returns>
		private domParameterValueHolderBase CreateValueHolderFromExpression(domWord a_word, domParameterBase a_param, IExpression a_expr)
		{
			if (a_expr.Type == eExpressionType.Value)
			{
				Object value = ((a_expr as domExpressionValue).Value);

				//check if the param is a group in one of the PostPrams
				if (a_param.ParameterValue.IsGroup)
				{
					//only up to now
					//if not found then we will be searching by the value assigned to the expression to get the state
					domParameterValueGroup group = a_param.ParameterValue as domParameterValueGroup;

					// Lookup order: a state whose value is the raw value, then a code of the same
					// word with that value. If both fail and no state is keyed by the raw text, a
					// state keyed and valued by it is added to the group, so later lookups find
					// it.
					String sStateKey = group.States.GetKeyByValue(value.ToString());
					if (String.IsNullOrEmpty(sStateKey))
						sStateKey = ResolveGroupStatesConflict(a_word, a_param, value.ToString()); //It is a group but the raw value was not found in the state list

					//Let us search for the key
					if (!String.IsNullOrEmpty(sStateKey))
					{
						//it exists, so we fetch it
						value = sStateKey;
					}
					else if (!group.States.ContainsKey(value.ToString()))
					{
						group.States.Add(domFactory<domParameterFactory>.Instance.CreateGroupState(value.ToString(), FormatGroupStateValue(value, a_param)));
					}

				}
				// For groups this is now a state key, otherwise it is the raw value.
				return domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Constant, value);

			} //if the expression is a value instead of a string
			else
			{
				domParameterBase param = TreatExpressionAsParameter(a_expr);

				//if the expression is a variable taken as param instead of a string, we'll use the Key ValueHolder type because of last runs..
				if (param != null)
				{
					// An expression that is just the word's own parameter yields a Null holder
					// instead of a key that refers to itself.
					if (a_param == param)
						return domFactory<domBlockListFactory>.Instance.CreateParameterValueHolderNull();

					return domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Key, param);
				}
				//if the expressin is a general one
				else
				{
					// The visitor methods append to m_sbExpression, so it is cleared first to keep
					// earlier text out.
					m_sbExpression.Clear();
					a_expr.Accept(this);
					return domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Expression, domExpressionHelper.ConvertFromUiCompatible(m_sbExpression.ToString(), m_optFile.Parameters, "GetParam"));
				}
			}
		}

		/// <summary>
		/// The first matching code in Codes order wins. String.Empty means none was found, and
		/// callers test for that.
		/// </summary>
		private String ResolveGroupStatesConflict(domWord a_word, domParameterBase a_param, String a_value)
		{
			//WARNING: This manager is far from being perfect!!
			foreach (domCode code in m_ductPostOptFile.Codes.Values)
			{
				if (code.Word != null && code.Word.Name == a_word.Name && code.Value != null && code.Value.ToString() == a_value.ToString())
				{
					return code.State;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// A string type from any key, code or block item wins at once. Otherwise the last type
		/// seen is kept, and disagreements raise a warning.
		/// </summary>
		private eValueType GetWordValueType(domWord a_word)
		{
			eValueType valueType = eValueType.Invalid;

			foreach (domKey key in a_word.Keys)
			{
				if (valueType != eValueType.Invalid && valueType != key.ValueType)
					ThrowWarning("word '{0}' has a contraversial type ({1} or {2})", a_word.Name, valueType, key.ValueType);
				valueType = key.ValueType;

				if (valueType == eValueType.String)
					return eValueType.String;
			}

			foreach (domCode code in a_word.Codes)
			{
				// A non-string code keeps the current type, so codes can only switch the result to
				// String.
				eValueType aux = (code.IsString) ? eValueType.String : valueType;

				if (valueType != eValueType.Invalid && aux != valueType)
					ThrowWarning("word '{0}' has a contraversial type ({1} or {2})", a_word.Name, valueType, aux);
				valueType = aux;

				if (valueType == eValueType.String)
					return eValueType.String;
			}

			foreach (domDuctPostBlockItemWord item in a_word.BlockItems)
			{
				eValueType aux = GetBlockItemValueType(item.Value);

				if (valueType != eValueType.Invalid && aux != eValueType.Invalid && valueType != aux)
					ThrowWarning("word '{0}' has a contraversial type ({1} or {2})", a_word.Name, valueType, aux);

				valueType = aux;
				if (valueType == eValueType.String)
					return eValueType.String;

			}
			// When nothing settled a type, Integer is assumed.
			if (valueType == eValueType.Invalid) return eValueType.Integer;

			return valueType;
		}

		/// <summary>
		/// A key takes precedence over an expression. An item with neither gives Invalid, which
		/// GetWordValueType leaves out of its mismatch check.
		/// </summary>
		private eValueType GetBlockItemValueType(domDuctPostBlockItemValue a_item)
		{
			if (a_item.Key != null)
			{
				return a_item.Key.ValueType;
			}
			else if (a_item.Expression == null)
			{
				return eValueType.Invalid;
			}
			else
			{
				return GetExpressionValueType(a_item.Expression);
			}
		}

		private eValueType GetExpressionValueType(IExpression a_expr)
		{
			if (a_expr.Type == eExpressionType.Binary)
			{
				// Only the left operand decides the type, so "a" + 1 counts as String.
				return GetExpressionValueType((a_expr as domExpressionBinary).First);
			}
			else if (a_expr.Type == eExpressionType.Value)
			{
				// Numeric literals give Invalid rather than a numeric type, so they never decide
				// the word's type.
				if ((a_expr as domExpressionValue).Value is String)
					return eValueType.String;
			}
			else if (a_expr.Type == eExpressionType.Mapper)
			{
				if (String.Compare((a_expr as domExpressionMapper).Name, "wordstring", true) == 0) // ignore the case
					return eValueType.String;
			}
			else if (a_expr.Type == eExpressionType.Indexer || a_expr.Type == eExpressionType.Variable)
			{
				String exprstr = a_expr.ToString().ToLowerInvariant();

				//true for expressions as $parameter
				if (m_predefinedExpression.ContainsKey(exprstr))
				{
					eValueType paramType = ((domParameterBase)m_predefinedExpression[exprstr]).ValueType;
					if (paramType == eValueType.String || paramType == eValueType.Key)
						return eValueType.String;

					return eValueType.Integer;
				}
				//true for expressions as $[name] used in the middle of the code
				else if (m_mapExpressionToScript.ContainsKey(exprstr))
				{
					return m_mapExpressionToScript[exprstr].ValueType;
				}

				else if (a_expr.Type == eExpressionType.Indexer)
				{

					domExpressionIndexer expidx = a_expr as domExpressionIndexer;
					//true for expressions as $[name][index]
					string exprgen = "$" + expidx.Name.ToLowerInvariant();
					if (m_mapExpressionToScript.ContainsKey(exprgen))
					{
						return m_mapExpressionToScript[exprgen].ValueType;
					}
				}
			}

			return eValueType.Invalid;
		}

		/// <summary>
		/// Assigns the right parameter to every word, and makes some actions depending on
		/// the parameter value type (Group, Constant or else)
		/// </summary>
		/// <param name="a_item">An item of a block in a DPOptFile</param>
		public void VisitWord(domWord a_item)
		{

			//Some words only have code items (code, word & keys); nothing will be exported for those words
			if (a_item.BlockItems.Count == 0 && a_item.Keys.Count == 0 && a_item.Codes.Count == 0 && !a_item.WordOrder && a_item.Name != "M1")
				return;

			// The flag is compared case-sensitively. Any value other than "imperial" leaves Units
			// as it was.
			if (m_ductPostOptFile.Flags["units"].ToString().Equals("imperial"))
			{
				a_item.Units = eFormatUnits.Imperial;
			}

			// Only the first key or the first code is used to pick the parameter.
			if (a_item.IsKeyAssociated)
			{
				if (a_item.Keys[0].Parameter == null)
				{
					a_item.Parameter = CreateUserParameterByWord(a_item, a_item.Keys[0].Name);
				}
				else
				{
					a_item.Parameter = a_item.Keys[0].Parameter;
				}
			}
			else if (a_item.IsCodeAssociated)
			{
				if (a_item.Codes[0].CodeGroup == null)
				{
					a_item.Parameter = CreateUserParameterByWord(a_item, a_item.Codes[0].Name);
				}
				else
				{
					a_item.Parameter = a_item.Codes[0].CodeGroup.Parameter;
				}
			}
			else
			{
				//Raw value word with no key, automatically assigned parameter name. "Do not delete" strategy: DPJ or NGC may refer to the params pp_[word] or pp_[PGroup]
				ResolveWordConflict(a_item);
			}

			// One of the three branches above always leaves Parameter set.
			domParameterValueBase valBase = a_item.Parameter.ParameterValue;
			if (valBase.IsGroup)
			{
				//If there is a group param with an M value in the world, then ensure it has a 'Null' state, which is required by the 'GetMValue' and 'GetSValue' scripting functions. 
				domParameterValueGroup paramgroup = valBase as domParameterValueGroup;
				if (!paramgroup.States.ContainsKey("NULL"))
				{
					paramgroup.States.Add(domFactory<domParameterFactory>.Instance.CreateGroupState("NULL", "0"));
					InitialiseParam(paramgroup.Parent, "NULL", false);
				}
			}
			else if (a_item.IsSystem)
			{
				//To address defect '69643 Missing GX_PY in DPS_file but present in ncExportData.'
				// X and Y word, will eventually require upto 4 params in the PostScript
				if (a_item.Name.Equals("G1") || a_item.Name.Equals("X") || a_item.Name.Equals("Y") || a_item.Name.Equals("Z"))
				{
					// G1, X, Y and Z start from 0 with the extra flag set, while other system
					// words start from their default value.
					InitialiseParam(valBase.Parent, 0, true);
				}
				else
				{
					InitialiseParam(valBase.Parent, valBase.DefaultValue, false);
				}
			}

			// This clones the parameter's format and reads its value type, so it must run after
			// the parameter is final.
			SetFormatProperties(a_item);
		}
		#endregion

		#region methods: CommandConflicts*

		protected void ResolveWordConflict(domWord a_item)
		{
			// The parameter is assigned before the solvers run, because the script they emit
			// refers to a_word.Parameter.Name.
			a_item.Parameter = CreateUserParameterByWord(a_item, a_item.Name);

			//For the resolver handlers to exist we need to classify every word and param in order to add different commands to them
			ResolveWordConflictKeys(a_item);
			ResolveWordConflictCodes(a_item);
		}

		/// <summary>
		/// Appends a copy from the key parameter to the word parameter in each associated command.
		/// For word parameter W and real key parameter K the line is: SetParam("%p(W)%",
		/// GetParam("%p(K)%", false)); Keys without a parameter add nothing.
		/// </summary>
		private void ResolveKeyConflict(domKey a_key, domWord a_word)
		{
			if (a_key.Parameter == null)
				return;

			String id = a_key.Parameter.Id;
			// Coordinate and machine-axis keys get the copy wrapped in a change check instead.
			if (id.Equals("X") || id.Equals("Y") || id.Equals("Z") || id.Equals("MACHA") || id.Equals("MACHB") || id.Equals("MACHC"))
			{
				ResolveKeyConflictForCoordParams(a_key, a_word);
				return;
			}

			foreach (String cmdName in a_key.Association.Commands)
			{
				StringBuilder cmdBody = m_cmdFunctions.Get(cmdName).Body;

				//special optimisation for parameters that have Real values, where we can avoid checking & coverting strings
				String afterParam = (a_key.Parameter.ParameterValue.IsReal) ? ", false" : String.Empty;
				cmdBody.AppendFormat("  SetParam(\"%p({0})%\", GetParam(\"%p({1})%\"" + afterParam + "));" + System.Environment.NewLine, a_word.Parameter.Name, a_key.Parameter.Name);
			}
		}

		private void ResolveKeyConflictForCoordParams(domKey a_key, domWord a_word)
		{
			//Special optimisations check changes on "raw coords" for commands on which the coordinates have been changed, which
			//are common for all brands  G0, G1, G2, G3
			String ifCondition = this.GetConditionForResolvingCoordParams(a_key.Parameter, /*forRapidMove*/false);

			foreach (String cmdName in a_key.Association.Commands)
			{
				StringBuilder cmdBody = m_cmdFunctions.Get(cmdName).Body;

				//RM1 requires an extra if statement for the m_X_old from SetX command
				if (cmdName.Equals("RM"))
				{
					cmdBody.AppendLine(GetConditionForResolvingCoordParams(a_key.Parameter, /*forRapidMove*/true));
				}
				else
				{
					cmdBody.AppendLine(ifCondition);
				}

				//when the real coord is not equal, we fall into a conflict
				//optimised for real params for increasing peformance while running
				String afterParam = (a_key.Parameter.ParameterValue.IsReal) ? ", false" : String.Empty;
				cmdBody.AppendFormat("  SetParam(\"%p({0})%\", GetParam(\"%p({1})%\"" + afterParam + "));" + System.Environment.NewLine, a_word.Parameter.Name, a_key.Parameter.Name);

				// This closes the brace opened by the condition line.
				cmdBody.AppendLine("}");
			}
		}

		//To be used by RapidMove only
		private String GetConditionForRapidMoveForResolvingCoordParams(String a_sOldVariable, String a_sNewVariable, String a_coordName)
		{
			return string.Format("  if ({0} != {1} || GetParam(\"%p({2})%\", false) != {1}) {{", a_sOldVariable, a_sNewVariable, a_coordName);
		}

		/// <summary>
		/// Callers pass only the six ids that ResolveKeyConflict routes here. For the A, B and C
		/// axes, a_forRM has no effect.
		/// </summary>
		private String GetConditionForResolvingCoordParams(domParameterBase a_param, Boolean a_forRM)
		{
			String oldVar = String.Empty;
			String newVar = String.Empty;

			switch (a_param.Id)
			{
				case ("X"):
					oldVar = "m_X_old"; newVar = "m_X";
					if (a_forRM)
						return GetConditionForRapidMoveForResolvingCoordParams(oldVar, newVar, "X1");
					break;

				case ("Y"):
					oldVar = "m_Y_old"; newVar = "m_Y";
					if (a_forRM)
						return GetConditionForRapidMoveForResolvingCoordParams(oldVar, newVar, "Y1");
					break;
				case ("Z"):
					oldVar = "m_Z_old"; newVar = "m_Z";
					if (a_forRM)
						return GetConditionForRapidMoveForResolvingCoordParams(oldVar, newVar, "Z1");
					break;

				case ("MACHA"):
					oldVar = "m_A_old"; newVar = "m_A";
					break;

				case ("MACHB"):
					oldVar = "m_B_old"; newVar = "m_B";
					break;

				case ("MACHC"):
					oldVar = "m_C_old"; newVar = "m_C";
					break;
			}

			return string.Format("if ( {0} != {1} ) {{", oldVar, newVar);
		}

		protected void ResolveWordConflictKeys(domWord a_item)
		{
			foreach (domKey key in a_item.Keys)
			{
				if (key.Association != null && key.Association.ConflictSolver != null)
				{
					key.Association.ConflictSolver.Invoke(key, a_item);
				}
			}
		}

		/// <summary>
		/// Spaces and hyphens are removed from the group name, so group "Spindle Mode" with "M1"
		/// gives SetSpindleModeToM1. An empty FunctionData is returned when no code of the group
		/// belongs to a word named a_sParam.
		/// </summary>
		private FunctionData GetCodeGroupSolverFunction(domCodeGroup a_group, String a_sParam)
		{
			//e.g.  a_paramName = "ABC", a_sParam = "PQR"
			String sFuncName = "Set" + a_group.Name.Replace(" ", String.Empty).Replace("-", String.Empty) + "To" + a_sParam;
			//e.g.  sFunctionName = SetABCToPQR

			StringBuilder sbFuncBody = new StringBuilder();

			sbFuncBody.AppendFormat("function {0}()" + System.Environment.NewLine + "{{" + System.Environment.NewLine, sFuncName);

			//e.g. function SetABCToPQR()  {
			//e.g.           switch(GetParam("%p(ABC)%")) {

			sbFuncBody.AppendFormat("  switch(GetParam(\"%p({0})%\")) {{" + System.Environment.NewLine, a_group.Parameter.Name);

			// The template receives the state as {0}, the code value as {1} and the aux string as
			// {2}. Codes of other words get case lines that return false.
			Boolean onlyStateAssociates = IterateValidCodes(sbFuncBody, a_group, a_sParam, "    case \"{0}\": SetParam(\"%p({2})%\",\"{1}\"); break;" + System.Environment.NewLine, a_sParam, String.Empty);

			sbFuncBody.AppendLine("  }" + System.Environment.NewLine + "}");

			if (onlyStateAssociates)
				return new FunctionData { Name = String.Empty, Body = String.Empty };

			return new FunctionData { Name = sFuncName, Body = sbFuncBody.ToString() };
		}

		/// <summary>
		/// Solver functions are deduplicated by name. A later code that produces an existing name
		/// returns early, so its commands get no call appended.
		/// </summary>
		private void ResolveCodeGroupConflict(domCode a_code, domWord a_word)
		{

			if (a_code.CodeGroup == null)
				return; //actually, an exception... code not added to the group

			FunctionData fd;

			if (a_word.Name == "M1" && m_bUseSpecialM1Resolver)
				fd = GetCodeGroupSolverFunctionForM1(a_code.CodeGroup, a_word.Parameter.Name);
			else
				fd = GetCodeGroupSolverFunction(a_code.CodeGroup, a_word.Parameter.Name);

			if (String.IsNullOrEmpty(fd.Name)) //means only valid for State, no need to add function nor perform conflict resolution
				return;

			//check for concurrence of already created conflict functions
			if (m_codeConflictSolvers.Contains(fd.Name)) //e.g. SetXToffs
				return;
			else
				m_codeConflictSolvers.Add(fd.Name);

			m_optFile.Script.AppendUiText(fd.Body);

			foreach (String cmdName in a_code.Association.Commands)
			{
				m_cmdFunctions.Get(cmdName).Body.AppendLine("  " + fd.Name + "();");
			}

		}

		/// <summary>
		/// Codes with no state, no word, or the ignored state are skipped. Returns true when no
		/// code belongs to a_sParam.
		/// </summary>
		protected Boolean IterateValidCodes(StringBuilder a_sb, domCodeGroup a_group, String a_sParam, String a_sTemplate, String a_sAuxStr, String a_sIgnoredState = "" )
		{
			//to check concurrency conflicts
			//preallocate conflicting parameter.codes bodies (they belong to other words of other param functions)

			Boolean onlyStateAssociates = true;
			//for each associated code to the same parameter as the word belongs to...
			foreach (domCode code in a_group.Codes)
			{
				//storing all states solver
				if (!String.IsNullOrEmpty(code.State) && (code.Word != null) && (code.State.ToString() != a_sIgnoredState))
				{
					if (a_sParam == code.Word.Name)
					{
						onlyStateAssociates = false;
						a_sb.AppendFormat(a_sTemplate, code.State, code.Value, a_sAuxStr);
					}
					else
					{
						a_sb.AppendFormat("    case \"{0}\": return false; break;" + System.Environment.NewLine, code.State);
					}
				}
			}

			return onlyStateAssociates;
		}

		private FunctionData GetCodeGroupSolverFunctionForM1(domCodeGroup a_group, String a_sParam)
		{
			//0 for 'none', 1 for 'spindle mode' or 2 for 'coolant mode'
			Int32 a_iMode = (a_group.Name == "Spindle Mode") ? 1 : (a_group.Name == "Coolant Mode") ? 2 : 0;

			//e.g.  a_paramName = "ABC", a_sParam = "PQR"
			String sFuncName = "Set" + a_group.Name.Replace(" ", String.Empty).Replace("-", String.Empty) + "To" + a_sParam;
			//e.g.  sFunctionName = SetABCToPQR

			StringBuilder sbFuncBody = new StringBuilder();

			sbFuncBody.AppendFormat("  function {0}()" + System.Environment.NewLine + "{{" + System.Environment.NewLine, sFuncName);
			//e.g. function SetABCToPQR()  {

			Boolean bUpdateIgnoreDefault = false; //defect 92509: Initialise m_m1_mode as undefined if the M value has been modified explicitly in the optfile past section

			// Only the "Spindle Mode" group, and only when the third "spindle output" value is 0,
			// gets the b_silence_update guard.
			if (a_iMode == 1 && m_ductPostOptFile.Flags.GetValue<Double[]>("spindle output")[2] == 0.0)
			{
				//We do not need this variable to start being 'Undefined'
				//if command is not M3 nor M4, let us add the extra variable to prevent resetting each M value
				bUpdateIgnoreDefault = true;
				sbFuncBody.AppendFormat("  var b_silence_update = m_m1_mode == M1_UNDEF_MODE;");
			}

			sbFuncBody.AppendFormat("  switch(GetParam(\"%p({0})%\")) {{" + System.Environment.NewLine, a_group.Parameter.Name);

			//e.g. function SetABCToPQR()  {
			//e.g.           switch(GetParam("%p(ABC)%")) {

			//Do not add any null state item since we want the process to reset the values
			Boolean onlyStateAssociates = IterateValidCodes(sbFuncBody, a_group, a_sParam, "    case \"{0}\": SetM1ValueFromUpdates(\"{1}\", {2}); break;" + System.Environment.NewLine, a_iMode.ToString(), String.Empty);

			sbFuncBody.AppendLine("  }");//end of switch(GetParam

			if (bUpdateIgnoreDefault)
			{
				sbFuncBody.AppendLine("    if(b_silence_update){SetParam(\"%p(M1)%\", m_m1_value); SetUpdatedProperty(\"%p(M1)%\", true);}");
			}

			sbFuncBody.AppendLine("  }"); //end of function SetXXXToYYY(){

			if (onlyStateAssociates)
				return new FunctionData { Name = string.Empty, Body = string.Empty };

			return new FunctionData { Name = sFuncName, Body = sbFuncBody.ToString() };
		}

		private void ResolveCodeGroupConflictSpindle(domCode a_code, domWord a_word)
		{
			if (a_word.Name != "M1")
			{
				ResolveCodeGroupConflict(a_code, a_word);
				return;
			}

			if (a_code.CodeGroup == null)
				return; //actually, an exception... code not added to the group

			//The M1 requires a different behaviour
			FunctionData fd = GetCodeGroupSolverFunctionForM1(a_code.CodeGroup, a_word.Parameter.Name);

			if (String.IsNullOrEmpty(fd.Name)) //means only valid for State, no need to add function nor perform conflict resolution
				return;

			//check for concurrence of already created conflict functions
			if (m_codeConflictSolvers.Contains(fd.Name)) //e.g. SetXToffs
				return;
			else
				m_codeConflictSolvers.Add(fd.Name);

			m_optFile.Script.AppendUiText(fd.Body);

			Double dSpindleOutputMode = m_ductPostOptFile.Flags.GetValue<Double[]>("spindle output")[0];
			Double dSpindleOutputUpdate = m_ductPostOptFile.Flags.GetValue<Double[]>("spindle output")[2];
			Double dToolResetCoordinates = m_ductPostOptFile.Flags.GetValue<Double>("tool reset coordinates");

			// && binds tighter than ||, so the check is update == 2, or (mode == 0 and update ==
			// 0), or tool reset == 3. For example, mode 1 with update 0 and reset 0 gives false.
			Boolean bIgnoreDefault = (dSpindleOutputUpdate == 2.0 || (dSpindleOutputMode == 0.0 && dSpindleOutputUpdate == 0.0 || dToolResetCoordinates == 3.0))
				&& a_word.Parameter.Name == "M1";

			foreach (String cmdName in a_code.Association.Commands)
			{
				// For ON, when the default is ignored, SetSpindleModeToM1IgnoreDefault() is called
				// instead of the generated solver.
				if (cmdName == "ON" & bIgnoreDefault)
					m_cmdFunctions.Get(cmdName).Body.AppendLine("  SetSpindleModeToM1IgnoreDefault();");
				else
					m_cmdFunctions.Get(cmdName).Body.AppendLine("  " + fd.Name + "();");
			}
		}

		private void ResolveCodeConflictForParamValue(domCode a_code, domWord a_word)
		{
			foreach (String cmdName in a_code.Association.Commands)
			{
				//This code will set the parameter value to the constant value of the code
				String paramValue = a_word.Parameter.ParameterValue.IsString ? "\"" + a_code.Value + "\"" : a_code.Value.ToString();
				m_cmdFunctions.Get(cmdName).Body.AppendFormat("SetParam(\"%p({0})%\", {1});" + System.Environment.NewLine, a_word.Parameter.Name, paramValue);
			}
		}


		protected void ResolveWordConflictCodes(domWord a_item)
		{
			foreach (domCode code in a_item.Codes)
			{
				if (code.Association != null && code.Association.ConflictSolver != null)
				{
					code.Association.ConflictSolver.Invoke(code, a_item);
				}
			}
		}

		#endregion

		#region other protected methods

		/// <summary>
		/// Gets the builder stored under a_sId, adding an empty one first if the key is missing.
		/// </summary>
		protected StringBuilder GetStringBuilderByKey(String a_sId, Dictionary<String, StringBuilder> a_map)
		{
			StringBuilder sb;
			if (a_map.ContainsKey(a_sId))
			{
				sb = a_map[a_sId];
			}
			else
			{
				sb = new StringBuilder();
				a_map.Add(a_sId, sb);
			}
			return sb;
		}
		#endregion
	}
}
