/*
 * Finishes converting a DuctPost option file into the target option file when the visitor reaches
 * its end. VisitOptfileEnd reads flags, codes, keys, words and blocks from m_ductPostOptFile, and
 * a few entries from the visited a_item, and writes into m_optFile in two ways: it sets parameter
 * and command properties directly, and it appends script text to m_optFile.Script and to the
 * per-command Start, Body and End builders held in m_cmdFunctions. Much of the work depends on
 * order: command blocks are cloned before items are removed from their source, and special-record
 * branches are inserted at index 0, so later insertions end up first. InitialiseParam queues
 * read-only parameters in m_paramFixInitInScript, and FixNotInitialisableParams writes that queue
 * to the script near the end. The SetUpdatedProperty overloads and CreateSpindleOnFunction are
 * small builders that format script lines for these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Veltelio.Postprocessor.Dom.CommonResources;
using Veltelio.Postprocessor.Dom.DuctPostImporter.Properties;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Utilities;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public partial class domDuctPostConverter: IDPOptfileVisitor, IExpressionVisitor
  {
    /// <summary>
    /// a_item is read only for the tool length offset, tool length, spindle on cw and coolant off
    /// entries; every other lookup goes through m_ductPostOptFile.
    /// </summary>
    public void VisitOptfileEnd( domDuctPostOptFile a_item )
    {
      // Only a flag value of exactly 3.0 installs the reset-linear-axes script, formatted with the
      // X, Y and Z parameter names, and makes PS read the six block extents. Any other value gets
      // a ResetLinearAxes stub that just returns true.
      if ( m_ductPostOptFile.Flags.GetValue<double>( "tool reset coordinates" ) == 3.0 )
      {
        m_optFile.Script.AppendUiText(
          Resources.ScriptResetLinearAxes,
          m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
          m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name,
          m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name );
        // These lines go into the PS response body, so the m_block script variables are assigned
        // each time that response runs, not when the file is converted.
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMaxX = GetParam(\"%p(Block Max X)%\", false);" );
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMaxY = GetParam(\"%p(Block Max Y)%\", false);" );
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMaxZ = GetParam(\"%p(Block Max Z)%\", false);" );
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMinX = GetParam(\"%p(Block Min X)%\", false);" );
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMinY = GetParam(\"%p(Block Min Y)%\", false);" );
        m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  m_blockMinZ = GetParam(\"%p(Block Min Z)%\", false);" );
      }
      else
      {
        m_optFile.Script.AppendUiText( "function ResetLinearAxes() {return true;}" );
      }

      // Cutter Compensation Mode starts as OFF, is not output first, and is applied at the first
      // command. If the parameter is read-only, InitialiseParam defers this to the script.
      InitialiseParam(
        m_optFile.Parameters.ByName[ "Cutter Compensation Mode" ], "OFF", false, eInitialisationType.FirstCommand );

      // G3 starts at 54 only when three things hold: the from code uses G3, its value is 54, and
      // the kinematics is one of the three listed MTD types. Otherwise the G3 initial value is
      // left unchanged.
      if ( m_ductPostOptFile.Codes[ "from" ].ParameterName.Equals( "G3" ) )
      {
        if ( m_optFile.Kinematics.MtdType == eMtdType.MtdStdTableTable
             || m_optFile.Kinematics.MtdType == eMtdType.MtdStdHeadHead
             || m_optFile.Kinematics.MtdType == eMtdType.MtdCenHeadHeadTable )
        {
          if ( m_ductPostOptFile.Codes[ "from" ].Value.ToString().Equals( "54" ) )
          {
            m_optFile.Parameters.ByName[ "G3" ].ParameterValue.InitialValue = 54;
          }
        }
      }

      // When compensation off is G2 with value 40, G2 starts at 0 and is flagged not to output
      // first.
      if ( m_ductPostOptFile.Codes[ "compensation off" ].ParameterName.Equals( "G2" )
           && m_ductPostOptFile.Codes[ "compensation off" ].Value.ToString().Equals( "40" ) )
      {
        m_optFile.Parameters.ByName[ "G2" ].ParameterValue.InitialValue = 0;
        m_optFile.Parameters.ByName[ "G2" ].ParameterValue.FirstOutput = false;
      }

      // G2 always stops being a system word. G3 stops being one too, unless the xy plane code is
      // mapped to it.
      m_ductPostOptFile.Words[ "G2" ].IsSystem = false;
      if ( m_ductPostOptFile.Codes[ "xy plane" ].ParameterName != "G3" )
      {
        m_ductPostOptFile.Words[ "G3" ].IsSystem = false;
      }

      // These are handles to the commands edited below, fetched once by id. messageCommand is
      // assigned from ST before its first use.
      domCommandBase toolpathEnd = m_optFile.Commands[ "TE" ];
      domCommandBase cycleStart = m_optFile.Commands[ "SY" ];
      domCommandBase programStart = m_optFile.Commands[ "PS" ];
      domCommandBase loadTool = m_optFile.Commands[ "LT" ];
      domCommandBase loadToolFirst = m_optFile.Commands[ "LF" ];
      domCommandBase toolpathHeader = m_optFile.Commands[ "TPH" ];
      domCommandBase linearMove = m_optFile.Commands[ "LM" ];
      domCommandBase rapidMove = m_optFile.Commands[ "RM" ];
      domCommandBase firstMove = m_optFile.Commands[ "BR" ];
      domCommandBase programEnd = m_optFile.Commands[ "PE" ];
      domCommandBase messageCommand = null;
      domBranchedBlockData branchedBlockCommandCodes;
      StringBuilder linearMoveBuilder, endTLO;
      string managedCoolantName, managedSpindleName;
      domParameterValueGroup spindleMode;
      double spindleOutput0, spindleOutput1, spindleOutput2, spindleOutput3, coolantOutput0, coolantOutput1;
      int resSpindle, resCoolant;
      bool forceM1Check, spindleCoolantOutputIsM1;

      // The skip-zero-moves script goes into both the RM and LM bodies before any other body lines
      // this method adds. For RM it is discarded again if the workplane angles branch clears that
      // body.
      foreach ( string commandId in new string[] { "RM", "LM" } )
      {
         m_cmdFunctions.Get( commandId ).Body.AppendLine( Resources.ScriptSkipZeroMoves );
      }

      // RM's End clears the spindle speed updated flag only when its Start set bHideSpindle, so a
      // speed that was already updated keeps its state. The WSE End line sets
      // m_bAfterWorkplaneSegment, which the Start check reads.
      if ( m_bHideSpindleOnMoveRapid )
      {
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "  var bHideSpindle = false;" );
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "  if (GetParam(\"%p(Spindle Speed)%\") != 0 && m_bAfterWorkplaneSegment) {" );
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "    if (!IsUpdated(\"%p(Spindle Speed)%\")) {" );
        //if the spindle speed has not been output for this toolpath yet,
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "      SetUpdatedProperty(\"%p(Spindle Speed)%\", true);" );
        //spindle is not updated, and therefore will not be output.
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "      bHideSpindle = true;" );
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "    }" );
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "  }" );
        m_cmdFunctions.Get( "RM" ).Start.AppendLine( "  var sRes = \"\";" );
        //uninitialised response problem from 4.8.3
        m_cmdFunctions.Get( "RM" ).End.AppendLine( "  if (bHideSpindle) {" );
        m_cmdFunctions.Get( "RM" ).End.AppendLine( "    SetUpdatedProperty(\"%p(Spindle Speed)%\", false);" );
        m_cmdFunctions.Get( "RM" ).End.AppendLine( "  }" );
        m_cmdFunctions.Get( "WSE" ).End.AppendLine( "  m_bAfterWorkplaneSegment = true;" );
      }

      // When LF has no blocks of its own, InsertNestedCommand is called with LT and LF. LF's state
      // is then set to None.
      if ( loadToolFirst.Blocks.IsEmpty )
      {
        InsertNestedCommand( loadTool, loadToolFirst, false );
        loadToolFirst.State = eCommandState.None;
      }


      // Messages are enabled only when the message output flag is true and msg is in the word
      // order. In every other case ST is set to NoOutput.
      messageCommand = m_optFile.Commands[ "ST" ];
      if ( (bool)m_ductPostOptFile.Flags[ "message output" ] && m_ductPostOptFile.WordOrder.Contains( "msg" ) )
      {
        //Set to output. Even if the ED information doesn't include a word to output,
        //we must add a comment anyway.
        messageCommand.State = eCommandState.None;
        // If ST has no blocks, one block is built from the N parameter, a comment opener, the ST
        // parameter and a comment closer. This gives an enabled message command something to emit.
        if ( messageCommand.Blocks.Count == 0 )    //DPT-3086
        {
          domBlock outputMsg = domFactory<domBlockListFactory>.Instance.CreateBlock();
          outputMsg.Add( domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter( m_optFile.Parameters[ "N" ] ) );
          outputMsg.Add( domFactory<domBlockListFactory>.Instance.CreateBlockItemCommentStart() );
          outputMsg.Add( domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter( m_optFile.Parameters[ "ST" ] ) );
          outputMsg.Add( domFactory<domBlockListFactory>.Instance.CreateBlockItemCommentEnd() );
          messageCommand.Blocks.Add( outputMsg );
        }
      }
      else
      {
        messageCommand.State = eCommandState.NoOutput;
      }

      // A PostprocessorFunction script is generated when PP functions have been collected or an
      // argument parameter exists. PP is switched on and its Advanced property names that
      // function.
      if ( m_ppFunList.Count > 0 || m_optFile.Parameters.ByName.ContainsKey( "argument" ) )
      {
        m_optFile.Commands[ "PP" ].State = eCommandState.None;
        m_optFile.Commands[ "PP" ].Advanced = "PostprocessorFunction";

        StringBuilder ppFunction = new StringBuilder();
        ppFunction.AppendLine( "function PostprocessorFunction() {" );
        // The generated function splits PPfun on whitespace. arr[0] selects the case, and arr[1],
        // when present, becomes the argument. For example, PPfun "ABC 5" sets argument to "5" and
        // dispatches on "ABC"; plain "ABC" sets argument to 0.
        ppFunction.AppendLine( "  var ppfun = GetParam(\"%p(PPfun)%\");" );
        ppFunction.AppendLine( "  var arr = ppfun.split(/\\s/);" );
        ppFunction.AppendLine();
        if ( m_optFile.Parameters.ByName.ContainsKey( "argument" ) )
        {
          ppFunction.AppendLine( "  if(arr.length >= 2) {" );
          ppFunction.AppendLine( "    SetParam(\"%p(argument)%\", arr[1]);" );
          ppFunction.AppendLine( "  } else {" );
          ppFunction.AppendLine( "    SetParam(\"%p(argument)%\", 0);" );
          ppFunction.AppendLine( "  }" );
        }

        if ( m_ppFunList.Count > 0 )
        {
          ppFunction.AppendLine( "  switch(arr[0]) {" );
          foreach ( domCommandBase item in m_ppFunList )
          {
            // Each case label is the command name with its first six characters removed; for
            // example, a name "abcdefTOOL" gives the label "TOOL". Remove(0, 6) throws for a name
            // shorter than six characters, so every collected name must be at least that long.
            ppFunction.AppendLine( "    case \"" + item.Name.Remove( 0, 6 ) + "\": {" );
            ppFunction.AppendLine( "      return StandardResponse(\"%b(" + item.Name + ")%\");" );
            ppFunction.AppendLine( "    }" );
          }

          ppFunction.AppendLine( "  }" );
          ppFunction.AppendLine();
        }

        // With no matching case, or no cases at all, the function returns an empty string.
        ppFunction.AppendLine( "  return \"\";" );
        ppFunction.AppendLine( "}" );

        m_optFile.Script.AppendUiText(ppFunction.ToString());
      }

      // If the block number word exists and is not permanent, N is made static and never sent to
      // tape, and TrimLeadingSpaces is switched on. A null word leaves N as it is.
      if ( ( m_ductPostOptFile.Keys[ "blocknumber" ].Word != null )
           && !m_ductPostOptFile.Keys[ "blocknumber" ].Word.Format.IsPermanent )
      {
        m_optFile.Parameters[ "N" ].Format.Dependency = eDependency.Static;
        m_optFile.Parameters[ "N" ].Format.OutputToTape = eOutputToTape.No;
        m_optFile.General.TrimLeadingSpaces = true;
      }

      // JC and IC receive clones of KC's blocks before anything is removed. Then IC loses the key
      // i parameter, JC loses key j and KC loses key k, so the clones are made before KC's k item
      // is gone.
      m_optFile.Commands[ "JC" ].Blocks = m_optFile.Commands[ "KC" ].Blocks.Clone() as domBlockList;
      m_optFile.Commands[ "JC" ].State = eCommandState.None;
      m_optFile.Commands[ "IC" ].Blocks = m_optFile.Commands[ "KC" ].Blocks.Clone() as domBlockList;
      m_optFile.Commands[ "IC" ].State = eCommandState.None;
      RemoveItemByReference( m_optFile.Commands[ "IC" ].Blocks, m_ductPostOptFile.Keys[ "key i" ].CorrespondingParameter );
      RemoveItemByReference( m_optFile.Commands[ "JC" ].Blocks, m_ductPostOptFile.Keys[ "key j" ].CorrespondingParameter );
      RemoveItemByReference( m_optFile.Commands[ "KC" ].Blocks, m_ductPostOptFile.Keys[ "key k" ].CorrespondingParameter );

      // When the fourth circle output value is 1, I, J and K become incremental and both their
      // metric and imperial scale factors are negated. For example, a scale factor of 1.0 becomes
      // -1.0.
      if ( ( (double[])m_ductPostOptFile.Flags[ "circle output" ] )[ 3 ] == 1 )
      {
        m_optFile.Parameters[ "I" ].Incremental = eIncrementality.Incremental;
        m_optFile.Parameters[ "I" ].Format.Metric.ScaleFactor = m_optFile.Parameters[ "I" ].Format.Metric.ScaleFactor * -1;
        m_optFile.Parameters[ "I" ].Format.Imperial.ScaleFactor = m_optFile.Parameters[ "I" ].Format.Imperial.ScaleFactor * -1;
        m_optFile.Parameters[ "J" ].Incremental = eIncrementality.Incremental;
        m_optFile.Parameters[ "J" ].Format.Metric.ScaleFactor = m_optFile.Parameters[ "J" ].Format.Metric.ScaleFactor * -1;
        m_optFile.Parameters[ "J" ].Format.Imperial.ScaleFactor = m_optFile.Parameters[ "J" ].Format.Imperial.ScaleFactor * -1;
        m_optFile.Parameters[ "K" ].Incremental = eIncrementality.Incremental;
        m_optFile.Parameters[ "K" ].Format.Metric.ScaleFactor = m_optFile.Parameters[ "K" ].Format.Metric.ScaleFactor * -1;
        m_optFile.Parameters[ "K" ].Format.Imperial.ScaleFactor = m_optFile.Parameters[ "K" ].Format.Imperial.ScaleFactor * -1;
      }

      // The special record block is read as branches keyed by special record code. Each branch
      // that is present is appended to one command or inserted at its front. Because the inserts
      // go at index 0, the final order is reversed: SY ends up with 21, 23, 24, 33, 34 and 70, in
      // that order, ahead of its own blocks, and TPH with 10, 39, 40 and 42.
      branchedBlockCommandCodes = ReadBranchedBlock( "specialrecordcode", m_ductPostOptFile.Blocks[ "special record" ] );
      if ( branchedBlockCommandCodes.Branches.ContainsKey( "99" ) )
      {
        // Branch 99 is appended to TE, and only this branch also sets its command's state to None.
        // The other branches leave command states as they are.
        toolpathEnd.Blocks.AddRange( branchedBlockCommandCodes.Branches[ "99" ] );
        toolpathEnd.State = eCommandState.None;
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "70" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "70" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "60" ) )
      {
        programStart.Blocks.AddRange( branchedBlockCommandCodes.Branches[ "60" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "42" ) )
      {
        toolpathHeader.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "42" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "40" ) )
      {
        toolpathHeader.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "40" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "39" ) )
      {
        toolpathHeader.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "39" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "34" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "34" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "33" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "33" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "24" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "24" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "23" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "23" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "21" ) )
      {
        cycleStart.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "21" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "10" ) )
      {
        toolpathHeader.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "10" ] );
      }

      if ( branchedBlockCommandCodes.Branches.ContainsKey( "1" ) )
      {
        // Branch 1 is inserted at the front of both LT and LF, from the same branch collection.
        loadTool.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "1" ] );
        loadToolFirst.Blocks.InsertRange( 0, branchedBlockCommandCodes.Branches[ "1" ] );
      }

      // HandleCycleStart runs after the branch insertions, so SY already has the special record
      // blocks in front when it is handled.
      HandleCycleStart();

      //work plane angles
      if ( m_ductPostOptFile.Flags[ "workplane angles" ].ToString() != "none" )
      {
        //Fix 67
        rapidMove.Blocks.Clear();
        // With workplane angles in use, RM's blocks are cleared and InsertNestedCommand is called
        // with LM and RM. RM's body is then rebuilt to set only Motion Mode LIN and the maximum
        // rapid feedrate, which drops the skip-zero-moves text added to RM earlier.
        InsertNestedCommand( linearMove, rapidMove, true );
        m_cmdFunctions.Get( "RM" ).Body.Clear();
        //clear the response function so there is no possibility of a correction move.
        m_cmdFunctions.Get( "RM" ).Body.AppendLine( "  SetParam(\"%p(Motion Mode)%\", \"LIN\");" );
        m_cmdFunctions.Get( "RM" ).Body.AppendLine( "  SetParam(\"%p(Feed Rate)%\", optfile.General.FeedrateMaxRapid);" );
      }

      // linearMoveBuilder is LM's body builder, so lines appended through it land in the LM
      // response after the skip-zero-moves text.
      linearMoveBuilder = m_cmdFunctions.Get( "LM" ).Body;

      // The boolean flag chooses between Retract and None as the angular limit action.
      if ( (bool)m_ductPostOptFile.Flags[ "retract at angular limit" ] )
      {
        m_optFile.RetractReconfigure.AngularLimitAction = eAngularLimitAction.Retract;
      }
      else
      {
        m_optFile.RetractReconfigure.AngularLimitAction = eAngularLimitAction.None;
      }
      
      // Withdrawal distance is copied from the flag, and MinRotation is the inverse of full rewind
      // at limit. The other retract settings are fixed: a rotations limit of 9999, a specific
      // retract feedrate equal to the maximum rapid feedrate, and a plunge distance of 40.
      m_optFile.RetractReconfigure.WithdrawalDistance = (double)m_ductPostOptFile.Flags[ "withdrawal amount" ];
      m_optFile.RetractReconfigure.MinRotation = !m_ductPostOptFile.Flags.GetValue<bool>( "full rewind at limit" );
      m_optFile.RetractReconfigure.RotationsLimit = 9999;
      m_optFile.RetractReconfigure.UseSpecificRetractFeedrate = true;
      m_optFile.RetractReconfigure.RetractFeedrateSpecific = m_optFile.General.FeedrateMaxRapid;
      m_optFile.RetractReconfigure.PlungeDistance = 40;

      //see bug 333. If the withdrawal is zero, and the mode is restore, then we by default first approach by feedrate.
      //the easy workaround is to set the feedrate to its previous value.
      
      //The second case, when the mode is none, is even simpler. We just need to write a special script function
      //and call this function instead.

      if ( m_optFile.Kinematics.MtdType != eMtdType.MtdStdTableTable )
      {
        // This only applies to kinematics other than table-table. Zero withdrawal with any style
        // except none makes LM restore the feedrate parameter's previous value while
        // m_reconfiguring is set. Style none, at any withdrawal, installs MoveRetractReconfigure
        // and returns its result from LM during reconfiguration. A nonzero withdrawal with any
        // other style adds nothing.
        if ( m_optFile.RetractReconfigure.WithdrawalDistance == 0
             && m_ductPostOptFile.Flags.GetValue<string>( "retract and reconfigure style" ) != "none" )
        {
          linearMoveBuilder.AppendLine( "  if(m_reconfiguring) {" );
          linearMoveBuilder.AppendLine( string.Format(
            "  SetParam(\"%p({0})%\", GetParamPrevValue(\"%p({0})%\"));", m_ductPostOptFile.Keys[ "feedrate" ].CorrespondingParameter.Name ) );
          linearMoveBuilder.AppendLine( "}" );
        }
        else if ( m_ductPostOptFile.Flags.GetValue<string>( "retract and reconfigure style" ).Equals( "none" ) )
        {

          m_optFile.Script.AppendUiText(
            string.Format( Resources.MoveRetractReconfigure,
                           m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
                           m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name,
                           m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name,
                           m_ductPostOptFile.Keys[ "feedrate" ].CorrespondingParameter.Name )
            );
          linearMoveBuilder.AppendLine( "  if(m_reconfiguring) {" );
          linearMoveBuilder.AppendLine( "    return MoveRetractReconfigure();" );
          linearMoveBuilder.AppendLine( "  }" );
        }
      }

      // A split move flag above 0 installs SplitMove as RM's response, and only a value of exactly
      // 2 adds LM as well. For example, 1 or 3 gives RM only, while 2 gives both.
      if ( (double)m_ductPostOptFile.Flags[ "split move" ] > 0 )
      {
        m_optFile.Script.AppendUiText(
          string.Format( Resources.ScriptSplitMove,
                         m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
                         m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name,
                         m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name )
           );
        AssignCommandResponseFunction( "RM", "SplitMove()" );
        if ( (double)m_ductPostOptFile.Flags[ "split move" ] == 2 )
        {
          AssignCommandResponseFunction( "LM", "SplitMove()" );
        }
      }

      //Fix DPT-865
      endTLO = m_cmdFunctions.Get( "LF" ).End;
      // LF's End clears the updated property of the X, Y and Z coordinate parameters.
      endTLO.AppendLine( string.Format( "  SetUpdatedProperty(\"%p({0})%\", false);",
                                       m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name ) );
      endTLO.AppendLine( string.Format( "  SetUpdatedProperty(\"%p({0})%\", false);",
                                        m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name ) );
      endTLO.AppendLine( string.Format( "  SetUpdatedProperty(\"%p({0})%\", false);",
                                        m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name ) );
      // When tool reset coordinate is 3, the tool length offset updating lines are left out here.
      // In that case they are passed to FirstMoveXY_Z in the switch below instead.
      if ( (double)m_ductPostOptFile.Flags[ "tool reset coordinate" ] != 3.0 )
      {
        AppendTLOUpdating( endTLO );
      }

      // The finished LF End text is copied onto LT's End, so both end with the same lines. Append
      // copies the string, so later changes to LF's End do not reach LT.
      string converted = endTLO.ToString();
      endTLO = m_cmdFunctions.Get( "LT" ).End;
      endTLO.Append( converted );

      // With TLO output on and an offset word present, move rapid is scanned for a tool length
      // offset code that always goes to tape. If none is found, CheckOnUpdateTL is installed with
      // the offset and tool length parameter names; in every other case it becomes an empty stub.
      if ( (bool)m_ductPostOptFile.Flags[ "tlo output" ] && a_item.Codes[ "tool length offset" ].Word != null )
      {
        bool blockExists = false;
        foreach ( IBlockElement element in m_ductPostOptFile.Blocks[ "move rapid" ].Elements )
        {
          foreach ( domDuctPostBlockItem item in element.Items )
          {
            if ( item is domDuctPostBlockItemCode && ( item as domDuctPostBlockItemCode ).Code.Name.Equals( "tool length offset" )
                 && item.OutputToTape == eOutputToTape.Always )

            {
              blockExists = true;
            }
          }
        }

        if ( blockExists == false )
        {
          m_optFile.Script.AppendUiText( Resources.ScriptCheckOnUpdateTL,
            a_item.Codes[ "tool length offset" ].Word.Parameter.Name,
            a_item.Keys[ "tool length" ].CorrespondingParameter.Name );
        }
        else
        {
          m_optFile.Script.AppendUiText( "function CheckOnUpdateTL() {}" );
        }
      }
      else
      {
        m_optFile.Script.AppendUiText( "function CheckOnUpdateTL() {}" );
      }

      ConvertModalWordsClearing();

      //Spindle mode
      managedSpindleName = "M1";

      // Both managed names default to M1. Each is replaced by the spindle on cw or coolant off
      // word name when that word exists. The names are later spliced into script calls such as
      // SetSpindleModeTo{name}.
      managedCoolantName = "M1";

      if ( a_item.Codes[ "spindle on cw" ].Word != null )
      {
        managedSpindleName = a_item.Codes[ "spindle on cw" ].Word.Name;
      }

      if ( a_item.Codes[ "coolant off" ].Word != null )
      {
        managedCoolantName = a_item.Codes[ "coolant off" ].Word.Name;
      }

      // M1 mode starts at 1, and m_m1_value takes the spindle on cw value, or 3 when that value is
      // null. Both arrays hold "-1", the spindle value and the coolant off value, which is 9 when
      // null; for example, values 3 and 9 give ["-1", "3", "9"].
      m_optFile.Script.AppendUiText( "var m_m1_mode = 1;" + Environment.NewLine );
      string spindleOnVal = "3", coolantOffVal = "9";
      if ( a_item.Codes[ "spindle on cw" ].Value != null )
      {
        spindleOnVal = a_item.Codes[ "spindle on cw" ].Value.ToString();
      }

      m_optFile.Script.AppendUiText( "var m_m1_value = {0};" + Environment.NewLine, spindleOnVal );

      if ( a_item.Codes[ "coolant off" ].Value != null )
      {
        coolantOffVal = a_item.Codes[ "coolant off" ].Value.ToString();
      }

      m_optFile.Script.AppendUiText(
        "var m_arr_m1_defaults    = [\"-1\", \"{0}\", \"{1}\"];", spindleOnVal, coolantOffVal );
      m_optFile.Script.AppendUiText(
        "var m_arr_m1_last_value  = [\"-1\", \"{0}\", \"{1}\"];", spindleOnVal, coolantOffVal );

      // The resolver script follows these variable declarations. Spindle Mode gains a NULL state
      // if it lacks one, because the PS body sets Spindle Mode to NULL at start, along with
      // coolant OFF and spindle speed 0.
      m_optFile.Script.AppendUiText( Resources.SpindleAndCoolantResolver );
      spindleMode = m_optFile.Parameters.ByName[ "Spindle Mode" ].ParameterValue as domParameterValueGroup;

      if ( !spindleMode.States.ContainsKey( "NULL" ) )
      {
        spindleMode.States.Add( domFactory<domParameterFactory>.Instance.CreateGroupState( "NULL" ) );
      }

      m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  SetParam(\"%p(Spindle Mode)%\", \"NULL\", 1);" );
      m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  SetParam(\"%p(Coolant Mode)%\", \"OFF\", 1);" );
      m_cmdFunctions.Get( "PS" ).Body.AppendLine( "  SetParam(\"%p(Spindle Speed)%\", 0, 1);" );
      //DPT-764. Always initialise spindle speed to 0 in post.
      if ( m_ductPostOptFile.Codes[ "clamp off" ].ParameterName != string.Empty )
      {
        // When clamp off is mapped to a parameter name, PE's body clears that parameter's updated
        // property.
        m_cmdFunctions.Get( "PE" ).Body.AppendLine(
          string.Format( "  SetUpdatedProperty(\"%p({0})%\", false);", m_ductPostOptFile.Codes[ "clamp off" ].ParameterName ) );
      }

      // The spindle output flag array must hold at least four values and the coolant output array
      // at least two. The values are written as they are into the m_spindleOutput and
      // m_coolantOutput script arrays.
      spindleOutput0 = m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 0 ];
      spindleOutput1 = m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 1 ];
      spindleOutput2 = m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 2 ];
      spindleOutput3 = m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 3 ];

      //output spindle runtime variables.
      m_optFile.Script.AppendUiText( "var m_spindleOutput = [{0}, {1}, {2}, {3}];" + Environment.NewLine,
                                     spindleOutput0, spindleOutput1, spindleOutput2, spindleOutput3 );

      coolantOutput0 = m_ductPostOptFile.Flags.GetValue<double[]>( "coolant output" )[ 0 ];
      coolantOutput1 = m_ductPostOptFile.Flags.GetValue<double[]>( "coolant output" )[ 1 ];
      m_optFile.Script.AppendUiText( "var m_coolantOutput = [{0}, {1}];" + Environment.NewLine, coolantOutput0, coolantOutput1 );

      // Each call writes a mode-checking script function and returns an int. Below, only whether
      // that int is above 0 matters: it selects the real SetXToM1IgnoreDefault function rather
      // than a stub that returns true.
      resSpindle = WriteToScriptCheckingM1ValueFunction( "Spindle Mode", "IsSpindleModeValue" );
      resCoolant = WriteToScriptCheckingM1ValueFunction( "Coolant Mode", "IsCoolantModeValue" );

      // forceM1Check needs all five conditions: tool reset coordinate 3, both results above 0,
      // spindle output[0] equal to 2, and spindle output[2] equal to 0. It later selects a BR
      // branch and adds the M1 reset line for case 3.
      forceM1Check = (double)m_ductPostOptFile.Flags[ "tool reset coordinate" ] == 3.0 && resCoolant > 0 &&
                     resSpindle > 0 && spindleOutput0 == 2.0 && spindleOutput2 == 0.0;

      if ( resSpindle > 0 )
      {
        WriteSetToM1IgnoreDefaultsFunction( m_ductPostOptFile.CodeGroups[ "Spindle Mode" ], "CW" );
      }
      else
      {
        m_optFile.Script.AppendUiText( "function SetSpindleModeToM1IgnoreDefault(){return true;}" + Environment.NewLine );
      }

      if ( resCoolant > 0 )
      {
        WriteSetToM1IgnoreDefaultsFunction( m_ductPostOptFile.CodeGroups[ "Coolant Mode" ], "OFF" );
      }
      else
      {
        m_optFile.Script.AppendUiText( "function SetCoolantModeToM1IgnoreDefault(){return true;}" + Environment.NewLine );
      }

      // This is true only when all four spindle output values are exactly 1.0. It controls the
      // script guard in BR, the WSS check and the full AuxCheckOnSetM1Value body.
      spindleCoolantOutputIsM1 = ( spindleOutput0 == 1.0 && spindleOutput1 == 1.0 && spindleOutput2 == 1.0 && spindleOutput3 == 1.0 );

      // If spindle on cw uses the M1 word and that word has a parameter, the parameter starts at
      // the spindle on cw value at the beginning of the file, with no first output.
      if ( m_ductPostOptFile.Codes[ "spindle on cw" ].Word != null
           && m_ductPostOptFile.Codes[ "spindle on cw" ].Word.Parameter != null
           && m_ductPostOptFile.Codes[ "spindle on cw" ].Word.Name == "M1" )
      {
        string spindleCwOnParamName = m_ductPostOptFile.Codes[ "spindle on cw" ].Word.Parameter.Name;
        InitialiseParam(
          m_optFile.Parameters.ByName[ spindleCwOnParamName ],
          m_ductPostOptFile.Codes[ "spindle on cw" ].Value,
          false,
          eInitialisationType.BeginFile );
      }

      // In every LT response, if the script is in spindle M1 mode and M1 is not yet updated, M1 is
      // marked updated for the body and unmarked in End. An M1 that was already updated keeps its
      // state.
      m_cmdFunctions.Get( "LT" ).Body.AppendLine( "  var bUpdateM1 = (m_m1_mode == M1_SPINDLE_MODE) && (!IsUpdated(\"%p(M1)%\"));" );
      m_cmdFunctions.Get( "LT" ).Body.AppendLine( "  if (bUpdateM1){SetUpdatedProperty(\"%p(M1)%\", true);}" );
      m_cmdFunctions.Get( "LT" ).End.AppendLine( "  if (bUpdateM1){SetUpdatedProperty(\"%p(M1)%\", false);}" );

      // The go home preamble command gets ClearM1Spindle as its Advanced value.
      m_optFile.Commands.ByName[ "go home preamble" ].Advanced = "ClearM1Spindle";

      // BR's M1 setup runs when all spindle outputs are 1 or spindle output[0] is 2. Otherwise,
      // only output[0] equal to 1 with output[2] equal to 2 adds IgnoreDefault calls.
      if ( spindleCoolantOutputIsM1 || spindleOutput0 == 2.0 )
      {
        // m_m1_state is set to spindle-and-coolant for tool reset coordinate 0 or 2, or when
        // output[0] is 2 and output[2] is 1.
        if ( (double)m_ductPostOptFile.Flags[ "tool reset coordinate" ] == 0
             || (double)m_ductPostOptFile.Flags[ "tool reset coordinate" ] == 2
             || ( spindleOutput0 == 2.0 && spindleOutput2 == 1 ) )
        {
          m_cmdFunctions.Get( "BR" ).Body.AppendLine( "m_m1_state = M1_STATE_SPINDLE_COOLANT;" );
        }

        // This case is reached only when all four outputs are 1, because output[0] equal to 1
        // enters the outer branch only through spindleCoolantOutputIsM1. With a spindle word of
        // M1, BR tries the coolant IgnoreDefault first and falls back to SetSpindleModeToM1.
        if ( spindleOutput0 == 1.0 && spindleOutput2 == 1.0 && resSpindle > 0 && resCoolant > 0 )
        {
          if ( managedSpindleName == "M1" )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  if(SetCoolantModeToM1IgnoreDefault()){" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "    SetSpindleModeToM1IgnoreDefault();" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  } else {" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "    SetSpindleModeToM1();" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  }" );
          }
          else
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetSpindleModeTo{0}();", managedSpindleName ) );
          }
        }
        else if ( forceM1Check )
        {
          // With coolant on M1, BR sets both modes toward M1, writes m_m1_value into M1 and marks
          // M1 updated. With another coolant word, both modes are set by name, and that word's
          // parameter is marked updated if it exists.
          if ( managedCoolantName == "M1" )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetCoolantModeToM1();" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetSpindleModeToM1IgnoreDefault();" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetParam(\"%p(M1)%\", m_m1_value);" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetUpdatedProperty(\"%p(M1)%\", true);" );
          }
          else
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetCoolantModeTo{0}();", managedCoolantName ) );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetSpindleModeTo{0}();", managedSpindleName ) );
            
            if ( m_optFile.Parameters.ContainsName( managedCoolantName ) )
            {
              m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetUpdatedProperty(\"%p({0})%\", true);", managedCoolantName ) );
            }
          }
        }
        else
        {
          // Here each mode is set through its managed name only if its check result is above 0.
          if ( resCoolant > 0 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetCoolantModeTo{0}();", managedCoolantName ) );
          }

          if ( resSpindle > 0 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetSpindleModeTo{0}();", managedSpindleName ) );
          }
        }

        // Operator precedence makes this (resCoolant > 0 && resSpindle > 0) || spindleOutput2 ==
        // 1.0. When all outputs are 1, the reset is wrapped in a script condition that fires in
        // three cases: either mode differs from its default, BR is being called for the first
        // time, or spindle M1 has not changed.
        if ( resCoolant > 0 && resSpindle > 0 || spindleOutput2 == 1.0 )
        {
          if ( spindleCoolantOutputIsM1 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine(
              "  if(m_arr_m1_defaults[M1_SPINDLE_MODE] != m_arr_m1_last_value[M1_SPINDLE_MODE] ||" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine(
              "  m_arr_m1_defaults[M1_COOLANT_MODE] != m_arr_m1_last_value[M1_COOLANT_MODE] ||" );
            m_cmdFunctions.Get( "BR" ).Body.AppendLine(
              "  m_b_first_move_never_call || !m_arr_m1_changed[M1_SPINDLE_MODE]) {" );
          }

          // The managed spindle word's updated flag is cleared unless forceM1Check is set, spindle
          // output[2] is 0, or no parameter has that name.
          if ( !forceM1Check && spindleOutput2 != 0.0 && m_optFile.Parameters.ContainsName( managedSpindleName ) )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( string.Format( "  SetUpdatedProperty(\"%p({0})%\", false);", managedSpindleName ) );
          }

          if ( spindleCoolantOutputIsM1 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  }" );
          }

          // Clearing this flag makes the first-call part of the condition above hold only for the
          // first BR response.
          m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  m_b_first_move_never_call = false;" );
        }
      }
      else
      {
        // Each IgnoreDefault call here is gated by its own check result.
        if ( spindleOutput0 == 1.0 && spindleOutput2 == 2 )
        {
          if ( resCoolant > 0 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetCoolantModeToM1IgnoreDefault();" );
          }

          if ( resSpindle > 0 )
          {
            m_cmdFunctions.Get( "BR" ).Body.AppendLine( "  SetSpindleModeToM1IgnoreDefault();" );
          }
        }
      }

      // With all outputs 1, the generated AuxCheckOnSetM1Value returns false only when a
      // spindle-mode value equals both its last and default values while coolant's last value
      // differs from its default. For example, value "5" with last "5" and default "5", and
      // coolant last "7" against default "8", gives false; every other call returns true.
      if ( spindleCoolantOutputIsM1 )
      {
        m_optFile.Script.AppendUiText(
          "function AuxCheckOnSetM1Value(a_value, a_mode)" +
          Environment.NewLine + "{" );
        m_optFile.Script.AppendUiText(
          "  if(a_mode == M1_SPINDLE_MODE){" );
        m_optFile.Script.AppendUiText(
          "    if(m_arr_m1_last_value[a_mode] == a_value &&" );
        m_optFile.Script.AppendUiText(
          "      m_arr_m1_defaults[a_mode] == a_value &&" );
        m_optFile.Script.AppendUiText(
          "      m_arr_m1_last_value[M1_COOLANT_MODE] != m_arr_m1_defaults[M1_COOLANT_MODE]){" );
        m_optFile.Script.AppendUiText(
          "      return false;" + Environment.NewLine + "    }" + Environment.NewLine + "  }" );
        m_optFile.Script.AppendUiText( "  return true;" + Environment.NewLine + "}" );
      }
      else
      {
        m_optFile.Script.AppendUiText(
          "function AuxCheckOnSetM1Value(a_value, a_mode)" + Environment.NewLine + "{return true;}" +
          Environment.NewLine );
      }

      // OF returns an empty string when m_spindleStopped is already set, and sets it otherwise.
      // SwitchOnSpindle clears it again, so repeated OF responses with no SwitchOnSpindle call
      // between them pass this guard only once.
      m_cmdFunctions.Get( "OF" ).Body.AppendLine( "  m_spindleOutput = false;" );
      m_cmdFunctions.Get( "OF" ).Body.AppendLine( "  if(m_spindleStopped) {" );
      m_cmdFunctions.Get( "OF" ).Body.AppendLine( "    return \"\";" );
      m_cmdFunctions.Get( "OF" ).Body.AppendLine( "  }" );
      m_cmdFunctions.Get( "OF" ).Body.AppendLine( "  m_spindleStopped = true;" );
      //fix 0048
      StringBuilder force = new StringBuilder();

      // When spindle output[0] is 2 and S is non-modal in both metric and imperial formats, ON
      // sets m_spindleSpeedOutputForce whenever the active and previous toolpaths have the same
      // spindle speed.
      if ( spindleOutput0 == 2.0 && !m_ductPostOptFile.Words[ "S" ].MetricFormat.IsModal
           && !m_ductPostOptFile.Words[ "S" ].ImperialFormat.IsModal )
      {
        m_cmdFunctions.Get( "ON" ).Body.AppendLine(
          "  m_spindleSpeedOutputForce = program.ActiveToolpath.GetParameter(\"%p(Spindle Speed)%\") == program.PreviousToolpath.GetParameter(\"%p(Spindle Speed)%\");" );
      }

      // force becomes the tail of SwitchOnSpindle. When the force flag is set, the spindle key's
      // parameter is marked not updated at two-space indent and the flag is reset.
      force.AppendLine( "  if (m_spindleSpeedOutputForce) {" );
      SetUpdatedProperty( force, "spindle", "false", false );
      force.AppendLine( "    m_spindleSpeedOutputForce = false;" );
      force.AppendLine( "  }" );

      // For spindle output[0] equal to 3, both the LF and LT bodies copy Spindle Speed from the
      // active toolpath.
      if ( spindleOutput0 == 3.0 )
      {
        m_cmdFunctions.Get( "LF" ).Body.AppendLine(
          "  SetParam(\"%p(Spindle Speed)%\", program.ActiveToolpath.GetParameter(\"%p(Spindle Speed)%\"));" );
        m_cmdFunctions.Get( "LT" ).Body.AppendLine(
          "  SetParam(\"%p(Spindle Speed)%\", program.ActiveToolpath.GetParameter(\"%p(Spindle Speed)%\"));" );
      }

      m_optFile.Script.AppendUiText( CreateSpindleOnFunction( force ) );

      // CR and OF take clones of CO's and ON's blocks and are switched on. OF's script body was
      // built above; only its blocks are replaced here.
      m_optFile.Commands[ "CR" ].Blocks = m_optFile.Commands[ "CO" ].Blocks.Clone() as domBlockList;
      m_optFile.Commands[ "CR" ].State = eCommandState.None;
      m_optFile.Commands[ "OF" ].Blocks = m_optFile.Commands[ "ON" ].Blocks.Clone() as domBlockList;
      m_optFile.Commands[ "OF" ].State = eCommandState.None;

      // With spindle output[0] above 0, CR's spindle mode and speed output on changes. LM's S
      // items do the same only when output[0] is exactly 2 and the move rapid block contains an S
      // word.
      if ( m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 0 ] > 0 )
      {
        SetOutputToTapeSpindleMode( m_optFile.Commands[ "CR" ].Blocks, eOutputToTape.Changes );
        SetOutputToTapeSpindleSpeed( m_optFile.Commands[ "CR" ].Blocks, eOutputToTape.Changes );

        //Set the S words in LM to output to tape = changes. Bug 531.
        if ( m_ductPostOptFile.Blocks[ "move rapid" ].Elements.Any( rapidElement => rapidElement.Items.Any( rapidItem => rapidItem.WordName == "S" ) )
             && m_ductPostOptFile.Flags.GetValue<double[]>( "spindle output" )[ 0 ] == 2.0 )
        {
          SetOutputToTapeSpindleSpeed( m_optFile.Commands[ "LM" ].Blocks, eOutputToTape.Changes );
        }
      }


      m_cmdFunctions.Get( "WSE" ).Body.AppendLine( "//" );
      m_cmdFunctions.Get( "WSS" ).Body.AppendLine( "//" );
      // When all outputs are 1, WSS calls SetSpindleModeToM1 if the script is in coolant M1 mode
      // with a non-default m_m1_value.
      if ( spindleCoolantOutputIsM1 )
      {
        m_cmdFunctions.Get( "WSS" ).Body.AppendLine( "  if (m_m1_mode == M1_COOLANT_MODE && m_m1_value != m_arr_m1_defaults[M1_COOLANT_MODE]) {" );
        m_cmdFunctions.Get( "WSS" ).Body.AppendLine( "    SetSpindleModeToM1();" + Environment.NewLine + "  }" );
      }

      //Fix 143.
      if ( m_ductPostOptFile.CodeGroups[ "Coolant Mode" ].Parameter.Name == "Coolant Mode"
           && String.IsNullOrEmpty( ( (domParameterValueGroup)m_optFile.Parameters[ "CO" ].ParameterValue ).States[ "OFF" ].Value ) )
      {
        ( (domParameterValueGroup)m_optFile.Parameters[ "CO" ].ParameterValue ).States[ "OFF" ].Value = "01";
      }
      
      // When the second coolant output value is 0, AuxExtraAddCoolantOff is applied to CR.
      if ( coolantOutput1 == 0 )
      {
        AuxExtraAddCoolantOff( m_optFile.Commands[ "CR" ] );
      }

      // PE's Start opens a script condition on Move Type not being APPROACH, and the brace
      // appended afterwards closes it. Any go home script nested between them runs only outside
      // approach moves. The preamble is nested whenever it exists; the xy and z moves only when go
      // home output is set.
      m_cmdFunctions.Get( programEnd.Id ).Start.AppendLine( "  var sRes = \"\"" );
      m_cmdFunctions.Get( programEnd.Id ).Start.AppendLine( "  if(GetParam(\"%p(Move Type)%\", false) != \"APPROACH\"){" );
      if ( m_optFile.Commands.ByName.ContainsKey( "go home preamble" ) )
      {
        InsertNestedCommandInScript( programEnd, m_optFile.Commands.ByName[ "go home preamble" ] );
      }

      if ( (bool)m_ductPostOptFile.Flags[ "go home output" ] )
      {
        if ( m_optFile.Commands.ByName.ContainsKey( "go home xy move" ) )
        {
          InsertNestedCommandInScript( programEnd, m_optFile.Commands.ByName[ "go home xy move" ] );
        }

        if ( m_optFile.Commands.ByName.ContainsKey( "go home z move" ) )
        {
          InsertNestedCommandInScript( programEnd, m_optFile.Commands.ByName[ "go home z move" ] );
        }
      }

      m_cmdFunctions.Get( programEnd.Id ).Start.AppendLine( "  }" );

      // With workplane angles in use, InsertNestedCommand is also called with LM and BR.
      if ( m_ductPostOptFile.Flags[ "workplane angles" ].ToString() != "none" )
      {
        InsertNestedCommand( linearMove, firstMove, false );
      }

      // MoveByMotionMode is appended before the switch. The tool reset coordinate flag is
      // truncated to an int, so 2.7 becomes 2, and that value selects BR's response. Values
      // outside 0 to 4 assign no BR response here.
      m_optFile.Script.AppendUiText( Resources.ScriptMoveByMotionMode );
      int tlReset = (int)(double)m_ductPostOptFile.Flags[ "tool reset coordinate" ];

      switch ( tlReset )
      {
        case 0:
          m_optFile.Script.AppendUiText(
            Resources.ScriptNoFirstMove,
            m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name );
          // Case 0 installs NoFirstMove, formatted with the X, Y and Z names.
          AssignCommandResponseFunction( "BR", "  NoFirstMove()" );
          break;

        case 1:
          // Case 1 uses the MoveByMotionMode script appended just above.
          AssignCommandResponseFunction( "BR", "  MoveByMotionMode()" );
          break;

        case 2:
          // Case 2 gives FirstMoveXY a snippet that marks the TLO word and tool length as updated,
          // built only when TLO output is on and the word exists. It also passes two
          // m_iUpdateTLAfterNextMove assignments as the last format arguments.
          StringBuilder description = new StringBuilder();
          if ( (bool)m_ductPostOptFile.Flags[ "tlo output" ]
               && m_ductPostOptFile.Codes[ "tool length offset" ].Word != null )
          {
            description.AppendFormat(
              "    SetUpdatedProperty(\"%p({0})%\", true);" + Environment.NewLine +
              "    SetUpdatedProperty(\"%p({1})%\", true);" + Environment.NewLine,
              m_ductPostOptFile.Codes[ "tool length offset" ].Word.Parameter.Name,
              m_ductPostOptFile.Keys[ "tool length" ].CorrespondingParameter.Name
              );
          }

          m_optFile.Script.AppendUiText(
            Resources.ScriptFirstMoveXY,
            m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name, description.ToString(),
            "m_iUpdateTLAfterNextMove = 1;",
            "m_iUpdateTLAfterNextMove = 0;" );
          AssignCommandResponseFunction( "BR", "  FirstMoveXY()" );
          break;

        case 3:
          //Bug 1512
          StringBuilder sbTL = new StringBuilder();
          // Case 3 passes the TLO updating text that was kept out of the LF and LT End builders
          // for this value. When forceM1Check is set it also passes a line that clears M1's
          // updated property; otherwise an empty string fills that slot.
          AppendTLOUpdating( sbTL );
          string sReset = string.Empty;
          if ( forceM1Check )
          {
            sReset = "  SetUpdatedProperty(\"%p(M1)%\", false);";
          }
          //end 1512
          m_optFile.Script.AppendUiText(
            Resources.ScriptFirstMoveXY_Z,
            m_ductPostOptFile.Keys[ "z coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "tool length" ].CorrespondingParameter.Name, sbTL.ToString(),
            m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name, sReset);
          AssignCommandResponseFunction("BR", "  FirstMoveXY_Z()");
          break;

        case 4:
          // Case 4 is formatted with only the X and Y names.
          m_optFile.Script.AppendUiText(
            Resources.ScriptFirstMoveZ_XY,
            m_ductPostOptFile.Keys[ "x coordinate" ].CorrespondingParameter.Name,
            m_ductPostOptFile.Keys[ "y coordinate" ].CorrespondingParameter.Name );
          AssignCommandResponseFunction( "BR", "  FirstMoveZ_XY()" );
          break;
      }

      // AssignCommandResponseFunctions runs after all the individual response assignments made in
      // this method.
      AssignCommandResponseFunctions();
      MakeParameterDependent( m_ductPostOptFile.Words[ "G1" ] );
      FixTimeParameter( "%th" );
      FixTimeParameter( "%m" );
      FixTimeParameter( "%s" );
      m_optFile.RunTimeEvents[ "0831" ].Level = 3;
      // KT starts at 1 in one of two ways. If it is initialised, it is set directly. Otherwise, if
      // a script-side entry for KT is queued, it is queued again with value 1, keeping its
      // first-output setting. If neither holds, KT is left untouched.
      if ( m_optFile.Parameters[ "KT" ].IsInitialised )
      {
        m_optFile.Parameters[ "KT" ].ParameterValue.InitialValue = 1;
      }
      else if ( m_paramFixInitInScript.Strings.Keys.Contains( "KT" ) )
      {
        InitialiseParam(
          m_optFile.Parameters[ "KT" ],
          1,
          m_paramFixInitInScript.Strings[ "KT" ].bIsFirstOutputOnInit,
          eInitialisationType.FirstCommand );
      }

      // The G54 handling for Load Tool First runs only when three things hold: there is no block
      // order, move rapid is not empty, and move rapid contains no G3 or G5 word.
      if ( !m_blockOrder && !m_ductPostOptFile.Blocks[ "move rapid" ].IsEmpty
           && !m_ductPostOptFile.Blocks[ "move rapid" ].Elements.Any( rapidElement => rapidElement.Items.Any( rapidItem => rapidItem.WordName == "G3" || rapidItem.WordName == "G5" ) ) )
      {
        FixToolChangeG54( m_ductPostOptFile.Blocks[ "tool change first" ], m_optFile.Commands.ByName[ "Load Tool First" ] );
      }

      // This must follow every InitialiseParam call in the method, because this is where the
      // queued read-only initialisations are written to the script.
      FixNotInitialisableParams();
      // A static newline text item is added to the end of PE's last block.
      domBlockItemText newLine = domFactory<domBlockListFactory>.Instance.CreateBlockItemText( Environment.NewLine );
      newLine.Dependency = eDependency.Static;
      programEnd.Blocks.Last.Add( newLine );
    }

    // Sets the initial value of a parameter, whether it is output then, and when; the script initialises a read-only one
    private void InitialiseParam( domParameterBase a_param, object a_value, bool a_bFirstOutput,
                                  eInitialisationType a_type = eInitialisationType.Initialise )
    {
      // For a read-only parameter, a_type is ignored and the request is only queued. A writable
      // parameter first loses any queued entry with its id, so a direct value and a script value
      // are not both left in place.
      if ( a_param.IsReadOnly )
      {
        m_paramFixInitInScript.Add( a_param, a_value, a_bFirstOutput );
        return;
      }

      // Removing the entry first also covers a parameter that was queued earlier and is now
      // initialised directly.
      m_paramFixInitInScript.Strings.Remove( a_param.Id );
      a_param.ParameterValue.InitialValue = a_value;
      a_param.ParameterValue.FirstOutput = a_bFirstOutput;
      a_param.ParameterValue.InitialisationType = a_type;
    }

    private void FixNotInitialisableParams()
    {
      m_paramFixInitInScript.WriteToScript();
    }

    /// <summary>
    /// Writes a SetUpdatedProperty line for the word's parameter, indented four spaces when nested
    /// and two otherwise. a_value goes in as raw script text, so pass true or false unquoted.
    /// </summary>
    private void SetUpdatedProperty( StringBuilder a_sb, domWord a_word, string a_value, bool a_bNested )
    {
      a_sb.AppendLine( string.Format( "{0}SetUpdatedProperty(\"%p({1})%\", {2});", a_bNested ? "    " : "  ", a_word.Parameter.Name, a_value ) );
    }

    /// <summary>
    /// Works like the word overload, but finds the parameter through the key's corresponding
    /// parameter. For example, key spindle, value false, not nested gives two spaces followed by
    /// SetUpdatedProperty("%p(name)%", false);.
    /// </summary>
    private void SetUpdatedProperty( StringBuilder a_sb, string a_keyName, string a_value, bool a_bNested )
    {
      a_sb.AppendLine( string.Format( "{0}SetUpdatedProperty(\"%p({1})%\", {2});", a_bNested ? "    " : "  ",
                                      m_ductPostOptFile.Keys[ a_keyName ].CorrespondingParameter.Name, a_value ) );
    }

    // SwitchOnSpindle(), called first by the move responses: a move after a spindle off lets the next spindle off out again
    private string CreateSpindleOnFunction( StringBuilder a_force )
    {
      // The generated function returns at once unless m_spindleStopped is set; otherwise it clears
      // the flag and runs the a_force text. The force lines therefore run only on the first call
      // after OF has set m_spindleStopped.
      StringBuilder function = new StringBuilder();
      function.AppendLine( "function SwitchOnSpindle()" );
      function.AppendLine( "{" );
      function.AppendLine( "  if(!m_spindleStopped) {" );
      function.AppendLine( "    return;" );
      function.AppendLine( "  }" );
      function.AppendLine( "  m_spindleStopped = false;" );
      function.Append( a_force );
      function.AppendLine( "}" );
      return function.ToString();
    }
  }
}
