/*
 * Builds and adjusts the target option file while a DuctPost option file is converted, reading the
 * source from m_ductPostOptFile and writing into m_optFile. CreateBlankOptfile produces the
 * starting optfile with unlocked parameters, re-locked machine parameters, three ON/OFF or
 * INCREMENTAL/ABSOLUTE user parameters, enabled drilling commands and script text. The other
 * helpers turn DuctPost words into block items (formatting constants, word positions,
 * incrementality, links and padding), fill group-parameter state values from codes, switch tape
 * output for spindle items, and derive kinematics and rotary axes from the azimuth and elevation
 * keys. InitialiseGroupParamValues only acts on code groups whose Parameter has been set, which
 * AssignCodeGroupsWithParameters does by name.
 */
namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  using Veltelio.Postprocessor.Dom.Fundamental;
  using Veltelio.Postprocessor.Dom.Kinematics;
  using Veltelio.Postprocessor.Dom.Optfile;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Represents DP Converter class
  /// </summary>
  public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
  {
    /// <summary>
    /// Returns a fresh factory optfile preset for DuctPost import; the lookups by name and id
    /// assume the factory always supplies these parameters, formats and commands.
    /// </summary>
    private static domOptfile CreateBlankOptfile()
    {
      domOptfile domOptfile = domFactory<domOptfileFactory>.Instance.CreateOptfile();
      // Every parameter is unlocked first so the origins and other settings below can be written;
      // selected ones are locked again afterwards.
      foreach (domParameterBase parameterBase in domOptfile.Parameters.Values)
        parameterBase.IsReadOnly = false;
      (domOptfile.Parameters.ByName["Drilling Clear Plane"] as domParameterDrilling).Origin = eOrigin.DP_ORIGIN_CURRENT;
      (domOptfile.Parameters.ByName["Drilling Total Depth"] as domParameterDrilling).Origin = eOrigin.DP_ORIGIN_CURRENT;
      (domOptfile.Parameters.ByName["Drilling Hole Top"] as domParameterDrilling).Origin = eOrigin.DP_ORIGIN_CURRENT;
      (domOptfile.Parameters.ByName["Drilling Retract 2nd Height"] as domParameterDrilling).Origin = eOrigin.DP_ORIGIN_CURRENT;
      // Re-locks the parameters that should stay fixed once the optfile is built, after all edits
      // to them are done.
      domOptfile.Parameters["CU"].IsReadOnly = true;
      domOptfile.Parameters["PL"].IsReadOnly = true;
      domOptfile.Parameters["SJ"].IsReadOnly = true;
      domOptfile.Parameters["NC"].IsReadOnly = true;
      domOptfile.Parameters["TL"].IsReadOnly = true;
      domOptfile.Parameters["TN"].IsReadOnly = true;
      domOptfile.Parameters["MACHA"].IsReadOnly = true;
      domOptfile.Parameters["MACHB"].IsReadOnly = true;
      domOptfile.Parameters["MACHC"].IsReadOnly = true;
      domOptfile.Parameters["X"].IsReadOnly = true;
      domOptfile.Parameters["Y"].IsReadOnly = true;
      domOptfile.Parameters["Z"].IsReadOnly = true;
      domOptfile.Parameters["NO"].IsReadOnly = true;
      // Locked only after its origin was set above, because the origin assignment needs it
      // writable.
      domOptfile.Parameters.ByName["Drilling Total Depth"].IsReadOnly = true;
      // User parameter with an ON/OFF value group that defaults to ON; Azimuth Clamp below uses
      // the same shape but defaults to OFF.
      domParameterUser clamp = domFactory<domParameterFactory>.Instance.CreateParameterUser(domGuid.Create(), "Clamp", domFactory<domParameterFactory>.Instance.CreateParameterValueGroup(new string[2]
      {
                "ON",
                "OFF"
      }, "ON"), eNcbUnits.DP_NCBUNITS_UNDEFINED);
      // Each added user parameter shares the optfile's format keyed "0".
      clamp.Format = domOptfile.Formats["0"];
      domOptfile.Parameters.Add(clamp);
      domParameterUser azimuthClamp = domFactory<domParameterFactory>.Instance.CreateParameterUser(domGuid.Create(), "Azimuth Clamp", domFactory<domParameterFactory>.Instance.CreateParameterValueGroup(new string[2]
      {
                "ON",
                "OFF"
      }, "OFF"), eNcbUnits.DP_NCBUNITS_UNDEFINED);
      azimuthClamp.Format = domOptfile.Formats["0"];
      domOptfile.Parameters.Add(azimuthClamp);
      domParameterUser dataType = domFactory<domParameterFactory>.Instance.CreateParameterUser(domGuid.Create(), "Data Type", domFactory<domParameterFactory>.Instance.CreateParameterValueGroup(new string[2]
      {
                "INCREMENTAL",
                "ABSOLUTE"
      }, "ABSOLUTE"), eNcbUnits.DP_NCBUNITS_UNDEFINED);
      dataType.Format = domOptfile.Formats["0"];
      domOptfile.Parameters.Add(dataType);
      // The SY command is forced on, and its disallowed message is cleared so it is not reported
      // as blocked.
      domOptfile.Commands["SY"].State = eCommandState.DP_COMMANDSTATE_ON;
      domOptfile.Commands["SY"].DisallowedMessage = string.Empty;
      // Every command in the drilling category is enabled the same way.
      foreach (domCommandBase domCommandBase in domOptfile.Commands.Find(a_cmd => a_cmd.Category == eCommandCategory.DP_COMMANDCATEGORY_DRILLING))
      {
        domCommandBase.State = eCommandState.DP_COMMANDSTATE_ON;
        domCommandBase.DisallowedMessage = string.Empty;
      }
      // Script fragments are appended in this order, starting with ScriptStart.
      domOptfile.Script.AppendUiText(Properties.Resources.ScriptStart);
      domOptfile.Script.AppendUiText(Properties.Resources.GetToolPathIndexNext);
      domOptfile.Script.AppendUiText(Properties.Resources.GetToolPathIndexPrevious);
      domOptfile.Script.AppendUiText(Properties.Resources.GetToolpath);
      domOptfile.General.TrimLeadingSpaces = false;
      return domOptfile;
    }

    /// <summary>
    /// Prepares a parameter item from its source word before it is added to the current block; the
    /// link and whitespace steps run last so they see the final item.
    /// </summary>
    private void PreAddParamItem(domBlockItemParameter a_item, domWord a_word)
    {
      if (a_item.ValueHolder.Type == eParameterValueHolderType.CONSTANT)
      {
        // Constant values are re-rendered as text in the referenced parameter's format.
        a_item.ValueHolder.Value = FormatNumber(a_item.ValueHolder.Value.ToString(), a_item.Reference.Format);
      }
      // A negative tape position is read as a position inside the word: for example -3 gives
      // PositionValue 2.
      if (a_word.Format.TapePosition < 0)
      {
        a_item.PositionType = eBlockItemPosition.DP_BLOCKITEM_POSITION_WORD;
        a_item.PositionValue = -a_word.Format.TapePosition - 1;
      }
      // Only variable items on X, Y, Z, azimuth or elevation words take the current
      // m_incrementality; all other items keep their own setting.
      if (a_item.ValueHolder.Type == eParameterValueHolderType.VARIABLE && (a_word.Keys.Contains(this.m_ductPostOptFile.Keys["x coordinate"]) || a_word.Keys.Contains(this.m_ductPostOptFile.Keys["y coordinate"]) || a_word.Keys.Contains(this.m_ductPostOptFile.Keys["z coordinate"]) || a_word.Keys.Contains(this.m_ductPostOptFile.Keys["azimuth axis"]) || a_word.Keys.Contains(this.m_ductPostOptFile.Keys["elevation axis"])))
        a_item.Incremental = this.m_incrementality;
      this.ConvertLinks(a_item, a_word);
      this.InsertWhitespacesBeforeParameter(a_item.Reference, a_word);
    }

    /// <summary>
    /// Adds a link to the item for each parameter named by the word's links.
    /// </summary>
    private void ConvertLinks(domBlockItemParameter a_item, domWord a_word)
    {
      foreach (string link in a_word.Links)
      {
        domParameterBase parameter = this.m_ductPostOptFile.Words[link].Parameter;
        // Words without a parameter are skipped, and a parameter already linked by id is not added
        // twice.
        if (parameter != null && !a_item.Links.ContainsKey(parameter.Id))
          a_item.Links.Add(domFactory<domBlockListFactory>.Instance.CreateLink(true, parameter));
      }
    }

    /// <summary>
    /// Adds a text item of spaces ahead of the parameter so the word starts at its tape position.
    /// </summary>
    private void InsertWhitespacesBeforeParameter(domParameterBase a_param, domWord a_word)
    {
      // Nothing is padded before the first item of a block.
      if (this.m_currentBlock.IsEmpty)
        return;
      int formatPropertyValue = this.GetFormatPropertyValue<int>(a_word.MetricFormat.TapePosition, a_word.ImperialFormat.TapePosition, a_word.Name, "tape position");
      // Zero or negative positions give no padding; negatives are used as word positions in
      // PreAddParamItem instead.
      if (formatPropertyValue <= 0)
        return;
      domBlockItemText domBlockItemText = domFactory<domBlockListFactory>.Instance.CreateBlockItemText(string.Empty);
      // The text is a dependent target linked to the parameter, so the spacing is tied to that
      // parameter's output.
      domBlockItemText.Dependency = eDependency.DP_DEPENDENCY_TARGET;
      domBlockItemText.Links.Add(domFactory<domBlockListFactory>.Instance.CreateLink(true, a_param));
      // Padding an empty string gives exactly that many spaces, for example tape position 3 gives
      // three spaces.
      domBlockItemText.Text = domBlockItemText.Text.PadLeft(formatPropertyValue);
      this.m_currentBlock.Add(domBlockItemText);
    }

    /// <summary>
    /// Copies each code's state and value into the value group of the parameter its code group
    /// points to.
    /// </summary>
    private void InitialiseGroupParamValues()
    {
      foreach (domCode domCode in this.m_ductPostOptFile.Codes.Values)
      {
        // Codes lacking a code group, a group parameter or a state are skipped.
        if (domCode.CodeGroup != null && domCode.CodeGroup.Parameter != null && domCode.State != null)
        {
          domParameterBase parameter = domCode.CodeGroup.Parameter;
          // Only group-valued parameters take states; other parameter kinds are ignored.
          if (parameter.ParameterValue is domParameterValueGroup parameterValue)
          {
            // A missing state is created once; a later code with the same state overwrites the
            // value set by an earlier one.
            if (!parameterValue.States.ContainsKey(domCode.State))
              parameterValue.States.Add(domFactory<domParameterFactory>.Instance.CreateGroupState(domCode.State));
            if (domCode.Value != null)
              parameterValue.States[domCode.State].Value = this.FormatGroupStateValue(domCode.Value, parameter);
          }
        }
      }
    }

    /// <summary>
    /// Renders a code value as text for a group state; note that it also switches the parameter's
    /// format to fixed width.
    /// </summary>
    private string FormatGroupStateValue(object a_value, domParameterBase a_parameter)
    {
      string str = a_value.ToString();
      // Integer values go through number formatting; any other value is only cut to the format
      // width, for example "ABC" with width 2 becomes "AB".
      if (a_value is int num)
      {
        if (num != 0)
        {
          str = str.TrimStart('0');
          str = this.FormatNumber(str, a_parameter.Format);
          str = this.ApplyLeadingZeros(str, a_parameter);
          // With decimal zero on, a result ending in a bare separator gets a trailing zero, such
          // as "5." becoming "5.0".
          if (a_parameter.Format.DecimalZero == eDecimalZero.DP_DECIMALZERO_ON && str[str.Length - 1] == '.')
            str += "0";
        }
        else
          str = this.GetZeroString(a_parameter.Format);
        if (a_parameter.Format.SignOutput == eSignOutput.DP_SIGNOUTPUT_ON && num >= 0)
        {
          // With leading zeros, one zero is dropped before the plus sign so the width holds: "05"
          // becomes "+5".
          if (a_parameter.Format.LeadingZeros && str[0] == '0' && num != 0)
            str = str.Remove(0, 1);
          str = "+" + str;
        }
      }
      else if (str.Length > a_parameter.Format.Width)
        str = str.Substring(0, a_parameter.Format.Width);
      a_parameter.Format.WidthMode = eWidthMode.DP_WIDTHMODE_FIXED;
      return str;
    }

    /// <summary>
    /// Builds the text for a zero value from the format's width, sign, separator and exponent
    /// settings and the option file's zero flags.
    /// </summary>
    private string GetZeroString(domFormat a_format, bool a_isMetric = true)
    {
      int width = a_format.Width;
      // The plain "0" is used unless the special zero flag is "2" or the format outputs a decimal
      // separator, in which case the zero flag text is used.
      string str = !this.m_ductPostOptFile.Flags["special zero"].ToString().Equals("2") && !a_format.DecimalSeparator ? "0" : this.m_ductPostOptFile.Flags["zero"].ToString();
      if (a_format.LeadingZeros)
      {
        // One place is kept for the sign when signs are output and width is at most 16: width 4
        // with sign gives "000".
        if (width <= 16 && a_format.SignOutput == eSignOutput.DP_SIGNOUTPUT_ON)
          --width;
        if (str.Length < width)
          str = str.PadLeft(Math.Min(width, a_format.Width), '0');
      }
      // A trailing point or comma gets a zero when decimal zero is on.
      if (!string.IsNullOrEmpty(str) && (str[str.Length - 1] == '.' || str[str.Length - 1] == ',') && a_format.DecimalZero == eDecimalZero.DP_DECIMALZERO_ON)
        str += "0";
      // Without a decimal separator both separator characters are stripped from the text.
      if (!a_format.DecimalSeparator)
      {
        str = str.Replace(".", "");
        str = str.Replace(",", "");
      }
      // In the same non-special, no-separator case the text is cut to the sign-adjusted width and
      // then to the format width.
      if (this.m_ductPostOptFile.Flags["special zero"].ToString() != "2" && !a_format.DecimalSeparator)
      {
        if (str.Length > width)
          str = str.Substring(0, Math.Max(width, 0));
        if (str.Length > a_format.Width)
          str = str.Substring(0, a_format.Width);
      }
      // An exponent part is added as a point if absent, "E-", and the decimal places padded to the
      // exponent digits, for example 3 places and exponent 2 give "E-03".
      if (a_format.Exponent > 0)
      {
        if (!str.Contains("."))
          str += ".";
        str += "E-";
        string decimalPlaces = a_isMetric ? a_format.Metric.DecimalPlaces.ToString() : a_format.Imperial.DecimalPlaces.ToString();
        str += decimalPlaces.PadLeft(a_format.Exponent, '0');
      }
      return str;
    }

    /// <summary>
    /// Creates a user parameter typed from the word, with its name passed through CorrectUserName.
    /// </summary>
    private domParameterBase CreateUserParameterByWord(
      domWord a_word,
      string a_name)
    {
      domParameterUser domParameterUser = this.CreateUserParameter(this.m_optFile.Parameters.CorrectUserName(a_name), this.GetWordValueType(a_word));
      foreach (domKey key in a_word.Keys)
      {
        // Units come from the first key of the word whose parameter has defined units; later keys
        // are not checked.
        if (key.Parameter != null && key.Parameter.Units != eNcbUnits.DP_NCBUNITS_UNDEFINED)
        {
          domParameterUser.Units = key.Parameter.Units;
          break;
        }
      }
      return domParameterUser;
    }

    /// <summary>
    /// Points each code group at the target parameter with the same name, which
    /// InitialiseGroupParamValues then reads.
    /// </summary>
    private void AssignCodeGroupsWithParameters()
    {
      foreach (domCodeGroup domCodeGroup in this.m_ductPostOptFile.CodeGroups.Values)
        domCodeGroup.Parameter = this.m_optFile.Parameters.ByName[domCodeGroup.Name];
    }

    /// <summary>
    /// The host command is switched off and the nested command becomes its first block, ahead of
    /// any existing blocks.
    /// </summary>
    private void InsertNestedCommand(
      domCommandBase a_nested,
      domCommandBase a_host,
      bool a_bAdvanced = true)
    {
      a_host.State = eCommandState.DP_COMMANDSTATE_OFF;
      domBlockNestedCommand blockNestedCommand = domFactory<domBlockListFactory>.Instance.CreateBlockNestedCommand(a_nested);
      blockNestedCommand.AdvancedMode = a_bAdvanced;
      a_host.Blocks.Insert(0, blockNestedCommand);
    }

    private void InsertParamItem(
      string a_paramId,
      domBlock a_targetBlock,
      int a_position,
      object a_value,
      bool a_hide)
    {
      // Missing parameter ids are skipped silently, so no item is inserted.
      if (!this.m_optFile.Parameters.ContainsKey(a_paramId))
        return;
      domBlockItemParameter a_item = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(this.m_optFile.Parameters[a_paramId], domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.CONSTANT, a_value));
      // Hidden items are never written to tape and act as dependent targets.
      if (a_hide)
      {
        a_item.OutputToTape = eOutputToTape.DP_OUTPUTTOTAPE_NEVER;
        a_item.Dependency = eDependency.DP_DEPENDENCY_TARGET;
      }
      a_targetBlock.Insert(a_position, a_item);
    }

    private void SetOutputToTapeSpindleMode(domBlockList a_blockList, eOutputToTape a_val)
    {
      // Nothing happens when no word is assigned to the spindle-on code.
      if (this.m_ductPostOptFile.Codes["spindle on cc"].Word == null)
        return;
      this.SetOutputToTapeForWord(a_blockList, a_val, this.m_ductPostOptFile.Codes["spindle on cc"].Word);
    }

    private void SetOutputToTapeSpindleSpeed(
      domBlockList a_blockList,
      eOutputToTape a_val)
    {
      // Nothing happens when no word is assigned to the spindle key.
      if (this.m_ductPostOptFile.Keys["spindle"].Word == null)
        return;
      this.SetOutputToTapeForWord(a_blockList, a_val, this.m_ductPostOptFile.Keys["spindle"].Word);
    }

    private void SetOutputToTapeForWord(
      domBlockList a_blockList,
      eOutputToTape a_val,
      domWord a_word)
    {
      // Permanent words keep their items' current tape output.
      if (this.GetFormatPropertyValue<bool>(a_word.MetricFormat.GetPermanent(a_word), a_word.ImperialFormat.GetPermanent(a_word), a_word.Name, "permanent"))
        return;
      this.SetOutputToTapeForced(a_blockList, a_word.Parameter, a_val);
    }

    private void SetOutputToTapeForced(
      domBlockList a_blockList,
      domParameterBase a_refParam,
      eOutputToTape a_val)
    {
      // Only parameter items for the given parameter whose value holder has no value are changed.
      foreach (IBlockItem obj in a_blockList.Items)
      {
        if (obj is domBlockItemParameter blockItemParameter && ((IReferring) obj).Reference == a_refParam && blockItemParameter.ValueHolder.Value == null)
          blockItemParameter.OutputToTape = a_val;
      }
    }

    /// <summary>
    /// Each read builds a new array of the twenty character flags, where index 0 holds "character
    /// 1".
    /// </summary>
    private object[] CharacterValues
    {
      get
      {
        return new object[20]
        {
                    this.m_ductPostOptFile.Flags["character 1"],
                    this.m_ductPostOptFile.Flags["character 2"],
                    this.m_ductPostOptFile.Flags["character 3"],
                    this.m_ductPostOptFile.Flags["character 4"],
                    this.m_ductPostOptFile.Flags["character 5"],
                    this.m_ductPostOptFile.Flags["character 6"],
                    this.m_ductPostOptFile.Flags["character 7"],
                    this.m_ductPostOptFile.Flags["character 8"],
                    this.m_ductPostOptFile.Flags["character 9"],
                    this.m_ductPostOptFile.Flags["character 10"],
                    this.m_ductPostOptFile.Flags["character 11"],
                    this.m_ductPostOptFile.Flags["character 12"],
                    this.m_ductPostOptFile.Flags["character 13"],
                    this.m_ductPostOptFile.Flags["character 14"],
                    this.m_ductPostOptFile.Flags["character 15"],
                    this.m_ductPostOptFile.Flags["character 16"],
                    this.m_ductPostOptFile.Flags["character 17"],
                    this.m_ductPostOptFile.Flags["character 18"],
                    this.m_ductPostOptFile.Flags["character 19"],
                    this.m_ductPostOptFile.Flags["character 20"]
        };
      }
    }

    private void RemoveItemByReference(domBlockList a_blockList, domParameterBase a_refParam)
    {
      // The items are copied first so removing them does not change the collection being looped
      // over.
      IBlockItem[] array = new IBlockItem[a_blockList.Items.Count];
      a_blockList.Items.CopyTo(array, 0);
      foreach (IBlockItem blockItem in array)
      {
        if (blockItem != null && ((IReferring) blockItem).Reference == a_refParam)
          blockItem.RemoveItselfFromParent();
      }
    }

    /// <summary>
    /// Picks the machine layout from which rotary keys exist and whether each spindle-rotation flag
    /// is set.
    /// </summary>
    private domKinematics CreateKinematics(bool a_bAzimuthIsNull, bool a_bElevationIsNull)
    {
      if (a_bAzimuthIsNull & a_bElevationIsNull)
        return domKinematics.Create3Axis();
      // A single rotary axis gives a four-axis head when its spindle-rotation flag is true,
      // otherwise a table.
      if (!a_bAzimuthIsNull & a_bElevationIsNull)
        return (bool) this.m_ductPostOptFile.Flags["spindle azimuth rotation"] ? domKinematics.Create4AxisHead() : domKinematics.Create4AxisTable();
      if (a_bAzimuthIsNull && !a_bElevationIsNull)
        return (bool) this.m_ductPostOptFile.Flags["spindle elevation rotation"] ? domKinematics.Create4AxisHead() : domKinematics.Create4AxisTable();
      if (!a_bAzimuthIsNull && !a_bElevationIsNull)
      {
        if ((bool) this.m_ductPostOptFile.Flags["spindle azimuth rotation"] && (bool) this.m_ductPostOptFile.Flags["spindle elevation rotation"])
          return domKinematics.Create5AxisHeadHead();
        // Both flags set give head-head, neither gives table-table, and a mix gives table-head.
        return !(bool) this.m_ductPostOptFile.Flags["spindle azimuth rotation"] && !(bool) this.m_ductPostOptFile.Flags["spindle elevation rotation"] ? domKinematics.Create5AxisTableTable() : domKinematics.Create5AxisTableHead();
      }
      return domKinematics.CreateDefault();
    }

    /// <summary>
    /// Advances the caller's enumerator past non-rotary axes and returns null when none remain.
    /// </summary>
    private domAxisRotary FindNextRotaryAxis(IEnumerator<IAxis> a_axisItr)
    {
      while (a_axisItr.MoveNext())
      {
        if (a_axisItr.Current.Type == eAxisType.DP_AXISTYPE_ROTARY)
          return a_axisItr.Current as domAxisRotary;
      }
      return null;
    }

    // a DuctPost axis key that has a word makes the machine rotate about that axis
    private void InitialiseKinematics()
    {
      domKey azimuth = this.m_ductPostOptFile.Keys["azimuth axis"];
      domKey elevation = this.m_ductPostOptFile.Keys["elevation axis"];
      // Unassigned keys leave the parameter null, which lowers the axis count chosen below.
      this.m_azimuthAxisParameter = azimuth.IsAssigned ? azimuth.Parameter : null;
      this.m_elevationAxisParameter = elevation.IsAssigned ? elevation.Parameter : null;
      this.m_optFile.Kinematics = this.CreateKinematics(this.m_azimuthAxisParameter == null, this.m_elevationAxisParameter == null);
      // One enumerator is shared, so the azimuth takes the first rotary axis and the elevation the
      // next one, or the first when there is no azimuth.
      IEnumerator<IAxis> axes = this.m_optFile.Kinematics.Axes.GetEnumerator();
      if (this.m_azimuthAxisParameter != null)
        this.m_azimuthAxis = this.FindNextRotaryAxis(axes);
      if (this.m_elevationAxisParameter != null)
        this.m_elevationAxis = this.FindNextRotaryAxis(axes);
    }

    private void InitialiseInfo()
    {
      // Only the file name is used in the description; the directory part is dropped.
      this.m_optFile.Info.Description = "Imported from the DuctPost option file " + System.IO.Path.GetFileName(this.m_ductPostOptFile.FileName);
    }
  }
}
