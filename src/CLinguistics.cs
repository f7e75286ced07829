/*
 * Builds English phrases: a comma-separated list joined by a final word, and a count followed by
 * the singular or plural noun. Both string-returning methods clear and reuse one static
 * StringBuilder, and take the result with ToString before returning.
 */
using System.Collections.Generic;	// IEnumerable
using System.Linq;					// Count()
using System.Text;                  // required for StringBuilder()

using UnityEngine;

public static class CLinguistics
{
    public static string Combine( IEnumerable<string> items, string combineWord, string singularVerb="", string pluralVerb="" )
    {
        m_sStringBuilder.Length = 0;

        if (items.Count() > 0)
            m_sStringBuilder.Append( items.First() );

        // From here items holds everything after the first entry; the last two of those are joined
        // by the combine word, and the rest get plain commas.
        items = items.Skip( 1 );

        foreach (string s in items.Take(items.Count()-2))
        {
            m_sStringBuilder.Append( ", " + s );
        }

        IEnumerable<string> lastTwo = items.Skip( items.Count() - 2 );

        // Example with a, b, c and "and": a is written first, then ", b," and " and c", giving "a,
        // b, and c"; with only a and b the result is "a and b".
        if (lastTwo.Count() == 2)
        {
            m_sStringBuilder.Append( ", " + lastTwo.First() + "," );
        }

        if (lastTwo.Count() > 0)
        {
            m_sStringBuilder.Append( " " + combineWord + " " + lastTwo.Last() );
        }

        // When nothing follows the first entry the singular verb is used, otherwise the plural
        // one.
        if (items.Count() == 0 && !string.IsNullOrEmpty(singularVerb))
        {
            m_sStringBuilder.Append( " " + singularVerb );
        }
        else if (items.Count() > 0 && !string.IsNullOrEmpty( pluralVerb ))
        {
            m_sStringBuilder.Append( " " + pluralVerb );
        }

        return m_sStringBuilder.ToString();
    }

	/// <summary>
	/// Returns the proper singular / plural word depending on a number.
	/// </summary>
	public static string Plurality( int number, string singularWord, string pluralWord, bool includeNumber = true )
	{
		m_sStringBuilder.Length = 0;
		Plurality( number, singularWord, pluralWord, includeNumber, m_sStringBuilder );
		return m_sStringBuilder.ToString();
	}

	public static void Plurality( int number, string singularWord, string pluralWord, bool includeNumber, StringBuilder output )
	{
		if( includeNumber )
		{
			output.Concat( number );
			output.Append( ' ' );
		}

		// Only exactly one is singular, so 0 and negatives take the plural word, as in "0 items".
		if( number == 1 )
		{
			output.Append( singularWord );
		}
		else
		{
			output.Append( pluralWord );
		}
	}

    static StringBuilder m_sStringBuilder = new StringBuilder();
}
