/*
 * Describes one output word: its name, a metric and an imperial format, and the keys, codes and
 * block items tied to it. Settings arrive through AddKeyValue, and the Units mode decides which
 * format receives them. A "metric formats" or "imperial formats" key therefore redirects every
 * setting that follows it. Format returns the active unit's settings. IsKeyAssociated and
 * IsCodeAssociated test whether the word is bound to a single key or to one code group.
 */
using System;
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	public class domWord
	{
		#region Members variables

		private List<string> m_links = new List<string>();
		private string m_name = string.Empty;
		/// <summary>
		/// Steers AddKeyValue. Both sends each setting to both formats until a unit header key
		/// switches it.
		/// </summary>
		public eFormatUnits Units = eFormatUnits.Both;
		/// <summary>
		/// Maps the two unit header keys to their unit. It also resolves a header's value, which
		/// names the unit whose format is copied.
		/// </summary>
		private static domKeyWordMap<object> s_keysUnits;
		private domWordFormat m_metricFormat = new domWordFormat();
		private domWordFormat m_imperialFormat = new domWordFormat();
		private List<domCode> m_codes = new List<domCode>();
		private bool m_bWordOrder;
		private List<domKey> m_keys = new List<domKey>();
		private List<domDuctPostBlockItemWord> m_blockItems = new List<domDuctPostBlockItemWord>();
		private domParameterBase m_parameter;
		/// <summary>
		/// When set, GetModal and GetPermanent in domWordFormat fall back on built-in defaults
		/// chosen by this word's name.
		/// </summary>
		public bool IsSystem;

		#endregion

		#region Constructor

		static domWord()
		{
			s_keysUnits = new domKeyWordMap<object>();
			s_keysUnits["imperial formats"] = eFormatUnits.Imperial;
			s_keysUnits["metric formats"] = eFormatUnits.Metric;
		}

		private domWord() : this(string.Empty)
		{
		}

		public domWord(string a_name) : this(a_name, string.Empty)
		{
		}

		/// <summary>
		/// The address letter goes into both formats, so it holds whichever unit is active.
		/// </summary>
		public domWord( string a_name, string a_addressLetter)
		{
			m_name = a_name;
			m_imperialFormat.AddressLetter = a_addressLetter;
			m_metricFormat.AddressLetter = a_addressLetter;
		}

		#endregion

		#region Properties and accessors

		public List<string> Links{ get{ return m_links; } }

		public string Name{ get{ return m_name; } }

		public domWordFormat MetricFormat
		{
			get { return m_metricFormat; }
			set { m_metricFormat = value; }
		}

		public domWordFormat ImperialFormat
		{
			get { return m_imperialFormat; }
			set { m_imperialFormat = value; }
		}

		#region domWordFormat assignment

		/// <summary>
		/// Copies the format of one unit system onto the other
		/// </summary>
		/// <param name="a_source">word source</param>
		/// <param name="a_destination">word destination</param>
		public void AssignFormats( eFormatUnits a_source, eFormatUnits a_destination )
		{
			// Copying a format onto itself would change nothing.
			if ( a_source == a_destination )
				return;

			domWordFormat source = ( a_source == eFormatUnits.Metric ? m_metricFormat : m_imperialFormat );
			domWordFormat destination = ( a_destination == eFormatUnits.Metric ?
										  m_metricFormat : m_imperialFormat );
			destination.Assign( source );
		}

		#endregion

		/// <summary>
		/// Example: with Units at Both, ("field width", "7") sets both formats. After ("imperial
		/// formats", "metric formats"), Units is Imperial, the imperial format is overwritten from
		/// the metric one, and later keys reach the imperial format only. A header with an empty
		/// value only switches Units.
		/// </summary>
		public void AddKeyValue(string a_sKey, string a_sValue)
		{
			if( s_keysUnits.ContainsKey( a_sKey ) )
			{
				Units = ( eFormatUnits ) s_keysUnits[a_sKey];
				if ( !String.IsNullOrEmpty( a_sValue ) )
					AssignFormats( ( eFormatUnits ) s_keysUnits[a_sValue], Units );

				return;
			}

			if ( Units == eFormatUnits.Imperial || Units == eFormatUnits.Both )
				m_imperialFormat.Add( a_sKey, a_sValue );

			if( Units == eFormatUnits.Metric || Units == eFormatUnits.Both )
				m_metricFormat.Add( a_sKey, a_sValue );
		}

		public List<domCode> Codes{ get{ return m_codes; } }

		public List<domKey> Keys{ get{ return m_keys; } }

		public List<domDuctPostBlockItemWord> BlockItems{ get{ return m_blockItems; } }
		
		public bool WordOrder
		{
			get{ return m_bWordOrder; }
			set{ m_bWordOrder = value; }
		}

		public domParameterBase Parameter
		{
			get{ return m_parameter; }
			set{ m_parameter = value; }
		}

		#endregion

		#region Visitor pattern

		public void Accept( IDPOptfileVisitor a_visitor )
		{
			a_visitor.VisitWord( this );
		}

		#endregion
		
		#region Utility methods

		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// Both and Metric both yield the metric format; only Imperial picks the imperial one.
		/// </summary>
		public domWordFormat Format
		{
			get
			{
				if ( Units == eFormatUnits.Imperial )
					return m_imperialFormat;
				
				return m_metricFormat;
			}
		}

		/// <summary>
		/// Check if word activate a block
		/// </summary>
		public bool IsBlockActivating( string a_sBlock )
		{
			// True when at least one key or code lists the block among its activating blocks. Each
			// TrueForAll confirms that none does, and the negation turns that into "any".
			return !Keys.TrueForAll( o => !o.ActivatingBlocks.Contains( a_sBlock ) ) ||
				   !Codes.TrueForAll( o => !o.ActivatingBlocks.Contains( a_sBlock ) );
		}

		/// <summary>
		/// Holds only for exactly one key, no codes, and a key association that is not conflicted.
		/// A read-only key parameter additionally requires every block item value to be empty.
		/// </summary>
		public bool IsKeyAssociated
		{
			get
			{
				if ( Keys.Count == 0 )
					return false;
				
				if ( Keys.Count > 1 )
					return false;
				
				if ( Codes.Count > 0 )
					return false;

				if ( Keys[0].Parameter != null && Keys[0].Parameter.IsReadOnly )
					if ( !BlockItems.TrueForAll( w => w.Value.IsEmpty ) )
						return false;

				if ( Keys[0].Association != null && Keys[0].Association.Conflicted )
					return false;

				return true;
			}
		}

		public bool IsCodeAssociated
		{
			get
			{
				if ( Keys.Count > 0 )
					return false;
				
				if ( Codes.Count == 0 )
					return false;
				
				// The first code that has a group fixes the group all codes must share. A code
				// with a null group then fails the TrueForAll check below.
				domCode code = Codes.Find( c => c.CodeGroup != null );
				if ( code == null )
					return false;

				if ( code.Association != null && code.Association.Conflicted )
					return false;

				domCodeGroup group = code.CodeGroup;
				if ( !Codes.TrueForAll( c => c.CodeGroup == group ) )
					return false;

				// Each code of that group must be unbound or bound to this word, so a group split
				// across several words does not count.
				if ( !group.Codes.TrueForAll( c => c.Word == null || c.Word == this ) )
					return false;

				if ( group.Parameter.IsReadOnly )
					if( !BlockItems.TrueForAll( w => w.Value.IsEmpty ) )
						return false;
				
				return true;
			}
		}

		#endregion
	}
}
