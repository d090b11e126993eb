// Stand-in for the Veltelio PostProcessor's optfile object model: block lists, blocks and block items (namespace Optfile).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veltelio.Postprocessor.Dom.Optfile
{
    public interface IBlockItem
    {
        void RemoveItselfFromParent();
    }

    public interface IReferring
    {
        object Reference { get; }
    }

    public class domLink
    {
        public domLink(domParameterBase a_parameter) { Parameter = a_parameter; }

        public domParameterBase Parameter { get; private set; }
    }

    /// <summary>The parameters that an item's output depends on.</summary>
    public class domLinkList : List<domLink>
    {
        public bool ContainsKey(string a_parameterId) { return Exists(a_link => a_link.Parameter.Id == a_parameterId); }
    }

    public class domBlockItemBase : IBlockItem, IReferring
    {
        public eOutputToTape OutputToTape { get; set; }
        public eDependency Dependency { get; set; }
        public domLinkList Links { get; private set; } = new domLinkList();
        public domBlock Parent { get; set; }
        /// <summary>The parameter that the item outputs, if any.</summary>
        public domParameterBase Reference { get; protected set; }
        object IReferring.Reference { get { return Reference; } }

        public void RemoveItselfFromParent() { Parent.Remove(this); }

        public domBlockItemBase Clone()
        {
            domBlockItemBase copy = (domBlockItemBase)MemberwiseClone();
            copy.Links = new domLinkList();
            copy.Links.AddRange(Links);
            copy.Parent = null;
            return copy;
        }
    }

    public class domBlockItemText : domBlockItemBase
    {
        public domBlockItemText(string a_text) { Text = a_text; }

        public string Text { get; set; }
    }

    public class domBlockItemCommentStart : domBlockItemBase { }

    public class domBlockItemCommentEnd : domBlockItemBase { }

    public class domParameterValueHolderBase
    {
        public domParameterValueHolderBase(eParameterValueHolderType a_type, object a_value)
        {
            Type = a_type;
            Value = a_value;
        }

        public eParameterValueHolderType Type { get; private set; }
        public object Value { get; set; }
    }

    public class domBlockItemParameter : domBlockItemBase
    {
        public domBlockItemParameter(domParameterBase a_parameter, domParameterValueHolderBase a_valueHolder)
        {
            Reference = a_parameter;
            ValueHolder = a_valueHolder;
        }

        public domParameterValueHolderBase ValueHolder { get; set; }
        public eBlockItemPosition PositionType { get; set; }
        public int PositionValue { get; set; }
        public eIncrementality Incremental { get; set; }
    }

    /// <summary>One output line: its items in order.</summary>
    public class domBlock : Collection<IBlockItem>, IBlockRO
    {
        public bool Disabled { get; set; }
        public virtual bool IsConditionMarker { get { return false; } }
        public bool IsEmpty { get { return Count == 0; } }

        protected override void InsertItem(int a_index, IBlockItem a_item)
        {
            base.InsertItem(a_index, a_item);
            if (a_item is domBlockItemBase item)
                item.Parent = this;
        }

        public domBlock Clone()
        {
            domBlock copy = CreateEmpty();
            copy.Disabled = Disabled;
            foreach (IBlockItem item in this)
                copy.Add(item is domBlockItemBase itemBase ? itemBase.Clone() : item);
            return copy;
        }

        protected virtual domBlock CreateEmpty() { return new domBlock(); }
    }

    public class domBlockConditionMarkerElseIf : domBlock
    {
        protected readonly domParameterList m_parameters;

        public domBlockConditionMarkerElseIf(domParameterList a_parameters, string a_expression)
        {
            m_parameters = a_parameters;
            Expression = a_expression;
        }

        public override bool IsConditionMarker { get { return true; } }
        public string Expression { get; set; }
        public string UiExpression { set { Expression = domExpressionHelper.ConvertFromUiCompatible(value, m_parameters, "GetParam"); } }

        protected override domBlock CreateEmpty() { return new domBlockConditionMarkerElseIf(m_parameters, Expression); }
    }

    public class domBlockConditionMarkerIf : domBlockConditionMarkerElseIf, IBlockConditionMarkerIfRO
    {
        public domBlockConditionMarkerIf(domParameterList a_parameters, string a_expression) : base(a_parameters, a_expression) { }

        protected override domBlock CreateEmpty() { return new domBlockConditionMarkerIf(m_parameters, Expression); }
    }

    public class domBlockConditionMarkerElse : domBlock
    {
        public override bool IsConditionMarker { get { return true; } }

        protected override domBlock CreateEmpty() { return new domBlockConditionMarkerElse(); }
    }

    public class domBlockConditionMarkerEndIf : domBlock
    {
        public override bool IsConditionMarker { get { return true; } }

        protected override domBlock CreateEmpty() { return new domBlockConditionMarkerEndIf(); }
    }

    /// <summary>A block that outputs another command.</summary>
    public class domBlockNestedCommand : domBlock
    {
        public domBlockNestedCommand(domCommandBase a_command) { Command = a_command; }

        public domCommandBase Command { get; private set; }
        public bool AdvancedMode { get; set; }

        protected override domBlock CreateEmpty() { return new domBlockNestedCommand(Command) { AdvancedMode = AdvancedMode }; }
    }

    public class domBlockList : List<domBlock>, IOptfileElementArrayListRO
    {
        /// <summary>The command that owns the list.</summary>
        public object Parent { get; set; }
        public bool IsEmpty { get { return Count == 0; } }
        public ICollection<IBlockItem> Items { get { return this.SelectMany(a_block => a_block).ToList(); } }
        public domBlock Last { get { return this[Count - 1]; } }

        public object Clone()
        {
            domBlockList copy = new domBlockList { Parent = Parent };
            foreach (domBlock block in this)
                copy.Add(block.Clone());
            return copy;
        }

        /// <summary>Drops the links to parameters that the item's block does not output.</summary>
        public void RemoveDeadLinks()
        {
            foreach (domBlock block in this)
            {
                foreach (domBlockItemBase item in block.OfType<domBlockItemBase>())
                    item.Links.RemoveAll(a_link => !block.OfType<domBlockItemParameter>().Any(a_param => a_param.Reference == a_link.Parameter));
            }
        }
    }

    public class domBlockListFactory
    {
        public domBlockList CreateBlockList() { return new domBlockList(); }
        public domBlock CreateBlock() { return new domBlock(); }
        public domBlockItemBase CreateBlockItemCommentStart() { return new domBlockItemCommentStart(); }
        public domBlockItemBase CreateBlockItemCommentEnd() { return new domBlockItemCommentEnd(); }
        public domBlockItemText CreateBlockItemText(string a_text) { return new domBlockItemText(a_text); }

        public domBlockItemText CreateBlockItemText(string a_text, domLinkList a_links)
        {
            domBlockItemText item = new domBlockItemText(a_text);
            item.Links.AddRange(a_links);
            return item;
        }

        public domBlockItemParameter CreateBlockItemParameter(domParameterBase a_parameter) { return new domBlockItemParameter(a_parameter, CreateParameterValueHolderNull()); }
        public domBlockItemParameter CreateBlockItemParameter(domParameterBase a_parameter, domParameterValueHolderBase a_valueHolder) { return new domBlockItemParameter(a_parameter, a_valueHolder); }
        public domParameterValueHolderBase CreateParameterValueHolder(eParameterValueHolderType a_type, object a_value) { return new domParameterValueHolderBase(a_type, a_value); }
        public domParameterValueHolderBase CreateParameterValueHolderNull() { return new domParameterValueHolderBase(eParameterValueHolderType.Null, null); }
        public domBlockNestedCommand CreateBlockNestedCommand(domCommandBase a_command) { return new domBlockNestedCommand(a_command); }
        public domBlockConditionMarkerIf CreateConditionMarkerIf(domParameterList a_parameters, domCommandList a_commands, string a_expression) { return new domBlockConditionMarkerIf(a_parameters, a_expression); }
        public domBlockConditionMarkerElseIf CreateConditionMarkerElseIf(domParameterList a_parameters, domCommandList a_commands, string a_expression) { return new domBlockConditionMarkerElseIf(a_parameters, a_expression); }
        public domBlock CreateConditionMarkerElse() { return new domBlockConditionMarkerElse(); }
        public domBlock CreateConditionMarkerEndIf() { return new domBlockConditionMarkerEndIf(); }
        public domLink CreateLink(bool a_bTarget, domParameterBase a_parameter) { return new domLink(a_parameter); }
        public domLinkList CreateLinkList() { return new domLinkList(); }
    }

    public static class domExpressionHelper
    {
        /// <summary>Turns the parameter names of an expression, %p(Name)%, into the ids that the optfile stores, %pr(Id)%.</summary>
        public static string ConvertFromUiCompatible(string a_uiExpression, domParameterList a_parameters, string a_getParamFunction)
        {
            return Regex.Replace(a_uiExpression, @"%p\((.*?)\)%", a_match =>
                a_parameters.ByName.ContainsKey(a_match.Groups[1].Value) ? "%pr(" + a_parameters.ByName[a_match.Groups[1].Value].Id + ")%" : a_match.Value);
        }
    }
}
