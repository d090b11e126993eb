/*
 * Holds one word's formatting settings for one unit system as a table of named values seeded with
 * defaults. Add writes settings: it expands shorthand keys such as "not modal", rejects names
 * missing from the table and swaps aliased values. The typed properties parse the stored text on
 * every read. GetModal and GetPermanent resolve the two settings that may stay undefined, falling
 * back on name-based defaults for system words. Assign overwrites this table from another format,
 * which domWord uses to copy one unit's format onto the other.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	public class domWordFormat
	{
		#region Data members
		/// <summary>
		/// Values are stored as objects, mostly strings, and parsed when read. The modal and
		/// permanent entries start as null, meaning not set.
		/// </summary>
		private domKeyWordMap<object> m_keyWords = new domKeyWordMap<object>();
		/// <summary>
		/// Shorthand keys: each maps to a pair of the real setting name and the value stored under
		/// it. For example, "not permanent" writes "false" under "permanent".
		/// </summary>
		private static domKeyWordMap<object> s_keysPredefined;
		/// <summary>
		/// Value aliases that Add applies before storing a value.
		/// </summary>
		private static domKeyWordMap<object> s_valuesPredefined;
		#endregion

		#region Constructor
		static domWordFormat()
		{
			s_keysPredefined = new domKeyWordMap<object>();
			s_valuesPredefined = new domKeyWordMap<object>();

			s_keysPredefined.Add( "not modal", new object[]
									 {"modal","false"} );
			s_keysPredefined.Add( "not permanent", new object[]
									 {"permanent","false"} );
			s_keysPredefined.Add( "modal", new object[]
									 {"modal","true"} );
			s_keysPredefined.Add( "permanent", new object[]
									 {"permanent","true"} );
			s_keysPredefined.Add( "upper case", new object[]
									 {"upper case","true"} );
			s_keysPredefined.Add( "every block", new object[]
									 {"every block","true"} );
			s_valuesPredefined.Add( "if negative", "if negative" );
		}

		/// <summary>
		/// The key set seeded here is exactly what Add accepts for non-shorthand keys; any other
		/// name makes Add throw.
		/// </summary>
		public domWordFormat()
		{
			m_keyWords.Add( "address letter", " " );
			m_keyWords.Add( "address width", "1" );
			m_keyWords.Add( "field width", "9" );
			m_keyWords.Add( "every block", "false" );
			m_keyWords.Add( "tape position", "0" );
			m_keyWords.Add( "print position", "0" );
			m_keyWords.Add( "scale factor", "1" );
			m_keyWords.Add( "scale divisor", "1" );
			m_keyWords.Add( "modal", null );
			m_keyWords.Add( "permanent", null );
			m_keyWords.Add( "decimal places", "3" );
			m_keyWords.Add( "decimal point", "false" );
			m_keyWords.Add( "sign", "if negative" );
			m_keyWords.Add( "leading zeros", "false" );
			m_keyWords.Add( "trailing zeros", "false" );
			m_keyWords.Add( "upper case", "false" );
			m_keyWords.Add( "exponent width", "0" );
		}
		#endregion
		
		#region Properties and accessors

		/// <summary>
		/// Copies all format settings from another word format
		/// </summary>
		/// <param name="a_source"></param>
		public void Assign( domWordFormat a_source )
		{
			// Each source entry replaces the same key here, null modal or permanent included. A
			// setting left undefined in the source therefore becomes undefined here as well.
			foreach ( KeyValuePair<string, object> keyValuePair in a_source.m_keyWords )
				m_keyWords[ keyValuePair.Key ] = keyValuePair.Value;
		}

		public int PrintPosition
		{
			get{ return int.Parse( m_keyWords["print position"].ToString() ); }
		}

		public string AddressLetter
		{
			get{ return m_keyWords["address letter"].ToString(); }
			set{ m_keyWords["address letter"] = value; }
		}

		public int AddressWidth
		{
			get{ return int.Parse( m_keyWords["address width"].ToString() ); }
		}

		public int FieldWidth
		{
			get{ return int.Parse( m_keyWords["field width"].ToString() ); }
			// The setter stores a boxed int. The getter turns it back into text and parses it, so
			// both forms read the same.
			set{ m_keyWords["field width"] = value; }
		}

		public int TapePosition
		{
			get{ return int.Parse( m_keyWords["tape position"].ToString() ); }
		}

		public double ScaleFactor
		{
			// Invariant culture makes a value such as "0.5" parse with a dot as the decimal
			// separator on any locale.
			get{ return Double.Parse( m_keyWords["scale factor"].ToString(),
							   CultureInfo.InvariantCulture ); }
		}

		public double ScaleDivisor
		{
			get{ return Double.Parse( m_keyWords["scale divisor"].ToString(),
							   CultureInfo.InvariantCulture ); }
		}

		public string Sign
		{
			get{ return m_keyWords["sign"].ToString(); }
		}

		public bool IsModal
		{
			get
			{
				// A null entry means undefined and reads as false here; GetModal gives the
				// resolved value.
				return m_keyWords["modal"] != null && 
					bool.Parse( m_keyWords["modal"].ToString() );
			}
		}
		
		/// <summary>
		/// Resolution order is explicit setting, then a fixed name list for system words, then the
		/// block order flag. Example: a non-system word with modal unset is modal when
		/// a_bBlockOrder is false and not modal when it is true.
		/// </summary>
		public bool GetModal( domWord a_word, bool a_bBlockOrder )
		{
			if ( m_keyWords["modal"] != null )
				return bool.Parse( m_keyWords["modal"].ToString() );

			if( a_word.IsSystem )
			{
				switch ( a_word.Name )
				{
					case "G1": case "G2": case "G3": case "G4": case "G5":
					case "G6": case "G7": case "X":  case "Y":  case "Z": case "F":
						return true;
					default:
						return false;
				}
			}

			return !a_bBlockOrder;
		}

		public bool IsModalUndefined
		{
			get{ return m_keyWords["modal"] == null; }
		}

		public bool IsPermanent
		{
			get
			{
				return m_keyWords["permanent"] != null &&
					bool.Parse( m_keyWords["permanent"].ToString() );
			}
		}

		/// <summary>
		/// An explicit setting wins. Among system words only the listed names default to permanent,
		/// and non-system words default to not permanent.
		/// </summary>
		public bool GetPermanent( domWord a_word )
		{
			if ( m_keyWords["permanent"] != null )
				return bool.Parse( m_keyWords["permanent"].ToString() );

			if( a_word.IsSystem )
			{
				switch(a_word.Name)
				{
					case "X": case "Y": case "Z": case "I": case "J": case "K": case "R":
					case "R2": case "Q": case "A": case "B": case "C": case "U": case "V":
					case "W": case "Z2": case "F": case "S":
						return true;
					default:
						return false;
				}
			}

			return false;
		}

		public bool UpperCase
		{
			get{ return bool.Parse( m_keyWords["upper case"].ToString() ); }
		}

		public int DecimalPlaces
		{
			get{ return int.Parse( m_keyWords["decimal places"].ToString() ); }
		}

		public bool DecimalPoint
		{
			get{ return bool.Parse( m_keyWords["decimal point"].ToString() ); }
		}

		public bool LeadingZeros
		{
			get{ return bool.Parse( m_keyWords["leading zeros"].ToString() ); }
		}

		public bool TrailingZeros
		{
			get{ return bool.Parse( m_keyWords["trailing zeros"].ToString() ); }
		}

		public int ExponentWidth
		{
			get{ return int.Parse( m_keyWords["exponent width"].ToString() ); }
		}

		/// <summary>
		/// Shorthand keys are checked first and ignore a_value. This includes the bare names modal
		/// and permanent, so Add("modal", x) stores "true" whatever x is.
		/// </summary>
		public void Add( string a_key, object a_value )
		{
			if (s_keysPredefined.ContainsKey(a_key) == true)
			{
				object[] predefinedKeyValues = s_keysPredefined[ a_key ] as object[];
				m_keyWords[ predefinedKeyValues[ 0 ].ToString() ] = predefinedKeyValues[ 1 ];
				return;
			}
			
			// Any other key must already be in the table; otherwise an ApplicationException naming
			// the key is thrown.
			if (m_keyWords.ContainsKey(a_key) == false)
				throw new ApplicationException(string.Format("unknown key: {0}", a_key));
	
			object newVal = a_value;
			// A value matching an alias is replaced by the alias target before it is stored.
			if (s_valuesPredefined.ContainsKey(newVal.ToString()) == true)
				newVal = s_valuesPredefined[newVal.ToString()];
			
			m_keyWords[a_key] = newVal;
		}
		#endregion
	}
}
