// Stand-in for the Veltelio PostProcessor's optfile object model: parameters, their values and formats (namespace Optfile).
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Fundamental;

namespace Veltelio.Postprocessor.Dom.Optfile
{
    public class domParameterBase : domIdentified<IChild>
    {
        private domParameterValueBase m_value;

        public domParameterBase(string a_id, string a_name, domParameterValueBase a_value, domFormat a_format) : base(a_id, a_name)
        {
            ParameterValue = a_value;
            Format = a_format;
        }

        public domFormat Format { get; set; }
        public eIncrementality Incremental { get; set; }
        public bool IsReadOnly { get; set; }
        public string Prefix { get; set; } = string.Empty;
        public eNcbUnits Units { get; set; }
        public eValueType ValueType { get { return m_value.ValueType; } }
        public bool IsInitialised { get { return m_value.InitialValue != null; } }

        public domParameterValueBase ParameterValue
        {
            get { return m_value; }
            set
            {
                m_value = value;
                m_value.Parent = this;
            }
        }
    }

    public class domParameterUser : domParameterBase, IParameterUserRO
    {
        public domParameterUser(string a_id, string a_name, domParameterValueBase a_value, domFormat a_format) : base(a_id, a_name, a_value, a_format) { }
    }

    public class domParameterDrilling : domParameterBase
    {
        public domParameterDrilling(string a_id, string a_name, domParameterValueBase a_value, domFormat a_format) : base(a_id, a_name, a_value, a_format) { }

        public eOrigin Origin { get; set; }
    }

    public class domParameterAxis : domParameterBase
    {
        public domParameterAxis(string a_id, string a_name, domParameterValueBase a_value, domFormat a_format) : base(a_id, a_name, a_value, a_format) { }
    }

    public class domParameterValueBase
    {
        public domParameterValueBase(eValueType a_type, object a_default)
        {
            ValueType = a_type;
            DefaultValue = a_default;
        }

        public eValueType ValueType { get; private set; }
        public object DefaultValue { get; private set; }
        public object InitialValue { get; set; }
        public bool FirstOutput { get; set; }
        public eInitialisationType InitialisationType { get; set; }
        public domParameterBase Parent { get; set; }
        public bool IsGroup { get { return this is domParameterValueGroup; } }
        public bool IsReal { get { return ValueType == eValueType.Real || ValueType == eValueType.Float || ValueType == eValueType.Distance; } }
        public bool IsString { get { return ValueType == eValueType.String || ValueType == eValueType.Text; } }
    }

    public class domParameterValueGroup : domParameterValueBase
    {
        public domParameterValueGroup(string a_default) : base(eValueType.Switch, a_default) { }

        public domGroupStates States { get; } = new domGroupStates();
    }

    public class domGroupState
    {
        public domGroupState(string a_name, string a_value)
        {
            Name = a_name;
            Value = a_value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>The states of a group parameter by name.</summary>
    public class domGroupStates : Dictionary<string, domGroupState>
    {
        public void Add(domGroupState a_state) { Add(a_state.Name, a_state); }

        public string GetKeyByValue(string a_value)
        {
            foreach (domGroupState state in Values)
            {
                if (state.Value == a_value)
                    return state.Name;
            }
            return null;
        }
    }

    public class domParameterFactory
    {
        public domGroupState CreateGroupState(string a_name) { return new domGroupState(a_name, string.Empty); }

        public domGroupState CreateGroupState(string a_name, string a_value) { return new domGroupState(a_name, a_value); }

        public domParameterValueBase CreateParameterValue(eValueType a_type)
        {
            return new domParameterValueBase(a_type, a_type == eValueType.String || a_type == eValueType.Text ? (object)string.Empty : 0d);
        }

        public domParameterValueGroup CreateParameterValueGroup(string[] a_states, string a_default)
        {
            domParameterValueGroup group = new domParameterValueGroup(a_default);
            foreach (string state in a_states)
                group.States.Add(CreateGroupState(state));
            return group;
        }

        public domParameterUser CreateParameterUser(domGuid a_guid, string a_name, domParameterValueBase a_value, eNcbUnits a_units)
        {
            return new domParameterUser(a_guid.ToString(), a_name, a_value, null) { Units = a_units };
        }

        public domParameterUser CreateParameterUser(domGuid a_guid, string a_name, eValueType a_type, eNcbUnits a_units, string a_description)
        {
            return CreateParameterUser(a_guid, a_name, CreateParameterValue(a_type), a_units);
        }
    }

    public class domFormatUnits
    {
        public int DecimalPlaces { get; set; } = 3;
        public double ScaleFactor { get; set; } = 1;
        public string ZeroString { get; set; } = "0";

        public domFormatUnits Clone() { return (domFormatUnits)MemberwiseClone(); }
    }

    public class domFormat
    {
        public domFormat(string a_name) { Name = a_name; }

        public string Name { get; private set; }
        public bool DecimalSeparator { get; set; }
        public eDecimalZero DecimalZero { get; set; }
        public eDependency Dependency { get; set; }
        public int Exponent { get; set; }
        public domFormatUnits Imperial { get; private set; } = new domFormatUnits();
        public domFormatUnits Metric { get; private set; } = new domFormatUnits();
        public eIntegerZero IntegerZero { get; set; }
        public bool LeadingZeros { get; set; }
        public eOutputToTape OutputToTape { get; set; }
        public eSignOutput SignOutput { get; set; }
        public eTextCase TextCase { get; set; }
        public bool TrailingZeros { get; set; }
        public int Width { get; set; } = 9;
        public eWidthMode WidthMode { get; set; }

        /// <summary>A copy of this format under another name.</summary>
        public domFormat Clone(string a_name)
        {
            domFormat copy = (domFormat)MemberwiseClone();
            copy.Name = a_name;
            copy.Imperial = Imperial.Clone();
            copy.Metric = Metric.Clone();
            return copy;
        }
    }
}
