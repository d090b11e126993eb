// Stand-in for the Veltelio PostProcessor's optfile object model: its exception (namespace Utilities).
using System;

namespace Veltelio.Postprocessor.Utilities
{
    public class uException : Exception
    {
        public uException(string a_format, params object[] a_args) : base(string.Format(a_format, a_args)) { }
    }
}
