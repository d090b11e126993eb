/*
 * Builds a DuctPost option file in memory the way a reader would fill it, converts it and prints
 * the result, then runs a complexity assessment over it. The static helpers wrap the construction
 * of expressions and block items, and Key, Code and Word all look their names up in the shared
 * s_file. That field must therefore be assigned before any of them is called. Main sets the flags,
 * word formats, word order and block contents first, and calls ConvertOptfile only after all of
 * that. ConvertOptfile takes no argument, so the converter works on the file it created itself.
 * Describe turns each converted block into one line of text.
 */
using System;
using System.Linq;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Optfile;

// Builds a small DuctPost option file as a reader would, converts it and prints the optfile's commands and script.
class Program
{
    /// <summary>
    /// Holds null until Main assigns it from the converter, so Key, Code and Word cannot run before
    /// that point.
    /// </summary>
    static domDuctPostOptFile s_file;

    static IExpression Var(string a_name) { return new domExpressionVariable { Name = a_name }; }
    static IExpression Val(object a_value) { return new domExpressionValue { Value = a_value }; }
    static IExpression Bin(IExpression a_first, eOperator a_operator, IExpression a_second) { return new domExpressionBinary { First = a_first, Operator = a_operator, Second = a_second }; }
    /// <summary>
    /// Wraps the key object already registered in the file under this name rather than creating a
    /// new key.
    /// </summary>
    static domDuctPostBlockItem Key(string a_name) { return new domDuctPostBlockItemKey(s_file.Keys[a_name]); }
    static domDuctPostBlockItem Code(string a_name) { return new domDuctPostBlockItemCode(s_file.Codes[a_name]); }
    static domDuctPostBlockItem Text(string a_text) { return new domDuctPostBlockItemText(a_text); }

    static domDuctPostBlockItem Word(string a_name, IExpression a_value)
    {
        // The word reference comes from the file's word table, and the expression is set on the
        // item's own Value holder.
        var item = new domDuctPostBlockItemWord(s_file.Words[a_name]);
        item.Value.Expression = a_value;
        return item;
    }

    // one line of items
    static void Line(domDuctPostBlockElementList a_elements, params domDuctPostBlockItem[] a_items)
    {
        // The second argument is true only for the first item, which is how each call to Line
        // begins its own line and appends the remaining items to it.
        for (int i = 0; i < a_items.Length; i++)
            a_elements.AddItem(a_items[i], i == 0);
    }

    static void Main()
    {
        var converter = new domDuctPostConverter();
        s_file = converter.CreateDuctpostOptfile();
        s_file.FileName = "example.opt";
        // Flag values are stored as doubles, hence the d suffix.
        s_file.Flags["block start"] = 10d;
        s_file.Flags["block increment"] = 10d;
        s_file.Flags["tool reset coordinate"] = 1d;
        s_file.Words["X"].AddKeyValue("decimal point", "true");
        s_file.Words["Y"].AddKeyValue("decimal point", "true");
        s_file.Words["Z"].AddKeyValue("decimal point", "true");
        s_file.Words["N"].AddKeyValue("address width", "1");
        s_file.WordOrder.AddRange(new[] { "N", "G1", "G5", "G6", "X", "Y", "Z", "I", "J", "K", "R", "F", "S", "T", "M1", "M2", "E", "L", "msg" });

        domDuctPostBlockElementList tapeStart = s_file.Blocks["tape start"].Elements;
        Line(tapeStart, Text("%"));
        Line(tapeStart, Key("blocknumber"), Code("absolute data"), Word("G6", Val(21)));

        // Both tool change blocks receive identical content from this loop.
        foreach (string block in new[] { "tool change first", "tool change" })
        {
            domDuctPostBlockElementList toolChange = s_file.Blocks[block].Elements;
            Line(toolChange, Key("blocknumber"), Key("tool number"), Code("change tool"));
            Line(toolChange, Key("spindle"), Code("spindle on cw"), Word("M2", new domExpressionMapper { Name = "S" }));
            // The condition reads as (swa or swb) and toolnumber > 1; when it holds, E is output
            // with the tool name indexed by nexttoolpath.
            var comment = new domDuctPostBlockElementIf();
            Line(comment.CreateSection(Bin(Bin(Var("swa"), eOperator.Or, Var("swb")), eOperator.And, Bin(Var("toolnumber"), eOperator.Greater, Val(1d)))),
                Word("E", new domExpressionIndexer { Name = "toolname", Index = Var("nexttoolpath") }));
            // Adding the if element before the next Line call places it between the spindle line
            // and the call to pecking.
            toolChange.Add(comment);
            // The call refers to pecking only by name; the pecking block itself is added to the
            // file further down in Main.
            Line(toolChange, new domDuctPostBlockItemCallBlock("+pecking"));
        }

        Line(s_file.Blocks["move rapid"].Elements, Key("blocknumber"), Code("rapid"), Key("x coordinate"), Key("y coordinate"), Key("z coordinate"));
        Line(s_file.Blocks["move linear"].Elements, Key("blocknumber"), Code("linear"), Key("x coordinate"), Key("y coordinate"), Key("z coordinate"), Key("feedrate"));
        Line(s_file.Blocks["move circle"].Elements, Key("blocknumber"), Code("circle cw"), Key("x coordinate"), Key("y coordinate"), Key("key i"), Key("key j"), Key("key k"));

        var cycles = new domDuctPostBlockElementIf();
        // Each CreateSection call adds one more conditional branch to the same if element, here
        // one for cycle 1 and one for cycle 3.
        Line(cycles.CreateSection(Bin(Var("cycle"), eOperator.Equal, Val(1d))), Key("blocknumber"), Code("deep drill 2"), Key("drill peck depth"));
        Line(cycles.CreateSection(Bin(Var("cycle"), eOperator.Equal, Val(3d))), Key("blocknumber"), Code("tap"), Word("R", Var("clearplane")));
        s_file.Blocks["cycle start"].Elements.Add(cycles);

        var toolpathEnd = new domDuctPostBlockElementIf();
        Line(toolpathEnd.CreateSection(Bin(Var("specialrecordcode"), eOperator.Equal, Val(99d))), Text("(END OF TOOLPATH)"));
        s_file.Blocks["special record"].Elements.Add(toolpathEnd);

        var pecking = new domDuctPostBlock("pecking", true);
        Line(pecking.Elements, new domDuctPostBlockItemEdit("rna", 2.5), new domDuctPostBlockItemSet("swa", true), new domDuctPostBlockItemResetCounter());
        s_file.Blocks.Add("pecking", pecking);

        domDuctPostBlockElementList tapeEnd = s_file.Blocks["tape end"].Elements;
        // The repeat count is the expression inta + 1.
        var repeat = new domDuctPostBlockElementRepeat(Bin(Var("inta"), eOperator.Plus, Val(1d)));
        Line(repeat.Elements, Key("blocknumber"), Word("L", Var("loopcounter")));
        tapeEnd.Add(repeat);
        var unfinished = new domDuctPostBlockElementIf();
        // When swb is not set, the section raises this error; otherwise the else branch outputs
        // the end-of-program code.
        Line(unfinished.CreateSection(new domExpressionUnary { Operator = eOperator.Not, Subexpression = Var("swb") }), new domDuctPostBlockItemError("switch b never set"));
        Line(unfinished.ElseElements, Key("blocknumber"), Code("end of prog"));
        tapeEnd.Add(unfinished);
        Line(tapeEnd, Text("%"));

        domOptfile optfile = converter.ConvertOptfile();

        // Commands with an empty block list are skipped, so only commands the conversion filled
        // are printed.
        foreach (domCommandBase command in optfile.Commands.Values.Where(c => c.Blocks.Count > 0))
        {
            Console.WriteLine("{0} '{1}' {2}", command.Id, command.Name, command.State);
            foreach (domBlock block in command.Blocks)
                Console.WriteLine("  " + Describe(block));
        }
        Console.WriteLine();
        Console.WriteLine(optfile.Script.Text);

        var assessor = new domOptfileComplexityAssessor();
        // The assessor is filled by visiting the optfile, so its criteria and totals are read only
        // after Accept returns.
        optfile.Accept(assessor);
        foreach (domOptfileComplexityCriterion criterion in assessor.Criterions.Values)
            Console.WriteLine("{0}: {1} (limit {2}{3})", criterion.Id, criterion.Quality, criterion.Limit, criterion.LimitExceeded ? ", exceeded" : "");
        Console.WriteLine("weight {0}, limits exceeded {1}, critical limit exceeded {2}", assessor.OptfileWeight, assessor.NumberOfExceededLimits, assessor.CriticalLimitExceeded);
    }

    static string Describe(domBlock a_block)
    {
        // The inner test labels a marker "if" when it is a domBlockConditionMarkerIf and "else if"
        // otherwise.
        if (a_block is domBlockConditionMarkerElseIf condition)
            return (condition is domBlockConditionMarkerIf ? "if " : "else if ") + condition.Expression;
        if (a_block is domBlockNestedCommand nested)
            return "command '" + nested.Command.Name + "'";
        // Any remaining condition marker that is not an else marker is printed as "end if".
        if (a_block.IsConditionMarker)
            return a_block is domBlockConditionMarkerElse ? "else" : "end if";
        // A parameter prints as name=Type(Value) followed directly by its OutputToTape value with
        // no separator, text is quoted, a null item prints "null", and any other item prints its
        // type name.
        return string.Join(" ", a_block.Select(item =>
            item is domBlockItemParameter parameter ? parameter.Reference.Name + "=" + parameter.ValueHolder.Type + "(" + parameter.ValueHolder.Value + ")" + parameter.OutputToTape :
            item is domBlockItemText text ? "'" + text.Text + "'" : item == null ? "null" : item.GetType().Name));
    }
}
