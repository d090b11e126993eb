/*
 * Turns an operator into its display text by reading the DescriptionAttribute on the matching enum
 * field through reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domHelper
    {
        public static string OperatorToString(eOperator a_operator)
        {
            FieldInfo fieldInfo = a_operator.GetType().GetField(Enum.GetName(typeof(eOperator), a_operator));

            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(
                fieldInfo, typeof(DescriptionAttribute));

            // An operator field without a Description attribute makes this throw
            // NullReferenceException.
            return attribute.Description;
        }
    }
}
