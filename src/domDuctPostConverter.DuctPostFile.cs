/*
 * Builds the table that maps a ductpost option file's vocabulary onto this converter's DOM. It has
 * four parts: word slots and the symbol each prints, named codes, named keys, and named blocks.
 * Codes carry a number, group, word, value and group value. Keys are tied to m_optFile parameters,
 * and blocks to m_optFile commands. Codes and keys may carry association data, which names the
 * commands they feed and the resolver method for conflicts, followed by the block names where they
 * apply. A block either points at an existing command, holds null, or wraps a creator lambda. That
 * lambda builds a user command later and may append dispatch text to a command function body. The
 * table is rebuilt on each call, stored in m_ductPostOptFile and returned.
 */
using System;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
    {
        /// <summary>
        /// Fills the table in a fixed order (words, codes, keys, blocks) and returns the same
        /// instance it assigns to m_ductPostOptFile. Later steps read entries made earlier, such as
        /// synonyms added through the Codes and Keys indexers. Entries therefore cannot be moved
        /// above what they depend on.
        /// </summary>
        public domDuctPostOptFile CreateDuctpostOptfile()
        {
            // A repeated call replaces the field with a fresh instance, so nothing from an earlier
            // table carries over.
            m_ductPostOptFile = new domDuctPostOptFile();

            // Each AddWord pairs a word name, which the codes and keys below refer to, with the
            // symbol given as the second argument.
            m_ductPostOptFile.AddWord ("/", "/");
            m_ductPostOptFile.AddWord ("N", "N");
            // G1 through G6 are separate word names that all carry "G". Codes pick among them:
            // motion codes use G1, compensation G2, from G4, drilling and data type G5, and dwell
            // and units G6.
            m_ductPostOptFile.AddWord ("G1", "G");
            m_ductPostOptFile.AddWord ("G2", "G");
            m_ductPostOptFile.AddWord ("G3", "G");
            m_ductPostOptFile.AddWord ("G4", "G");
            m_ductPostOptFile.AddWord ("G5", "G");
            m_ductPostOptFile.AddWord ("G6", "G");
            m_ductPostOptFile.AddWord ("G7", "G7");
            m_ductPostOptFile.AddWord ("X", "X");
            m_ductPostOptFile.AddWord ("Y", "Y");
            m_ductPostOptFile.AddWord ("Z", "Z");
            m_ductPostOptFile.AddWord ("I", "I");
            m_ductPostOptFile.AddWord ("J", "J");
            m_ductPostOptFile.AddWord ("K", "K");
            m_ductPostOptFile.AddWord ("R", "R");
            // R2 here and Z2 further down are extra slots that reuse the letters "R" and "Z" under
            // their own names.
            m_ductPostOptFile.AddWord ("R2", "R");
            m_ductPostOptFile.AddWord ("Q", "Q");
            m_ductPostOptFile.AddWord ("A", "A");
            m_ductPostOptFile.AddWord ("B", "B");
            m_ductPostOptFile.AddWord ("C", "C");
            m_ductPostOptFile.AddWord ("U", "U");
            m_ductPostOptFile.AddWord ("V", "V");
            m_ductPostOptFile.AddWord ("W", "W");
            m_ductPostOptFile.AddWord ("Z2", "Z");
            m_ductPostOptFile.AddWord ("F", "F");
            m_ductPostOptFile.AddWord ("S", "S");
            m_ductPostOptFile.AddWord ("T", "T");
            // M1 and M2 both carry "M". Every M code below, including coolant, spindle, tool
            // change, optional stop and both program-end codes, uses M1, as does the aux function
            // key.
            m_ductPostOptFile.AddWord ("M1", "M");
            m_ductPostOptFile.AddWord ("M2", "M");
            m_ductPostOptFile.AddWord ("L", "L");
            m_ductPostOptFile.AddWord ("P", "P");
            m_ductPostOptFile.AddWord ("D", "D");
            m_ductPostOptFile.AddWord ("E", "E");
            m_ductPostOptFile.AddWord ("H", "H");
            m_ductPostOptFile.AddWord ("O", "O");
            // MS and EM map to the two parentheses and are the words of the message start and
            // message end keys. EOB maps to "*".
            m_ductPostOptFile.AddWord ("MS", "(");
            m_ductPostOptFile.AddWord ("EM", ")");
            m_ductPostOptFile.AddWord ("EOB", "*");

            // Each AddCode passes, in order: the code name, a number, the code group or null, the
            // word slot, the numeric value paired with that word, and the group value. After those
            // come optional association data and any number of block names where the code applies.
            // For example, absolute data pairs G5 with 90, gives Data Type the value ABSOLUTE,
            // feeds the move commands and lists tape start and tape end.
            m_ductPostOptFile.AddCode ("absolute data", 1014, m_ductPostOptFile.CodeGroups ["Data Type"], "G5", 90, "ABSOLUTE", new domCodeAssociationData {Commands = m_commandsMoves, ConflictSolver = ResolveCodeGroupConflict}, "tape start", "tape end");
            // Entries with number 0, no word and no association, like the azimuth clamp pair, only
            // register a name with a group value.
            m_ductPostOptFile.AddCode ("azimuth clamp off", 0, m_ductPostOptFile.CodeGroups ["Azimuth Clamp"], null, null, "OFF", null);
            m_ductPostOptFile.AddCode ("azimuth clamp on", 0, m_ductPostOptFile.CodeGroups ["Azimuth Clamp"], null, null, "ON", null);
            // The bore, break chip, deep drill 2, drill and tap codes take G5 values 81 through 89
            // within Drilling Cycle Type. All of them feed the drilling commands and list the
            // cycle start block. End of drill, further down, takes 80 with the group value NONE.
            m_ductPostOptFile.AddCode ("bore 1", 1025, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 85, "REAM", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("bore 2", 1026, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 86, "COUNTER_BORE", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("bore 3", 1027, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 87, "BORE_3", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("bore 4", 1028, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 88, "BORE_4", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("bore 5", 1029, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 89, "BORE_5", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("break chip", 1022, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 82, "BREAK_CHIP", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            // This code has a word and value (M1 with 6) but no group and no association, so it is
            // tied to no command or block.
            m_ductPostOptFile.AddCode ("change tool", 1049, null, "M1", 6, null, null);
            // The Motion Mode codes share word G1 with values 0 to 3 (rapid, linear, cw, ccw).
            // RAP, the rapid code's group value, is what the cldat 5 block's dispatch text tests
            // for.
            m_ductPostOptFile.AddCode ("circle ccw", 1004, m_ductPostOptFile.CodeGroups ["Motion Mode"], "G1", 3, "CCW", new domCodeAssociationData {Commands = m_commandsCircular, ConflictSolver = ResolveCodeGroupConflict}, "move circle");
            m_ductPostOptFile.AddCode ("circle cw", 1003, m_ductPostOptFile.CodeGroups ["Motion Mode"], "G1", 2, "CW", new domCodeAssociationData {Commands = m_commandsCircular, ConflictSolver = ResolveCodeGroupConflict}, "move circle");
            m_ductPostOptFile.AddCode ("clamp off", 1055, m_ductPostOptFile.CodeGroups ["Clamp"], null, null, "OFF", null);
            m_ductPostOptFile.AddCode ("clamp on", 1054, m_ductPostOptFile.CodeGroups ["Clamp"], null, null, "ON", null);
            // The compensation codes apply to the linear and circular move blocks and to cldat
            // 1007. The block table maps cldat 1007 to the CC command.
            m_ductPostOptFile.AddCode ("compensation off", 1009, m_ductPostOptFile.CodeGroups ["Cutter Compensation Mode"], "G2", 40, "OFF", new domCodeAssociationData {Commands = m_commandsCompensation, ConflictSolver = ResolveCodeGroupConflict}, "move linear", "move circle", "cldat 1007");
            m_ductPostOptFile.AddCode ("compensation on left", 1010, m_ductPostOptFile.CodeGroups ["Cutter Compensation Mode"], "G2", 41, "LEFT", new domCodeAssociationData {Commands = m_commandsCompensation, ConflictSolver = ResolveCodeGroupConflict}, "move linear", "move circle", "cldat 1007");
            m_ductPostOptFile.AddCode ("compensation on right", 1011, m_ductPostOptFile.CodeGroups ["Cutter Compensation Mode"], "G2", 42, "RIGHT", new domCodeAssociationData {Commands = m_commandsCompensation, ConflictSolver = ResolveCodeGroupConflict}, "move linear", "move circle", "cldat 1007");
            // These speed codes have a number and the move linear block but no group, word or
            // association.
            m_ductPostOptFile.AddCode ("constant contour speed 2", 1062, null, null, null, null, null, "move linear");
            m_ductPostOptFile.AddCode ("constant contour speed", 1061, null, null, null, null, null, "move linear");
            m_ductPostOptFile.AddCode ("constant surface speed", 1020, null, null, null, null, null, "move linear");
            // All coolant codes sit in Coolant Mode and list cldat 1030, which maps to the CO
            // command; coolant off also lists tape end. Only off, mist, flood and plain on carry
            // an M1 value.
            m_ductPostOptFile.AddCode ("coolant off", 1053, m_ductPostOptFile.CodeGroups ["Coolant Mode"], "M1", 9, "OFF", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030", "tape end");
            m_ductPostOptFile.AddCode ("coolant on air", 0, m_ductPostOptFile.CodeGroups ["Coolant Mode"], null, null, "AIR", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("coolant on double", 0, m_ductPostOptFile.CodeGroups ["Coolant Mode"], null, null, "DOUBLE", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("coolant on flood", 1052, m_ductPostOptFile.CodeGroups ["Coolant Mode"], "M1", 8, "FLOOD", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("coolant on mist", 1050, m_ductPostOptFile.CodeGroups ["Coolant Mode"], "M1", 7, "MIST", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("coolant on tap", 1073, m_ductPostOptFile.CodeGroups ["Coolant Mode"], null, null, "TAPPING", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("coolant on through", 0, m_ductPostOptFile.CodeGroups ["Coolant Mode"], null, null, "THROUGH", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            // Coolant on and coolant on flood both pair M1 with 8 but store different group
            // values: ON and FLOOD.
            m_ductPostOptFile.AddCode ("coolant on", 1051, m_ductPostOptFile.CodeGroups ["Coolant Mode"], "M1", 8, "ON", new domCodeAssociationData {Commands = m_commandsCoolant, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1030");
            m_ductPostOptFile.AddCode ("cycle retract", 1034, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("deep drill 2", 1077, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 83, "DEEP_DRILL_2", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            // Deep drill has a drilling group value and association but no word or value, unlike
            // deep drill 2 above.
            m_ductPostOptFile.AddCode ("deep drill", 1023, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "DEEP_DRILL", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            m_ductPostOptFile.AddCode ("drill", 1021, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 81, "SINGLE_PECKING", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");

            // Dwell uses ResolveCodeConflictForParamValue rather than the group resolver and feeds
            // only DWL. The key of the same name below also feeds DWL, through parameter DE. Both
            // list cldat 1010, which the block table maps to the DWL command.
            m_ductPostOptFile.AddCode ("dwell", 1005, null, "G6", 4, null, new domCodeAssociationData {Commands = new[] {"DWL"}, ConflictSolver = ResolveCodeConflictForParamValue}, "cldat 1010");
            // End of drill feeds EY, the same command the cycle end block maps to, and gives
            // Drilling Cycle Type the value NONE.
            m_ductPostOptFile.AddCode ("end of drill", 1030, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 80, "NONE", new domCodeAssociationData {Commands = new[] {"EY"}, ConflictSolver = ResolveCodeConflictForParamValue}, "cycle end");
            // Both program-end codes feed PE, the tape end block's command, and list tape end.
            // They differ only in number and M1 value (30 versus 2).
            m_ductPostOptFile.AddCode ("end of prog", 1057, null, "M1", 30, null, new domCodeAssociationData {Commands = new[] {"PE"}, ConflictSolver = ResolveCodeConflictForParamValue}, "tape end");
            m_ductPostOptFile.AddCode ("end of tape", 1056, null, "M1", 2, null, new domCodeAssociationData {Commands = new[] {"PE"}, ConflictSolver = ResolveCodeConflictForParamValue}, "tape end");
            m_ductPostOptFile.AddCode ("feedrate per minute", 1017, m_ductPostOptFile.CodeGroups ["Feed Mode"], null, null, "PER_MINUTE", null);
            m_ductPostOptFile.AddCode ("feedrate per revolution", 1018, m_ductPostOptFile.CodeGroups ["Feed Mode"], null, null, "PER_ROTATION", null);
            // From pairs G4 with 92 and has no group or association. The move from block is
            // registered separately and is not listed here.
            m_ductPostOptFile.AddCode ("from", 1016, null, "G4", 92, null, null);
            m_ductPostOptFile.AddCode ("gear range 1", 1058, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("gear range 2", 1059, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("gear range 3", 1060, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("helical drill", 1075, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "HELICAL", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict});
            m_ductPostOptFile.AddCode ("helical retract drill", 1076, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "HELICAL_RETRACT_DRILL", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            // The unit and data type codes feed only PS, the command mapped to tape start.
            // Imperial data lists no block, while metric data and incremental data list tape
            // start.
            m_ductPostOptFile.AddCode ("imperial data", 1012, m_ductPostOptFile.CodeGroups ["Output Linear Units"], "G6", 70, "INCH", new domCodeAssociationData {Commands = new[] {"PS"}, ConflictSolver = ResolveCodeGroupConflict});
            m_ductPostOptFile.AddCode ("incremental data", 1015, m_ductPostOptFile.CodeGroups ["Data Type"], "G5", 91, "INCREMENTAL", new domCodeAssociationData {Commands = new[] {"PS"}, ConflictSolver = ResolveCodeGroupConflict}, "tape start");
            // Linear lists tool change first, as rapid does, so both motion codes are declared for
            // that block.
            m_ductPostOptFile.AddCode ("linear", 1002, m_ductPostOptFile.CodeGroups ["Motion Mode"], "G1", 1, "LIN", new domCodeAssociationData {Commands = m_commandsMoves, ConflictSolver = ResolveCodeGroupConflict}, "move linear", "tape start", "tape end", "tool change first");
            m_ductPostOptFile.AddCode ("macro call", 1033, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("macro end", 1032, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("macro start", 1031, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("metric data", 1013, m_ductPostOptFile.CodeGroups ["Output Linear Units"], "G6", 71, "MM", new domCodeAssociationData {Commands = new[] {"PS"}, ConflictSolver = ResolveCodeGroupConflict}, "tape start");
            m_ductPostOptFile.AddCode ("opt stop", 1042, null, "M1", 1, null, null);
            // Rapid also lists the two go home move blocks, whose commands are created by lambdas
            // further down.
            m_ductPostOptFile.AddCode ("rapid", 1001, m_ductPostOptFile.CodeGroups ["Motion Mode"], "G1", 0, "RAP", new domCodeAssociationData {Commands = m_commandsMoves, ConflictSolver = ResolveCodeGroupConflict}, "move rapid", "go home z move", "go home xy move", "tool change first");
            // Synonyms are added through the Codes indexer, so this call must follow the AddCode
            // that registers rapid. The same holds for tool length offset and for the blocknumber
            // key.
            m_ductPostOptFile.Codes ["rapid"].Synonyms.Add ("rapi");
            m_ductPostOptFile.AddCode ("rigid tapping", 1074, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "RIGID_TAPPING", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict});
            // Each spin coolant code shares its M1 value with the matching spindle code: 5 for
            // off, 4 for ccw, 3 for cw. All of these list cldat 1031, mapped to the ON command.
            // The spindle codes resolve with ResolveCodeGroupConflictSpindle, while the spin
            // coolant codes use ResolveCodeGroupConflict.
            m_ductPostOptFile.AddCode ("spin coolant off", 1048, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 5, "COOL_OFF", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1031", "tape end");
            m_ductPostOptFile.AddCode ("spin coolant on ccw", 1047, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 4, "COOL_CCW", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1031");
            m_ductPostOptFile.AddCode ("spin coolant on cw", 1046, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 3, "COOL_CW", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflict}, "cldat 1031");
            m_ductPostOptFile.AddCode ("spindle off", 1045, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 5, "OFF", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflictSpindle}, "cldat 1031", "tape end");
            m_ductPostOptFile.AddCode ("spindle on ccw", 1044, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 4, "CCW", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflictSpindle}, "cldat 1031");
            m_ductPostOptFile.AddCode ("spindle on cw", 1043, m_ductPostOptFile.CodeGroups ["Spindle Mode"], "M1", 3, "CW", new domCodeAssociationData {Commands = m_commandsSpindle, ConflictSolver = ResolveCodeGroupConflictSpindle}, "cldat 1031");
            // Spindle rpm lists cldat 1031 but has no association data.
            m_ductPostOptFile.AddCode ("spindle rpm", 1019, null, null, null, null, null, "cldat 1031");
            // Spline has number 0 and feeds only SB rather than the shared move command set.
            m_ductPostOptFile.AddCode ("spline", 0, m_ductPostOptFile.CodeGroups ["Motion Mode"], null, null, "SPL", new domCodeAssociationData {Commands = new[] {"SB"}, ConflictSolver = ResolveCodeGroupConflict});
            m_ductPostOptFile.AddCode ("stop", 1041, null, null, null, null, null);
            m_ductPostOptFile.AddCode ("tap", 1024, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], "G5", 84, "TAPPING", new domCodeAssociationData {Commands = m_commandsDrilling, ConflictSolver = ResolveCodeGroupConflict}, "cycle start");
            // Tool length offset has a group value but no association; its synonym is added on the
            // next line.
            m_ductPostOptFile.AddCode ("tool length offset", 1035, m_ductPostOptFile.CodeGroups ["Tool Length Compensation Mode"], null, null, "ON", null);
            m_ductPostOptFile.Codes ["tool length offset"].Synonyms.Add ("tool len off");
            // The word codes add Drilling Cycle Type values with number 0 and nothing else
            // attached.
            m_ductPostOptFile.AddCode ("word bore 1", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BORE_1", null);
            m_ductPostOptFile.AddCode ("word bore 2", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BORE_2", null);
            m_ductPostOptFile.AddCode ("word bore 3", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BORE_3", null);
            m_ductPostOptFile.AddCode ("word bore 4", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BORE_4", null);
            m_ductPostOptFile.AddCode ("word bore 5", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BORE_5", null);
            m_ductPostOptFile.AddCode ("word break chip", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_BREAK_CHIP", null);
            m_ductPostOptFile.AddCode ("word deep", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_DEEP", null);
            m_ductPostOptFile.AddCode ("word drill", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_DRILL", null);
            m_ductPostOptFile.AddCode ("word tap", 0, m_ductPostOptFile.CodeGroups ["Drilling Cycle Type"], null, null, "WORD_TAP", null);
            // The plane codes feed only the circular commands and apply to move circle. The zy
            // plane code stores YZ as its group value.
            m_ductPostOptFile.AddCode ("xy plane", 1006, m_ductPostOptFile.CodeGroups ["Plane Mode"], null, null, "XY", new domCodeAssociationData {Commands = m_commandsCircular, ConflictSolver = ResolveCodeGroupConflict}, "move circle");
            m_ductPostOptFile.AddCode ("xz plane", 1008, m_ductPostOptFile.CodeGroups ["Plane Mode"], null, null, "XZ", new domCodeAssociationData {Commands = m_commandsCircular, ConflictSolver = ResolveCodeGroupConflict}, "move circle");
            m_ductPostOptFile.AddCode ("zy plane", 1007, m_ductPostOptFile.CodeGroups ["Plane Mode"], null, null, "YZ", new domCodeAssociationData {Commands = m_commandsCircular, ConflictSolver = ResolveCodeGroupConflict}, "move circle");

            // Each AddKey passes the key name, its word slot or null, and whether its value is a
            // parameter or text. After those come optional association data and the blocks where
            // the key applies. The association data names the m_optFile parameter the key fills,
            // the commands it feeds and a resolver. Parameters are read from m_optFile here, at
            // build time.
            m_ductPostOptFile.AddKey ("3rd rotation axis", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("aux function", "M1", eValueType.Parameter);
            // The azimuth and elevation axis keys fill MACHC and MACHA for the move commands. Only
            // the azimuth key lists blocks.
            m_ductPostOptFile.AddKey ("azimuth axis", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["MACHC"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move linear", "move rapid");
            // Blocknumber fills N but names no commands or resolver, unlike the other associated
            // keys.
            m_ductPostOptFile.AddKey ("blocknumber", "N", eValueType.Parameter, new domKeyAssociationData{Parameter = m_optFile.Parameters["N"]});
            m_ductPostOptFile.Keys ["blocknumber"].Synonyms.Add ("blockn");
            m_ductPostOptFile.AddKey ("circle angle", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["AA"], Commands = m_commandsCircular, ConflictSolver = ResolveKeyConflict}, "move circle");
            m_ductPostOptFile.AddKey ("clearplane", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["CP"], Commands = m_commandsDrilling, ConflictSolver = ResolveKeyConflict}, "cycle start");
            m_ductPostOptFile.AddKey ("cycle dwell", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["DW"], Commands = m_commandsDrilling, ConflictSolver = ResolveKeyConflict}, "cycle start");
            m_ductPostOptFile.AddKey ("drill hole depth", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["DT"], Commands = m_commandsDrilling, ConflictSolver = ResolveKeyConflict}, "cycle start");
            // The drilling keys fill CP, DW, DT and FD for the cycle start block. Only the peck
            // depth key has a word, Q.
            m_ductPostOptFile.AddKey ("drill peck depth", "Q", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["FD"], Commands = m_commandsDrilling, ConflictSolver = ResolveKeyConflict}, "cycle start");
            m_ductPostOptFile.AddKey ("dwell", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["DE"],Commands = new[] {"DWL"}, ConflictSolver = ResolveKeyConflict}, "cldat 1010");
            m_ductPostOptFile.AddKey ("elevation axis", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["MACHA"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict});
            m_ductPostOptFile.AddKey ("error", null, eValueType.Text);
            // Feedrate fills F, feeds FE, and lists every move block plus both go home moves.
            m_ductPostOptFile.AddKey ("feedrate", "F", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["F"], Commands = new[] {"FE"}, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move", "go home z move");
            // This key shares word F with feedrate but has no association.
            m_ductPostOptFile.AddKey ("feedrate per revolution", "F", eValueType.Parameter);
            // Key 58 through key 70 are bare parameter keys with no word or association.
            m_ductPostOptFile.AddKey ("key 58", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 59", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 60", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 61", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 62", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 63", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 64", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 65", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 66", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 67", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 68", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 69", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("key 70", null, eValueType.Parameter);
            // The I, J and K keys, radius (RD) and circle angle (AA) fill their parameters only
            // for the circular commands in move circle.
            m_ductPostOptFile.AddKey ("key i", "I", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["I"], Commands = m_commandsCircular, ConflictSolver = ResolveKeyConflict}, "move circle");
            m_ductPostOptFile.AddKey ("key j", "J", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["J"], Commands = m_commandsCircular, ConflictSolver = ResolveKeyConflict}, "move circle");
            m_ductPostOptFile.AddKey ("key k", "K", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["K"], Commands = m_commandsCircular, ConflictSolver = ResolveKeyConflict}, "move circle");
            m_ductPostOptFile.AddKey ("leader", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("message end", "EM", eValueType.Text);
            m_ductPostOptFile.AddKey ("message start", "MS", eValueType.Text);
            m_ductPostOptFile.AddKey ("opskip", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("preparatory function", null, eValueType.Parameter);
            // Program id is a text key that fills NO for PS and lists no block.
            m_ductPostOptFile.AddKey ("program id", null, eValueType.Text, new domKeyAssociationData {Parameter = m_optFile.Parameters["NO"], Commands = new[] {"PS"}, ConflictSolver = ResolveKeyConflict});
            m_ductPostOptFile.AddKey ("radius", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["RD"], Commands = m_commandsCircular, ConflictSolver = ResolveKeyConflict}, "move circle");
            // Spindle feeds the commands ON and OF directly rather than a shared set. It lists
            // cldat 1031, the block mapped to ON.
            m_ductPostOptFile.AddKey ("spindle", "S", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["S"], Commands = new[] {"ON", "OF"}, ConflictSolver = ResolveKeyConflict}, "cldat 1031");
            // Tool length and tool number both fill TN. They are the only keys here with
            // Conflicted set to true and the only pair that share a parameter. Tool radius fills
            // TD without the flag.
            m_ductPostOptFile.AddKey ("tool length", "H", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["TN"], Commands = m_commandsTools, ConflictSolver = ResolveKeyConflict, Conflicted = true}, "tool change first", "tool change");
            m_ductPostOptFile.AddKey ("tool number", "T", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["TN"], Commands = m_commandsTools, ConflictSolver = ResolveKeyConflict, Conflicted = true}, "tool change first", "tool change");
            m_ductPostOptFile.AddKey ("tool radius", "D", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["TD"], Commands = m_commandsTools, ConflictSolver = ResolveKeyConflict}, "tool change first", "tool change");
            // The coordinate keys list all move blocks plus only the go home move for their axis:
            // X and Y list go home xy move, and Z lists go home z move.
            m_ductPostOptFile.AddKey ("x coordinate", "X", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["X"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move");
            m_ductPostOptFile.AddKey ("x feedrate", null, eValueType.Parameter);
            // The vector keys fill IT, JT and KT and, unlike the coordinate keys, list both go
            // home moves.
            m_ductPostOptFile.AddKey ("x vector", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["IT"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move", "go home z move");
            m_ductPostOptFile.AddKey ("y coordinate", "Y", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["Y"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move");
            m_ductPostOptFile.AddKey ("y feedrate", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("y vector", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["JT"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move", "go home z move");
            m_ductPostOptFile.AddKey ("z coordinate", "Z", eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["Z"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home z move");
            m_ductPostOptFile.AddKey ("z feedrate", null, eValueType.Parameter);
            m_ductPostOptFile.AddKey ("z vector", null, eValueType.Parameter, new domKeyAssociationData {Parameter = m_optFile.Parameters["KT"], Commands = m_commandsMoves, ConflictSolver = ResolveKeyConflict}, "move circle", "move linear", "move rapid", "move cycle", "move spline", "go home xy move", "go home z move");

            // Each AddBlock binds a block name, as listed by the codes and keys above, to a
            // command. Lookups into m_optFile.Commands run now, while the lambda entries do their
            // lookups only when their creator is invoked.
            m_ductPostOptFile.AddBlock ("cldat 1007", m_optFile.Commands["CC"]);
            m_ductPostOptFile.AddBlock ("cldat 1009", m_optFile.Commands["FE"]);
            m_ductPostOptFile.AddBlock ("cldat 1010", m_optFile.Commands["DWL"]);
            // Some names are registered with null, including cycle start, which the drilling codes
            // and keys list. Those names exist in the table without a command.
            m_ductPostOptFile.AddBlock ("cldat 1022", null);
            m_ductPostOptFile.AddBlock ("cldat 1030", m_optFile.Commands["CO"]);
            m_ductPostOptFile.AddBlock ("cldat 1031", m_optFile.Commands["ON"]);
            m_ductPostOptFile.AddBlock ("cldat 1044", m_optFile.Commands["ST"]);
            m_ductPostOptFile.AddBlock ("cldat 1046", null);
            m_ductPostOptFile.AddBlock ("cldat 1094", m_optFile.Commands["TPH"]);
            m_ductPostOptFile.AddBlock ("cldat 2", null);
            // The Creator lambda is not invoked in this method. Each time it runs, it creates a
            // new user command and repeats its appends to the function body.
            m_ductPostOptFile.AddBlock ("cldat 5", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    // This name is what the %b(...)% placeholder in the appended text refers to,
                    // so the two strings must stay identical.
                    var command = CreateCommandUser("Motion Mode Change Rapid");

                    // These three appends form one if block in the MM function body. When the
                    // Motion Mode parameter equals RAP, it returns the standard response for this
                    // block. The text goes after whatever the body already holds, and the three
                    // calls must stay in this order to keep the braces balanced.
                    m_cmdFunctions.Get("MM").Body.AppendLine("if(GetParam(\"%p(Motion Mode)%\") == \"RAP\") {");
                    m_cmdFunctions.Get("MM").Body.AppendLine("  return StandardResponse(\"%b(Motion Mode Change Rapid)%\");");
                    m_cmdFunctions.Get("MM").Body.AppendLine("}");
                    return command;
                })));
            // Cycle end maps to EY, the command that end of drill feeds.
            m_ductPostOptFile.AddBlock ("cycle end", m_optFile.Commands["EY"]);
            m_ductPostOptFile.AddBlock ("cycle start", null);
            m_ductPostOptFile.AddBlock ("datum shift", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    var command = CreateCommandUser("Datum Shift");
                    // WSS is fetched inside the lambda, so it is looked up when the creator runs,
                    // not when the table is built.
                    var subNewDatum = m_optFile.Commands["WSS"];

                    // The condition compares the TA parameter with 5AXIS before the
                    // ResetLinearAxes() call.
                    subNewDatum.Blocks.Add(domFactory<domBlockListFactory>.Instance.CreateConditionMarkerIf(m_optFile.Parameters, m_optFile.Commands, "(GetParam(\"%pr(TA)%\") != \"5AXIS\") && ResetLinearAxes()"));
                    // The nested command must be added between the condition marker and the end
                    // marker so that Datum Shift sits inside the condition.
                    subNewDatum.Blocks.Add(domFactory<domBlockListFactory>.Instance.CreateBlockNestedCommand(command));
                    subNewDatum.Blocks.Add(domFactory<domBlockListFactory>.Instance.CreateConditionMarkerEndIf());
                    return command;
                })));
            // Each go home block creates a user command named after the block and appends no
            // dispatch text.
            m_ductPostOptFile.AddBlock ("go home preamble", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    return CreateCommandUser("go home preamble");
                })));
            m_ductPostOptFile.AddBlock ("go home xy move", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    return CreateCommandUser("go home xy move");
                })));
            m_ductPostOptFile.AddBlock ("go home z move", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    return CreateCommandUser("go home z move");
                })));
            // Move circle (KC), move linear (LM) and move rapid (RM) are the block names most
            // codes and keys above list.
            m_ductPostOptFile.AddBlock ("move circle", m_optFile.Commands["KC"]);
            m_ductPostOptFile.AddBlock ("move cycle", m_optFile.Commands["CY"]);
            m_ductPostOptFile.AddBlock ("move from", m_optFile.Commands["FR"]);
            m_ductPostOptFile.AddBlock ("move linear", m_optFile.Commands["LM"]);
            m_ductPostOptFile.AddBlock ("move rapid", m_optFile.Commands["RM"]);
            m_ductPostOptFile.AddBlock ("move spline", m_optFile.Commands["SM"]);
            m_ductPostOptFile.AddBlock ("move tap", new domRetriever<domCommandBase>(new Creator<domCommandBase>(
                ()=>
                {
                    // As with cldat 5, this command name must match the %b(...)% placeholder
                    // appended below.
                    var command = CreateCommandUser("Move in Cycle Tapping");

                    // The test searches the Drilling Cycle Type value for TAPPING rather than
                    // comparing it for equality. Both TAPPING from the tap code and RIGID_TAPPING
                    // match: indexOf gives 0 and 6. SINGLE_PECKING gives -1 and does not match.
                    m_cmdFunctions.Get("CY").Body.AppendLine("if(GetParam(\"%p(Drilling Cycle Type)%\").indexOf(\"TAPPING\") >= 0) {");
                    m_cmdFunctions.Get("CY").Body.AppendLine("  return StandardResponse(\"%b(Move in Cycle Tapping)%\");");
                    m_cmdFunctions.Get("CY").Body.AppendLine("}");
                    return command;
                })));
            m_ductPostOptFile.AddBlock ("multiaxis transition", m_optFile.Commands["MN"]);
            m_ductPostOptFile.AddBlock ("special record", null);
            // Tape end (PE) and tape start (PS) are the commands the program-end, unit and data
            // type codes feed.
            m_ductPostOptFile.AddBlock ("tape end", m_optFile.Commands["PE"]);
            m_ductPostOptFile.AddBlock ("tape segment", m_optFile.Commands["SEG"]);
            m_ductPostOptFile.AddBlock ("tape split end", m_optFile.Commands["SSE"]);
            m_ductPostOptFile.AddBlock ("tape split move", m_optFile.Commands["SMV"]);
            m_ductPostOptFile.AddBlock ("tape split start", m_optFile.Commands["SSS"]);
            m_ductPostOptFile.AddBlock ("tape start", m_optFile.Commands["PS"]);
            m_ductPostOptFile.AddBlock ("tool change", m_optFile.Commands["LT"]);
            m_ductPostOptFile.AddBlock ("tool change clear", null);
            // Tool change first (LF) and tool change (LT) are the two blocks the tool keys list.
            m_ductPostOptFile.AddBlock ("tool change first", m_optFile.Commands["LF"]);

            // The returned object is the same one now held in m_ductPostOptFile.
            return m_ductPostOptFile;
        }
    }
}
