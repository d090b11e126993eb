/*
 * Converts a parsed DuctPost option file (m_ductPostOptFile) into a new optfile (m_optFile) by
 * visiting the source with this object as the visitor. The constructor creates a blank optfile and
 * puts a coordinate-hold call into the body text of each move command. During the visit,
 * per-command script text builds up in m_cmdFunctions. AssignCommandResponseFunctions then turns
 * every entry with a non-empty body into a script function and enables its command.
 * SetFormatProperties maps a word's separate metric and imperial formats onto one parameter
 * format, and sends a notification when the two disagree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Utilities;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter
        : IDPOptfileVisitor, IExpressionVisitor
    {
        #region Attributes

        /// <summary>
        /// Scratch text for each command, keyed by command id, held as start, body and end
        /// sections. An entry is removed once it has been written out as a script function.
        /// </summary>
        private domCommandFunctionRepresentations m_cmdFunctions = new domCommandFunctionRepresentations();
        private List<string> m_paramsToToolChangeReset = new List<string>();
        private domBlock m_toolChangeFinalBlock = new domBlock();

        private string m_sCurrentBlock = string.Empty;

        /// <summary>
        /// Each id here gets "HoldCoordinatesStart();" put into its body by the constructor.
        /// Because those bodies are not empty, AssignCommandResponseFunctions will emit functions
        /// for them. "CY" is also listed among the drilling commands.
        /// </summary>
        protected string[] m_commandsMoves = { "BR", "RM", "LM", "SM", "CI", "KC", "JC", "IC", "ARC", "FR", "CY" };
        protected string[] m_commandsCircular = { "CI", "KC", "JC", "IC", "ARC" };
        protected string[] m_commandsTools = { "LF", "LT" };
        protected string[] m_commandsCoolant = { "CO", "CR" };
        protected string[] m_commandsSpindle = { "ON", "OF" };
        protected string[] m_commandsCompensation = { "CC", "FC" };
        protected string[] m_commandsDrilling = new[] {
			"SY", "CS", "CD", "CE", "CB", "CT", "CA", "CTL", "CAL", "CH", "CG",
			"BA", "BB", "BC", "BD", "BE",
			"SA", "SC", "SD", "SF", "SG", "SH", "SI", "SJ", "SK", "SL",
			"UCC", "UCW", "DCC", "CY", "EY"

		};

        private List<string> m_codeConflictSolvers = new List<string>();

        private List<domCommandBase> m_ppFunList = new List<domCommandBase>();

        private SortedList<string, domRetriever<string>> m_minorWordHandlers = new SortedList<string, domRetriever<string>>();
        private SortedList<string, domExpressionHandler> m_mapExpressionToScript = new SortedList<string, domExpressionHandler>();
        private StringBuilder m_sbExpression = new StringBuilder();
        private SortedList<string, domRetriever<domParameterBase>> m_predefinedExpression = new SortedList<string, domRetriever<domParameterBase>>();
        #endregion

        #region Constructor
        /// <summary>
        /// Uses a fresh notification manager, so warnings raised during conversion go only to that
        /// instance.
        /// </summary>
        public domDuctPostConverter()
            : this( new domNotificationManager() )
        {
        }

        /// <summary>
        /// The notification manager and the blank optfile must be assigned before
        /// m_paramFixInitInScript is created, because both are passed to it.
        /// </summary>
        public domDuctPostConverter( domNotificationManager a_notificationManager )
        {
            m_notificationManager = a_notificationManager;
            m_optFile = CreateBlankOptfile();
            m_paramFixInitInScript = new domParamFixInitInScript( m_optFile, m_notificationManager );

            // Generate common functions
            foreach ( string s in m_commandsMoves )
            {
                m_cmdFunctions.Get( s ).Body.AppendLine( "  HoldCoordinatesStart();" );
            }
        }
        #endregion

        #region Internal Members

        private eIncrementality m_incrementality = (eIncrementality)( -1 );
        private eIncrementality m_incrementalityDefault = (eIncrementality)( -1 );


        /// <summary>
        /// The keys are copied to an array first because AssignCommandResponseFunction removes
        /// entries from m_cmdFunctions. The loop therefore never walks the live key collection
        /// while it shrinks. Entries whose body is empty are skipped and stay in storage, even if
        /// they hold start or end text.
        /// </summary>
        private void AssignCommandResponseFunctions()
        {
            string[] keys = new string[m_cmdFunctions.Keys.Count];
            m_cmdFunctions.Keys.CopyTo( keys, 0 );

            foreach ( string s in keys )
            {
                if ( !m_cmdFunctions.Get( s ).IsEmpty( domCommandFunctionRepresentaion.eSbType.Body ) )
                {
                    AssignCommandResponseFunction( s, "StandardResponse();" );
                    m_optFile.Commands[s].State = eCommandState.Enabled;
                }
            }
        }

        /// <summary>
        /// Wraps the stored text in a named script function and appends it to the optfile script.
        /// The function name is the command's name with spaces and hyphens removed, so "Tool-Change
        /// Start" becomes "ToolChangeStart". a_sId must be a key of m_optFile.Commands.
        /// </summary>
        private void AssignCommandResponseFunction( string a_sId, string a_sFinalText )
        {
            string sName = m_optFile.Commands[a_sId].Name.Replace( " ", "" ).Replace( "-", "" );

            string sScript = Environment.NewLine + "function " + sName + "()" + Environment.NewLine + "{" + Environment.NewLine;

            bool hasStartText = false;
            if ( !m_cmdFunctions.Get( a_sId ).IsEmpty( domCommandFunctionRepresentaion.eSbType.Start ) )
            {
                sScript += m_cmdFunctions.Get( a_sId ).Start;
                hasStartText = true;
            }

            sScript += m_cmdFunctions.Get( a_sId ).Body;
            // Four layouts follow. With both start and end text, the start text must already
            // declare sRes, because a_sFinalText is added to it. With end text only, sRes is
            // declared here. With start text only, a_sFinalText is added to sRes in the return
            // line. With neither, a_sFinalText is returned directly.
            if ( !m_cmdFunctions.Get( a_sId ).IsEmpty( domCommandFunctionRepresentaion.eSbType.End ) )
            {
                if ( hasStartText )
                {
                    sScript += Environment.NewLine + "sRes += " + a_sFinalText + ";" + Environment.NewLine;
                }
                else
                {
                    sScript += Environment.NewLine + "var sRes = " + a_sFinalText + ";" + Environment.NewLine;
                }

                sScript += m_cmdFunctions.Get( a_sId ).End;
                sScript += Environment.NewLine + "return sRes;" + Environment.NewLine + "}" + Environment.NewLine;
            }
            else if ( hasStartText )
            {
                sScript += Environment.NewLine + "return sRes +" + a_sFinalText + Environment.NewLine + "}" + Environment.NewLine;
            }
            else
            {
                sScript += Environment.NewLine + "return " + a_sFinalText + Environment.NewLine + "}" + Environment.NewLine;
            }


            // Setting Advanced to the function name ties the command to the script function that
            // was just appended.
            m_optFile.Script.AppendUiText( sScript );
            m_optFile.Commands[a_sId].Advanced = sName;
            m_optFile.Commands[a_sId].State = eCommandState.Enabled;

            // clear temp storage
            m_cmdFunctions.Remove( a_sId );
        }

        /// <summary>
        /// An existing parameter is returned by name. The "as" cast gives null if that name belongs
        /// to a parameter that is not a user parameter. The lookup uses a_sName as given, but a new
        /// parameter is stored under the name returned by CorrectUserName.
        /// </summary>
        private domParameterUser CreateUserParameter( string a_sName, eValueType a_valueType = eValueType.Real )
        {
            if ( m_optFile.Parameters.ByName.ContainsKey( a_sName ) )
                return ( m_optFile.Parameters.ByName[a_sName] as domParameterUser );

            domParameterUser retVal = domFactory<domParameterFactory>.Instance.CreateParameterUser( domGuid.Create(), m_optFile.Parameters.CorrectUserName( a_sName ), a_valueType, eNcbUnits.Dependent, "" );
            m_optFile.Parameters.Add( retVal );
            retVal.Format = m_optFile.Formats["0"];
            return retVal;
        }

        /// <summary>
        /// Makes a string parameter whose value group is OFF/ON, starting at OFF. If a parameter
        /// with this name already exists, it is returned unchanged and no value group is applied.
        /// </summary>
        private domParameterUser CreateSwitchParameter( string a_name )
        {
            if ( m_optFile.Parameters.ByName.ContainsKey( a_name ) )
                return m_optFile.Parameters.ByName[a_name] as domParameterUser;

            domParameterUser retVal = CreateUserParameter( a_name, eValueType.String );
            retVal.ParameterValue = domFactory<domParameterFactory>.Instance.CreateParameterValueGroup( new string[] { "OFF", "ON" }, "OFF" );
            return retVal;
        }

        /// <summary>
        /// When the two values match, the metric one is returned and no notification is sent.
        /// Otherwise the "units" flag chooses between them, and a warning is sent either way. For
        /// example, a field width of 8 metric and 9 imperial with units "imperial" gives 9 plus a
        /// warning. Comparison uses Equals on the metric value.
        /// </summary>
        private T GetFormatPropertyValue<T>( T a_metricValue, T a_imperialValue, string a_sWord, string a_propertyName )
        {
            if ( a_metricValue.Equals( a_imperialValue ) )
                return a_metricValue;

            T retVal = a_metricValue;
            if ( m_ductPostOptFile.Flags["units"].ToString().Equals( "imperial" ) )
                retVal = a_imperialValue;

            // user notification
            ThrowWarning( "property '{0}' of '{1}' word varies for metric and imperial parts", a_propertyName, a_sWord );

            return retVal;
        }


        /// <summary>
        /// Despite its name, this sends a translation notification and returns; it raises no
        /// exception. a_description is a string.Format pattern, so any literal braces in it must be
        /// doubled.
        /// </summary>
        private void ThrowWarning( string a_description, params object[] a_params )
        {
            m_notificationManager.Notify( domNotifier.CreateNotification( eContext.Translation, eAction.TranslationFormat, string.Format( a_description, a_params ) ) );
        }

        /// <summary>
        /// Every property is resolved through GetFormatPropertyValue. A word whose metric and
        /// imperial settings differ therefore takes the active unit system's value and produces one
        /// warning per differing property.
        /// </summary>
        private void SetFormatProperties( domWord a_word )
        {
            // parameter
            domParameterBase parameter = a_word.Parameter;
            parameter.IsReadOnly = false;

            // format
            domFormat format = CreateFormat( parameter );
            format.Imperial.DecimalPlaces = Math.Min( 9, a_word.ImperialFormat.DecimalPlaces );
            format.Metric.DecimalPlaces = Math.Min( 9, a_word.MetricFormat.DecimalPlaces );

            AuxFixFormatDecimalPlaces( a_word, format );

            // The scale factor is the factor divided by the divisor, so a factor of 1000 with a
            // divisor of 10 gives 100.
            format.Imperial.ScaleFactor = a_word.ImperialFormat.ScaleFactor / a_word.ImperialFormat.ScaleDivisor;
            format.Metric.ScaleFactor = a_word.MetricFormat.ScaleFactor / a_word.MetricFormat.ScaleDivisor;

            format.DecimalSeparator = GetFormatPropertyValue( a_word.MetricFormat.DecimalPoint, a_word.ImperialFormat.DecimalPoint, a_word.Name, "decimal point" );
            format.LeadingZeros = GetFormatPropertyValue( a_word.MetricFormat.LeadingZeros, a_word.ImperialFormat.LeadingZeros, a_word.Name, "leading zeros" );
            format.TrailingZeros = GetFormatPropertyValue( a_word.MetricFormat.TrailingZeros, a_word.ImperialFormat.TrailingZeros, a_word.Name, "trailing zeros" );

            parameter.Prefix = GetFormatPropertyValue( a_word.MetricFormat.AddressLetter, a_word.ImperialFormat.AddressLetter, a_word.Name, "address letter" );
            format.Width = GetFormatPropertyValue( a_word.MetricFormat.FieldWidth, a_word.ImperialFormat.FieldWidth, a_word.Name, "field width" );

            if ( !parameter.ParameterValue.IsString )
            {
                // Numeric values are limited to a width of 16; string values keep their full
                // width.
                format.Width = Math.Min( 16, format.Width );
            }

            switch ( GetFormatPropertyValue( a_word.MetricFormat.Sign, a_word.ImperialFormat.Sign, a_word.Name, "sign" ) )
            {
                case "always":
                    format.SignOutput = eSignOutput.OutputAlways;
                    break;
                case "if negative":
                    format.SignOutput = eSignOutput.OutputWhenNegative;
                    break;
                default:
                    format.SignOutput = eSignOutput.OutputNever;
                    break;
            }

            // When a width of 15 or more is filled with leading zeros, sign output is turned off.
            if ( format.LeadingZeros && format.Width >= 15 )
            {
                format.SignOutput = eSignOutput.OutputNever;
            }

            format.Exponent = Math.Min( 2, GetFormatPropertyValue( a_word.MetricFormat.ExponentWidth, a_word.ImperialFormat.ExponentWidth, a_word.Name, "exponent width" ) );
            if ( GetFormatPropertyValue( a_word.MetricFormat.UpperCase, a_word.ImperialFormat.UpperCase, a_word.Name, "upper case" ) )
                format.TextCase = eTextCase.Upper;

            // fix address letter to have right width
            int intAddressWidth = GetFormatPropertyValue( a_word.MetricFormat.AddressWidth, a_word.ImperialFormat.AddressWidth, a_word.Name, "address width" );
            if ( parameter.Prefix.Length < intAddressWidth )
                parameter.Prefix = parameter.Prefix.PadRight( intAddressWidth );
            else if ( parameter.Prefix.Length > intAddressWidth )
                parameter.Prefix = parameter.Prefix.Substring( 0, intAddressWidth );

            bool bModal = GetFormatPropertyValue( a_word.MetricFormat.GetModal( a_word, m_blockOrder ), a_word.ImperialFormat.GetModal( a_word, m_blockOrder ), a_word.Name, "modal" );
            bool bPerm = GetFormatPropertyValue( a_word.MetricFormat.GetPermanent( a_word ), a_word.ImperialFormat.GetPermanent( a_word ), a_word.Name, "permanent" );

            // if modal or system word other than the block number
            if ( bModal || ( a_word.IsSystem && a_word != m_ductPostOptFile.Keys["blocknumber"].Word ) )
            {
                format.OutputToTape = eOutputToTape.Conditional;
                if ( bPerm && a_word.Name != "G1" && m_blockOrder && a_word.IsSystem )
                    format.OutputToTape = eOutputToTape.Always;
            }
            else
            {
                format.OutputToTape = eOutputToTape.Always;
            }

            if ( bPerm || a_word == m_ductPostOptFile.Keys["blocknumber"].Word )
                format.Dependency = eDependency.Dependent;
            else
                format.Dependency = eDependency.None;

            // The INTEGER values in DP format correlate with the DUCT INTEGER DP NUMBERS as follows :
            int intDecimalPlaces = GetFormatPropertyValue( format.Metric.DecimalPlaces, format.Imperial.DecimalPlaces, a_word.Name, "decimal places" );
            // Maps the "integer 51" flag to zero handling. For example, 2 keeps the integer zero
            // and drops the decimal zero. Values 3 and 5 behave the same, and unlisted values
            // behave like 1. A flag value that cannot be converted to an integer throws.
            switch ( Convert.ToInt32( m_ductPostOptFile.Flags["integer 51"] ) )
            {
                case 1:
                    format.IntegerZero = eIntegerZero.Exclude;
                    format.DecimalZero = eDecimalZero.Exclude;
                    break;
                case 2:
                    format.IntegerZero = eIntegerZero.Leave;
                    format.DecimalZero = eDecimalZero.Exclude;
                    break;
                case 3:
                case 5:
                    format.IntegerZero = eIntegerZero.Exclude;
                    format.DecimalZero = eDecimalZero.Leave;
                    break;
                case 4:
                    format.IntegerZero = eIntegerZero.Leave;
                    format.DecimalZero = eDecimalZero.Leave;
                    break;
                case 6:
                    format.IntegerZero = eIntegerZero.Exclude;
                    format.DecimalZero = eDecimalZero.Never;
                    break;
                default:
                    format.IntegerZero = eIntegerZero.Exclude;
                    format.DecimalZero = eDecimalZero.Exclude;
                    break;
            }
            // The zero strings are built from the zero settings as they stand here. The steps
            // below may still change IntegerZero and DecimalZero, and do not rebuild these
            // strings.
            format.Metric.ZeroString = GetZeroString( format, true );
            format.Imperial.ZeroString = GetZeroString( format, false );

            // fix integer zero format if not Decimal Point
            if ( !format.DecimalSeparator )
            {
                if ( !format.LeadingZeros )
                    format.IntegerZero = eIntegerZero.Never;

                if ( !format.TrailingZeros || intDecimalPlaces == 0 )
                    format.DecimalZero = eDecimalZero.Never;
                else if ( intDecimalPlaces > 0 )
                    format.DecimalZero = eDecimalZero.Leave;
            }

            // fix decimal zero format if trailing zeros enabled and decimal places more than 0
            if ( format.TrailingZeros && intDecimalPlaces > 0 )
            {
                format.DecimalZero = eDecimalZero.Always;
            }

            // width mode for integer/switch parameter
            if ( parameter.ValueType == eValueType.Integer || parameter.ValueType == eValueType.Switch )
            {
                if ( !format.LeadingZeros && format.Width > 0 )
                {
                    format.WidthMode = eWidthMode.ProgressiveToFitPlusRight;
                }
                else
                {
                    format.WidthMode = eWidthMode.ConstantToFitPlusLeftRight;
                }
            }
            else
            {
                format.WidthMode = eWidthMode.ConstantToFitPlusLeftRight;
            }

            // For exponential format set DP on and Decimal Zero Format to Exclude ENS-581
            if ( format.Exponent > 0 )
            {
                format.DecimalSeparator = true;
                format.DecimalZero = eDecimalZero.Exclude;
            }

            // A spindle word "S" that is neither modal nor permanent, under block order, sets the
            // flag that hides spindle output on rapid moves.
            if ( a_word.Name.Equals( "S" ) && m_blockOrder && !( bPerm || bModal ) )
            {
                m_bHideSpindleOnMoveRapid = true;
            }
        }

        /// <summary>
        /// Only the word "D" is affected. The whole source file is searched for any use of D, and
        /// if none is found, decimal places are raised to at least 3. The raw word values are used
        /// here, so the cap of 9 applied just before can be replaced; a raw 12 stays 12.
        /// </summary>
        protected void AuxFixFormatDecimalPlaces( domWord a_word, domFormat a_format )
        {
            if ( a_word.Name == "D" )
            {
                domDuctPostBlockListFinder blockFinder = new domDuctPostBlockListFinder();
                blockFinder.FindWordPredicate = ( string a_sWordName ) => {
                    if ( a_sWordName == "D" )
                    {
                        return true;
                    }

                    return false;
                };

                m_ductPostOptFile.Accept( blockFinder );
                if ( !blockFinder.IsFoundItem )
                {
                    a_format.Imperial.DecimalPlaces = Math.Max( 3, a_word.ImperialFormat.DecimalPlaces );
                    a_format.Metric.DecimalPlaces = Math.Max( 3, a_word.MetricFormat.DecimalPlaces );
                }
            }
        }

        // Takes the string of numbers and applies decimal format to it
        private string FormatNumber( string a_value, domFormat a_format )
        {
            string retVal = a_value;

            // ENS-765 Fix: Leading minus handling.
            int d;
            // Only strings that parse as an int are changed, and only when the format uses a
            // decimal separator. Decimals and values beyond int range pass through unchanged.
            if ( !string.IsNullOrEmpty( retVal ) && int.TryParse( retVal, out d ) )
            {
                if ( a_format.DecimalSeparator )
                {
                    string leadingMinus = string.Empty;
                    // A leading sign is split off so that the point is placed among the digits
                    // alone. "+5" keeps "+" here, just as "-5" keeps "-".
                    if ( !Char.IsDigit( retVal[0] ) )
                    {
                        leadingMinus = retVal[ 0 ].ToString();
                        retVal = retVal.TrimStart( retVal[ 0 ] );
                    }

                    // Counts back from the right by the number of decimal places. For example,
                    // "12345" with 3 places gives position 2 and so "12.345". With 0 places, "12"
                    // becomes "12.".
                    int nPos = retVal.Length - GetFormatPropertyValue( a_format.Metric.DecimalPlaces, a_format.Imperial.DecimalPlaces, a_format.Name, "decimal places" );
                    if ( nPos < 0 )
                    {
                        // Too few digits are padded with zeros after the point. For example, "-5"
                        // with 3 places gives position -2, so the result is "-" + "." + "005",
                        // which is "-.005".
                        retVal = leadingMinus + "." + retVal.PadLeft( -nPos + retVal.Length, '0' );
                    }
                    else
                    {
                        nPos = Math.Min( nPos, retVal.Length );
                        retVal = leadingMinus + retVal.Insert( nPos, "." );
                    }
                }
            }

            return retVal;
        }

        // Adds preceeding zeroes if value is shorter
        private string ApplyLeadingZeros( string a_val, domParameterBase a_param )
        {
            // Values that are already at or beyond the width are returned as they are. A minus
            // sign counts toward the width: "-12" with width 5 becomes "-0012". Text that is not
            // numeric is left alone.
            if ( !a_param.Format.LeadingZeros )
                return a_val;

            if ( a_val.Length >= a_param.Format.Width )
                return a_val;

            if ( string.IsNullOrEmpty( a_val ) )
                return a_val;

            int nLength = a_param.Format.Width;

            if ( IsNumeric( a_val ) )
                a_val = a_val.StartsWith( "-" ) ? "-" + a_val.Substring( 1 ).PadLeft( nLength - 1, '0' ) : a_val.PadLeft( nLength, '0' );

            return a_val;
        }
        // Adds trailing zeroes if value is shorter
        private string ApplyTrailingZeros( string a_val, domParameterBase a_param )
        {
            // Unlike ApplyLeadingZeros, this does not check the format's TrailingZeros flag, so
            // the caller decides whether to apply it. For example, "1.5" with width 5 becomes
            // "1.500".
            if ( a_val.Length >= a_param.Format.Width )
                return a_val;

            if ( string.IsNullOrEmpty( a_val ) )
                return a_val;

            int nLength = a_param.Format.Width;

            if ( IsNumeric( a_val ) )
                a_val = a_val.PadRight( nLength, '0' );

            return a_val;
        }

        // Gives the parameter a format of its own (user parameters share format "0")
        private domFormat CreateFormat( domParameterBase a_parameter )
        {
            // The clone takes the parameter's name and replaces the parameter's format, so later
            // edits change only this parameter.
            a_parameter.Format = a_parameter.Format.Clone( a_parameter.Name );
            return a_parameter.Format;
        }

        // A number, with optional sign and one decimal point
        private bool IsNumeric( string a_value )
        {
            // Matches "12", "-1.", "+.5" and "3.25". Rejects "", ".", "1e5" and "1,5".
            return System.Text.RegularExpressions.Regex.IsMatch( a_value, @"^[+-]?(\d+\.?\d*|\.\d+)$" );
        }
        #endregion

        #region Interface IDPOptfileVisitor

        /// <summary>
        /// The output file sits beside the source with a .pmoptz extension. Canned cycles are
        /// enabled before the visit fills in the optfile. The multiaxis and retract settings that
        /// follow are set after the visit, so they replace any value the visit wrote.
        /// </summary>
        public domOptfile ConvertOptfile()
        {
            try
            {
                // Change file extension
                m_optFile.File = new System.IO.FileInfo( System.IO.Path.ChangeExtension( m_ductPostOptFile.FileName, "pmoptz" ) );

                // Enable cycles
                m_optFile.CannedCycles.EnableAll( true );

                m_ductPostOptFile.Accept( this );

                // fix multiaxis linearisation setup
                if ( m_optFile.Multiaxis.Linearisation == eLinearisation.IK )
                {
                    m_optFile.Multiaxis.LineariseJoinUpMoves = true;
                }
                else
                {
                    m_optFile.Multiaxis.LineariseJoinUpMoves = false;
                }


                m_optFile.Multiaxis.MaximumMachinesAngleChange = 360.0;
                m_optFile.Multiaxis.UseRotaryAxesForPositioning = true;
                m_optFile.Multiaxis.WorkplaneEulerAnglesBasedOnItv = true;
                m_optFile.RetractReconfigure.LineariseRetractReconfigureMoves = false;
                m_optFile.General.EOFString = "";

                return m_optFile;
            }
            catch ( Exception e )
            {
                // Any failure is rethrown as a uException that names the source file. Only the
                // original exception's message is kept.
                throw new uException( "Can't import '{0}' file.\n{1}",
                    System.IO.Path.GetFileName( m_ductPostOptFile.FileName ), e.Message );
            }
        }

        #endregion
    }
}
