// Stand-in for the Veltelio PostProcessor's optfile object model: the read-only views and the optfile visitor (namespace Optfile).
namespace Veltelio.Postprocessor.Dom.Optfile
{
    public interface IOptfileRO { }

    public interface IScriptRO
    {
        string Text { get; }
    }

    public interface IParameterListRO { }

    public interface IOptfileElementMapListRO { }

    public interface IOptfileElementArrayListRO { }

    public interface IParameterUserRO { }

    public interface IBlockRO { }

    public interface IBlockConditionMarkerIfRO { }

    public interface ICommandGenericRO
    {
        string Id { get; }
        domBlockList Blocks { get; }
    }

    public interface ICommandUserRO
    {
        domBlockList Blocks { get; }
    }

    /// <summary>Visits an optfile; a Start method that answers false skips what the element holds.</summary>
    public class domOptfileVisitor
    {
        public virtual bool VisitOptfileStart(IOptfileRO a_optfile) { return true; }
        public virtual bool VisitScriptStart(IScriptRO a_script) { return true; }
        public virtual bool VisitParameterListStart(IParameterListRO a_list) { return true; }
        public virtual bool VisitParameterUserStart(IParameterUserRO a_param) { return true; }
        public virtual bool VisitCommandListStart(IOptfileElementMapListRO a_list) { return true; }
        public virtual bool VisitCommandGenericStart(ICommandGenericRO a_cmd) { return true; }
        public virtual bool VisitCommandUserStart(ICommandUserRO a_cmd) { return true; }
        public virtual bool VisitBlockListStart(IOptfileElementArrayListRO a_blockList) { return true; }
        public virtual bool VisitBlockStart(IBlockRO a_block) { return true; }
        public virtual void VisitBlockConditionMarkerIf(IBlockConditionMarkerIfRO a_item) { }
        public virtual void VisitOptfileEnd(IOptfileRO a_optfile) { }
    }
}
