/*
 * Turns the blocks of a parsed option file into the block-list model through visitor callbacks,
 * and records script text as it goes. Start and end callbacks share state. m_currentBlockList
 * receives markers and nested commands, and must be non-null while a block is visited.
 * m_currentBlock is created at each line start and is only kept at line end if it holds items.
 * m_dumpBlockList saves the outer list while a repeat section fills its own command. Expression
 * visits write into m_sbExpression, which is cleared before each use. Item callbacks build
 * parameter items whose value holders and output-to-tape modes are settled step by step.
 */
using System;
using System.Linq;
using System.Text;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Utilities;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
    {
        /// <summary>
        /// When the last element of the block is a line whose last item contains a semicolon, and
        /// the line does not already start with the N word, an N word is put at the front of that
        /// line. Blocks with no elements, or whose last element is not a line, are left unchanged.
        /// </summary>
        public void VisitToolChangeBlock(domDuctPostBlock a_item)
        {
            if (a_item.Elements.Count != 0)
            {
                if (a_item.Elements[a_item.Elements.Count - 1] is domDuctPostBlockElementLine)
                {

                    domDuctPostBlockElementLine line = a_item.Elements[a_item.Elements.Count - 1] as domDuctPostBlockElementLine;

                    if (line[line.Count - 1].ContainsSemicolon)
                    {
                        if (line[0].WordName != "N")
                        {
                            // Reverse, append, reverse puts the new word first without an insert
                            // call. For example [X, Y;] becomes [Y;, X], then [Y;, X, N], then [N,
                            // X, Y;].
                            line.Reverse();
                            line.Add(new domDuctPostBlockItemWord(m_ductPostOptFile.Words["N"]));
                            line.Reverse();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only writes something when the "tlo output" flag is true and the tool length offset code
        /// has a word. The lines it appends set the code group's parameter to the code state and
        /// then mark it as not updated.
        /// </summary>
        void AppendTLOUpdating(StringBuilder a_sb)
        {
            if ((bool)m_ductPostOptFile.Flags["tlo output"])
            {
                domCode tloCode = m_ductPostOptFile.Codes["tool length offset"];

                if (tloCode.Word != null)
                {
                    // The parameter name goes inside a %p(...)% placeholder. A group named G with
                    // state S gives SetParam("%p(G)%", "S");.
                    a_sb.AppendLine(String.Format("SetParam(\"%p({0})%\", \"{1}\");", tloCode.CodeGroup.Name, tloCode.State));
                    a_sb.AppendLine(String.Format("  SetUpdatedProperty(\"%p({0})%\", false);", tloCode.CodeGroup.Name));

                    // The word's own parameter is written only when it differs from the group's
                    // parameter, so one parameter is never set twice. It is given the code's
                    // numeric value, not its state.
                    if (tloCode.CodeGroup.Name != tloCode.Word.Parameter.Name)
                    {
                        a_sb.AppendLine(String.Format("  SetParam(\"%p({0})%\", \"{1}\");", tloCode.Word.Parameter.Name, tloCode.Value.ToString()));
                        a_sb.AppendLine(String.Format("  SetUpdatedProperty(\"%p({0})%\", false);", tloCode.Word.Parameter.Name));
                    }
                }
            }
        }

        public void VisitBlockEnd(domDuctPostBlock a_item)
        {
            // The list is tidied once, after every element of the block has been added. Clearing
            // the reference afterwards means nothing can be added to this list outside a block
            // visit.
            m_currentBlockList.RemoveDeadLinks();
            m_currentBlockList = null;
           
        }

        /// <summary>
        /// An empty line returns false and no block is created for it. Comment and repeat lines
        /// keep their written order even when sorting by word order is on.
        /// </summary>
        public bool VisitBlockElementLineStart(domDuctPostBlockElementLine a_item)
        {
            if (a_item.Count == 0)
            {
                return false;
            }

            if (m_bSortBlockLineByWordOrder)
            {
                if (   (a_item.Type != eBlockElementType.Comment) 
                    && (a_item.Type != eBlockElementType.Repeat))
                {
                    a_item.SortByWordOrder(m_ductPostOptFile.WordOrder);
                }
            }

            m_currentBlock = domFactory<domBlockListFactory>.Instance.CreateBlock();
            return true;
        }

        public void VisitBlockElementLineEnd(domDuctPostBlockElementLine a_item)
        {
            // A line whose items all added nothing, such as codes that are not assigned, leaves an
            // empty block behind, and that block is dropped.
            if (m_currentBlock.Count > 0)
            {
                m_currentBlockList.Add(m_currentBlock);
            }
            m_currentBlock = null;
        }

        public bool VisitBlockElementIfStart(domDuctPostBlockElementIf a_item)
        {
            return true;
        }

        public void VisitBlockElementIfEnd(domDuctPostBlockElementIf a_item)
        {
            // Closes the If/ElseIf/Else markers that the section and else-list callbacks added
            // before this point.
            m_currentBlockList.Add(domFactory<domBlockListFactory>.Instance.CreateConditionMarkerEndIf());
        }

        public bool VisitBlockElementIfElseListStart(domDuctPostBlockElementList a_item)
        {
            // An else branch with no contents adds no Else marker, so the block list goes straight
            // from the last section to EndIf.
            if (a_item.Count == 0)
            {
                return false;
            }
            m_currentBlockList.Add(domFactory<domBlockListFactory>.Instance.CreateConditionMarkerElse());
           
            return true;
        }

        public void VisitBlockElementIfElseListEnd(domDuctPostBlockElementList a_item)
        {
        }

        public bool VisitBlockElementIfSectionStart(domDuctPostBlockElementIf.Section a_item)
        {
            domBlockConditionMarkerElseIf markerElseIf;
            // The first section opens the condition with an If marker, and each later section adds
            // an ElseIf. Both are created with "false" as a placeholder expression.
            if (a_item.First == true)
            {
                markerElseIf = domFactory<domBlockListFactory>.Instance.CreateConditionMarkerIf(m_optFile.Parameters, m_optFile.Commands, "false");
            }
            else
            {
                markerElseIf = domFactory<domBlockListFactory>.Instance.CreateConditionMarkerElseIf(m_optFile.Parameters, m_optFile.Commands, "false");
            }

            // The marker is added before the expression is visited, so the lines of this section
            // follow it in the list.
            m_currentBlockList.Add(markerElseIf);

            // The buffer is cleared first so text from an earlier expression does not end up in
            // this condition. The text gathered while visiting the expression then becomes the
            // marker's UI expression.
            m_sbExpression.Clear();
            a_item.Expression.Accept(this);
            markerElseIf.UiExpression = m_sbExpression.ToString();

            return true;
        }

        public void VisitBlockElementIfSectionEnd(domDuctPostBlockElementIf.Section a_item)
        {
        }

        public bool VisitBlockElementRepeatStart(domDuctPostBlockElementRepeat a_item)
        {
            // The parent of the current list must be a command, because its name seeds the new
            // names. For a parent named "Tool Change" the base is "ToolChange", the command is
            // "ToolChangeRepeatedItem" and the function is "ToolChangeRepeater", each passed
            // through the name correction calls.
            string parentName = ((m_currentBlockList.Parent as domCommandBase).Name).Replace(" ", "");
            string commandName = m_optFile.Commands.CorrectUserName(String.Format("{0}RepeatedItem", parentName));
            string functionName = m_optFile.Script.Functions.CorrectName(String.Format("{0}Repeater", parentName), false);

            m_sbExpression.Clear();
            a_item.Expression.Accept(this);
            // The resource template is filled with the function name and the expression text, and
            // the result is appended to the script.
            m_optFile.Script.AppendUiText(String.Format(Properties.Resources.ScriptRepeaterFunction, functionName, m_sbExpression.ToString()));

            // A pseudo command whose Advanced value is the function name stands in the outer list
            // for the repeated lines.
            domCommandBase repeaterCommand = CreateCommandUser(commandName);
            repeaterCommand.Advanced = functionName;
            repeaterCommand.State = eCommandState.Pseudo;
            m_currentBlockList.Add(domFactory<domBlockListFactory>.Instance.CreateBlockNestedCommand(repeaterCommand));
            // The outer list is pushed and the current list switched to the repeater's blocks.
            // Lines inside the repeat section therefore land in the new command until RepeatEnd
            // pops the outer list back.
            m_dumpBlockList.Push(m_currentBlockList);
            m_currentBlockList = repeaterCommand.Blocks;

            return true;
        }

        public void VisitBlockElementRepeatEnd(domDuctPostBlockElementRepeat a_item)
        {
            m_currentBlockList = m_dumpBlockList.Pop();
        }

        public void VisitBlockItemText(domDuctPostBlockItemText a_item)
        {
            // Literal text is always written to tape and does not depend on any other item.
            domBlockItemText item = domFactory<domBlockListFactory>.Instance.CreateBlockItemText(a_item.Text);
            item.OutputToTape = eOutputToTape.Always;
            item.Dependency = eDependency.Independent;
            m_currentBlock.Add(item);
        }

        /// <summary>
        /// Words without a parameter are skipped, so only words that carry a parameter are reset.
        /// </summary>
        protected void SetParamToZeroRotary (domWord a_word)
        {
            if (a_word.Parameter != null)
            {
                SetParamToZero(a_word.Parameter);
            }
        }

        protected void SetParamToZero(domParameterBase a_param)
        {

            // Adds a silent assignment of the fixed value 0 to the parameter in the current block.
            // Nothing is written to tape for it.
            domBlockItemParameter item = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(a_param);
            item.OutputToTape = eOutputToTape.Never_Output;
            item.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Fixed, 0);
            m_currentBlock.Add(item);
        }

        /// <summary>
        /// Decides whether an empty-valued word still matters in the named block.
        /// VisitBlockItemWord sets words to Never_Output when this returns false, unless they are
        /// already Always.
        /// </summary>
        protected bool IsParameterNeededInContext(string a_sName, string a_sBlockName)
        {
            switch (a_sBlockName)
            {
                // For linear and rapid moves, tool, arc, plane, drill, program id and tool number
                // parameters are never needed. Their names come partly as fixed strings and partly
                // from the option file's codes and keys.
                case "move linear":
                case "move rapid":
                    if (a_sName.Equals("Tool Diameter") || 
                        a_sName.Equals("Plane Mode") || 
                        a_sName.Equals("Arc Centre X") || 
                        a_sName.Equals("Arc Centre Y") || 
                        a_sName.Equals("Arc Centre Z") || 
                        a_sName.Equals("Arc Radius") || 
                        a_sName.Equals(m_ductPostOptFile.Codes["xy plane"].ParameterName) || 
                        a_sName.Equals(m_ductPostOptFile.Codes["drill"].ParameterName) || 
                        a_sName.Equals(m_ductPostOptFile.Keys["program id"].ParameterName) || 
                        a_sName.Equals(m_ductPostOptFile.Keys["tool number"].ParameterName) || 
                        a_sName.Equals(m_ductPostOptFile.Keys["drill peck depth"].ParameterName))

                    {
                        return false;
                    }

                    // In whole-word-order mode the spindle and imperial data words are also not
                    // needed. Entries 2 and 0 of the "spindle output" flag array decide whether
                    // the spindle-on-cw code name and the spindle key name are part of the check.
                    if (m_bBlockIsWholeWordOrder)
                    {
                        string spinDirectionWord = String.Empty;
                        if (((double[])m_ductPostOptFile.Flags["spindle output"])[2] == 0.0)
                        {
                            spinDirectionWord = m_ductPostOptFile.Codes["spindle on cw"].ParameterName;
                        }

                        string spindleWord = String.Empty;
                        if (((double[])m_ductPostOptFile.Flags["spindle output"])[0] != 0.0)
                        {
                            spindleWord = m_ductPostOptFile.Keys["spindle"].ParameterName;
                        }

                        if (a_sName.Equals(spindleWord) || a_sName.Equals(spinDirectionWord) || a_sName.Equals(m_ductPostOptFile.Codes["imperial data"].ParameterName))
                        {
                            return false;
                        }
                    }
                    break;
                case "move circle":
                    if (a_sName.Equals("Tool Diameter"))
                    {
                        return false;
                    }
                    break;

                // The go-home preamble works the other way round: only the listed names are
                // needed, and every other parameter returns false.
                case ("go home preamble"):
                    if (a_sName.Equals("Block Number") || 
                        a_sName.Equals("Coolant Mode") || 
                        a_sName.Equals("X") || 
                        a_sName.Equals("Y") || 
                        a_sName.Equals("Z") || 
                        a_sName.Equals(m_ductPostOptFile.Codes["linear"].ParameterName) || 
                        a_sName.Equals(m_ductPostOptFile.Codes["coolant off"].ParameterName) )
                    {
                        return true;
                    }
                    return false;

            }

            // Blocks not named here need every parameter.
            return true;
        }

        /// <summary>
        /// The output mode is settled in order, and each later step can override an earlier one. An
        /// explicit non-Undefined mode on the item is applied near the end and wins over everything
        /// before it, except the forced Always for expressions of fully non-modal words that are
        /// not system words. The G1 dependency change follows, then PreAddParamItem and the
        /// coolant/spindle adjustment.
        /// </summary>
        public void VisitBlockItemWord(domDuctPostBlockItemWord a_item)
        {
            domBlockItemParameter pItem = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(a_item.Word.Parameter);
            if (a_item.Value.Expression != null)
            {
                // For group parameters the expression becomes a value holder only if
                // CheckExcessiveWordAssignation returns false. Otherwise the item has no value
                // holder.
                if (a_item.Word.Parameter.ParameterValue.IsGroup)
                {
                    if (CheckExcessiveWordAssignation(a_item.Word, a_item.Value.Expression) == false)
                    {
                        pItem.ValueHolder = CreateValueHolderFromExpression(a_item.Word, a_item.Word.Parameter, a_item.Value.Expression);
                    }
                }
                else
                {
                    pItem.ValueHolder = CreateValueHolderFromExpression(a_item.Word, a_item.Word.Parameter, a_item.Value.Expression);
                    // In the "tool change first" block, rotary words A, B and C also get a
                    // SetUpdatedProperty call with "false" added to the LF function body.
                    if ((m_sCurrentBlock == "tool change first") &&
                       ((a_item.WordName == "A") || (a_item.WordName == "B") || (a_item.WordName == "C")))
                    {
                        SetUpdatedProperty(m_cmdFunctions["LF"].Body, a_item.Word, "false", false);
                    }
                }

            }
            else if (a_item.Value.Key != null)
            {
                if (a_item.Value.Key.Parameter != null)
                {
                    // A key value links the item to the key's parameter. Keys without a parameter
                    // leave the item with no value holder.
                    pItem.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Parameter, a_item.Value.Key.Parameter);
                }
            }


            if ((a_item.OutputToTape == eOutputToTape.Always) || (a_item.OutputToTape == eOutputToTape.Never_Output))
            {
                pItem.OutputToTape = a_item.OutputToTape;
            }

            // Non-modal system words are forced to Always when they carry a value or activate the
            // current block. Whole-word-order mode skips this step.
            if (a_item.Word.Format.GetModal(a_item.Word, m_blockOrder) == false)
            {
                if (a_item.Word.IsSystem == true)
                {
                    if ((a_item.Value.IsEmpty == false) || (a_item.Word.IsBlockActivating(m_sCurrentBlock) == true))
                    {
                        if (m_bBlockIsWholeWordOrder == false)
                        {
                            //output system words, if are not empty or block activating
                            pItem.OutputToTape = eOutputToTape.Always;
                        }
                    }
                }
            }

            // With tool length output switched off, words tied to the "tool length" key or the
            // "tool length offset" code are suppressed. This applies only when they have no
            // expression and are not already Always.
            if ((bool)m_ductPostOptFile.Flags["tlo output"] == false)
            {
                bool noToolLengthKey = a_item.Word.Keys.TrueForAll(k => k.Name != "tool length");
                bool noToolLengthCode = a_item.Word.Codes.TrueForAll(c => c.Name != "tool length offset");

                if ((noToolLengthKey == false) || (noToolLengthCode == false))
                {
                    if (pItem.OutputToTape != eOutputToTape.Always)
                    {
                        if (a_item.Value.Expression == null)
                        {
                            pItem.OutputToTape = eOutputToTape.Never_Output;
                        }
                    }
                }
            }

#region Whole word order
            // In whole-word-order mode, a word with no modal setting for either unit whose format
            // outputs Always is downgraded to Consequently.
            if (m_bBlockIsWholeWordOrder == true)
            {
                if (a_item.Word.MetricFormat.IsModalUndefined == true)
                {
                    if (a_item.Word.ImperialFormat.IsModalUndefined == true)
                    {
                        if (pItem.Reference.Format.OutputToTape == eOutputToTape.Always)
                        {
                            pItem.OutputToTape = eOutputToTape.Consequently;
                        }
                    }
                }
            }
#endregion

            bool bIsParameterNeeded = true;
            // Only empty values are checked against the block context. A word without a parameter
            // is treated as not needed.
            if (a_item.Value.IsEmpty)
            {
                if (a_item.Word.Parameter != null)
                {
                    bIsParameterNeeded = IsParameterNeededInContext(a_item.Word.Parameter.Name, m_sCurrentBlock);
                }
                else
                {
                    bIsParameterNeeded = false;
                }
            }
            
            if ((bIsParameterNeeded == false) && (pItem.OutputToTape != eOutputToTape.Always))
            {
                pItem.OutputToTape = eOutputToTape.Never_Output;
            }

            // An explicit mode on the source item replaces every decision above, including
            // Consequently.
            if (a_item.OutputToTape != eOutputToTape.Undefined )
            {
                pItem.OutputToTape = a_item.OutputToTape;
            }
            
            // An expression on a word with no modal setting in the metric, imperial or plain
            // format, and that is not a system word, is always written unless the item says
            // Never_Output.
            if (a_item.Value.Expression != null)
            {
                if (a_item.Word.MetricFormat.IsModalUndefined == true)
                {
                    if (a_item.Word.ImperialFormat.IsModalUndefined == true)
                    {
                        if (a_item.Word.Format.IsModalUndefined == true)
                        {
                            if (a_item.Word.IsSystem == false)
                            {
                                if (a_item.OutputToTape != eOutputToTape.Never_Output)
                                {
                                    pItem.OutputToTape = eOutputToTape.Always;
                                }
                            }
                        }
                    }
                }
            }
            
            // A G1 with a value in the go-home preamble is marked independent, so it does not rely
            // on other items in the block.
            if (a_item.Word.Name.Equals("G1"))
            {
                if (m_sCurrentBlock.Equals("go home preamble"))
                {
                    if (a_item.Value.IsEmpty == false)
                    {
                        pItem.Dependency = eDependency.Independent; 
                    }
                }
            }

            PreAddParamItem(pItem, a_item.Word);
            AuxFixCoolantSpindleValueForBlockItemWord(a_item, pItem);

            m_currentBlock.Add(pItem);
        }

        public void VisitBlockItemEdit(domDuctPostBlockItemEdit a_item)
        {
            // The target variable is created as a REAL user parameter the first time it is edited.
            if (m_optFile.Parameters.ByName.ContainsKey(a_item.Variable) == false)
            {
                CreateUserParameter(a_item.Variable, eValueType.REAL);
            }

            domBlockItemParameter pItem = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(
                m_optFile.Parameters.ByName[a_item.Variable], 
                domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Fixed, a_item.Value));
            // An edit only assigns the fixed value and puts nothing on tape.
            pItem.OutputToTape = eOutputToTape.Never_Output;
            m_currentBlock.Add(pItem);

        }

        public void VisitBlockItemSet(domDuctPostBlockItemSet a_item)
        {
            // Set targets switch parameters. True becomes "ON" and false becomes "OFF", and the
            // item is assignment only.
            if (m_optFile.Parameters.ByName.ContainsKey(a_item.Variable) == false)
            {
                CreateSwitchParameter(a_item.Variable);
            }

            domBlockItemParameter pItem = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(
                m_optFile.Parameters.ByName[a_item.Variable],
                domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Fixed, a_item.Value ? "ON" : "OFF"));
            pItem.OutputToTape = eOutputToTape.Never_Output;
            m_currentBlock.Add(pItem);
        }

        public void VisitBlockItemError(domDuctPostBlockItemError a_item)
        {

            // Each error adds a user command based on the name "Error" and a script function of
            // the same name that calls UserError with the message.
            domCommandBase errorCommand = CreateCommandUser(m_optFile.Commands.CorrectUserName("Error"));
            domBlockNestedCommand block = domFactory<domBlockListFactory>.Instance.CreateBlockNestedCommand(errorCommand);

            block.AdvancedMode = true;
            
            m_optFile.Script.AppendUiText("function " + errorCommand.Name + "()" + Environment.NewLine + "{" + Environment.NewLine + " UserError(\"" + a_item.Message + "\");" + Environment.NewLine + "}" + Environment.NewLine);
           errorCommand.Advanced = errorCommand.Name;
           errorCommand.State = eCommandState.Pseudo;
           // The nested command goes into the block list, not the current block, so it sits
           // between lines rather than inside one.
           m_currentBlockList.Add(block);
        }

        public void VisitBlockItemCallBlock(domDuctPostBlockItemCallBlock a_item)
        {
            // Calling a block name that is not defined in the option file stops the conversion
            // with a uException.
            if (m_ductPostOptFile.Blocks.ContainsKey(a_item.Block) == false)
            {
                throw new uException("can't call undefined block ({0})", a_item.Block);
            }

            // The called block is nested as its command in standard mode, unlike error and repeat
            // commands, which use advanced script functions.
            domBlockNestedCommand nested = domFactory<domBlockListFactory>.Instance.CreateBlockNestedCommand(GetCommand(a_item.Block, true));
            
            nested.AdvancedMode = false;
            m_currentBlockList.Add(nested);
        }

        public void VisitBlockItemResetCounter(domDuctPostBlockItemResetCounter a_item)
        {
            // The "counter" parameter is created on first use.
            if (m_optFile.Parameters.ByName.ContainsKey("counter") == false)
            {
                CreateUserParameter("counter", eValueType.REAL); 
            }

            // The reset is a logic value holder that runs script text. For a counter start of 10
            // the text is "m_counterValue = 10".
            domBlockItemParameter pItem = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(m_optFile.Parameters.ByName["counter"], domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Logic, "m_counterValue = "+ m_counterStart.ToString()));
            pItem.OutputToTape = eOutputToTape.Never_Output;
            m_currentBlock.Add(pItem);
        }

        public void VisitBlockItemCode(domDuctPostBlockItemCode a_item)
        {
            // Codes that are not assigned add nothing, which can leave the line's block empty so
            // that it is dropped at line end.
            if (a_item.Code.IsAssigned == false)
            {
                return;
            }

            domBlockItemParameter pItem = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(a_item.Word.Parameter);
            // For a group parameter the value is the code's state, but only when that state is one
            // of the group's states. Otherwise no value holder is set. For other parameters the
            // code's numeric value is used.
            domParameterValueGroup group = a_item.Word.Parameter.ParameterValue as domParameterValueGroup;
            if (group != null)
            {
                if (a_item.Code.State != null)
                {
                    if (group.States.ContainsKey(a_item.Code.State))
                    {
                        pItem.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Fixed, a_item.Code.State);
                    }
                }
            }
            else
            {
                pItem.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Fixed, a_item.Code.Value);
            }

            if ((a_item.OutputToTape == eOutputToTape.Always) || (a_item.OutputToTape == eOutputToTape.Never_Output))
            {
                pItem.OutputToTape = a_item.OutputToTape;
            }
            
            // Non-modal system words are forced to Always unless the item explicitly says
            // Never_Output.
            if (a_item.Word.Format.GetModal(a_item.Word, m_blockOrder) == false)
            {
                if (a_item.Word.IsSystem == true)
                {
                    if (a_item.OutputToTape != eOutputToTape.Never_Output)
                    {
                        pItem.OutputToTape = eOutputToTape.Always;
                    }
                }
            }

             // Incremental and absolute data codes record the current coordinate mode in
             // m_incrementality.
             if (a_item.Code.Name.Equals("tool length offset") == false)
            {
                if (a_item.Code.Name.Equals("incremental data"))
                {
                    m_incrementality = eIncrementality.Incremental;
                }
                else if (a_item.Code.Name.Equals("absolute data"))
                {
                    m_incrementality = eIncrementality.Absolute;
                }
            }
            PreAddParamItem(pItem, a_item.Word);

            // With the special M1 resolver on, the value holder is replaced after PreAddParamItem
            // has run. Coolant and spindle mode codes report their parameter, state and value
            // through OnM1CodeOutputted. Every other M1 code passes its value to SetM1Value with
            // M1_UNDEF_MODE.
            if (a_item.WordName == "M1")
            {
                if (m_bUseSpecialM1Resolver)
                {
                    bool isValidCode = false;
                    if (a_item.Code.CodeGroup != null)
                    {
                        if ((a_item.Code.CodeGroup.Name == "Coolant Mode") || (a_item.Code.CodeGroup.Name == "Spindle Mode"))
                        {
                            isValidCode = true;
                        }
                        else
                        {
                            isValidCode = false;
                        }
                    }
                    else
                    {
                        isValidCode = false;
                    }

                    if (isValidCode == true)
                    {
                        pItem.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(
                            eParameterValueHolderType.Logic, 
                            String.Format("  OnM1CodeOutputted(\"{0}\",\"{1}\",\"{2}\")",
                                a_item.Code.CodeGroup.Parameter.Name,
                                a_item.Code.State,
                                a_item.Code.Value.ToString()));
                    }
                    else
                    {
                        pItem.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(
                            eParameterValueHolderType.Logic, 
                            String.Format("  SetM1Value(\"{0}\",{1})",
                                a_item.Code.Value.ToString(),
                                @"M1_UNDEF_MODE"));
                    }
                }
            }

            // Inside the LF and LT commands, the spindle-on-cw code is always written unless it
            // was set to Never_Output.
            if (a_item.Code.Name == "spindle on cw")
            {
                if ((m_currentCommand.Id == "LF") || 
                    (m_currentCommand.Id == "LT"))
                {
                    if (pItem.OutputToTape != eOutputToTape.Never_Output)
                    {
                        pItem.OutputToTape = eOutputToTape.Always;
                    }
                }
            }
            m_currentBlock.Add(pItem);
        }

    }
}
