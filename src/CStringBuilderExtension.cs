/*
 * Adds StringBuilder helpers for clearing, for comparing with a string without building one, and
 * for appending an int.
 */
using SystemStringBuilder = System.Text.StringBuilder;

public static class CStringBuilderExtension
{
    public static void Clear( this SystemStringBuilder sb, bool forceReleaseMemory = false )
    {
        sb.Length = 0;
        if( forceReleaseMemory )
        {
            // Length is already zero here, so lowering Capacity to zero is allowed before the
            // small size is set.
            sb.Capacity = 0;
            sb.Capacity = 16;        // Force the release
        }
    }

    public static bool EqualsString( this System.Text.StringBuilder sb, string str )
    {
        // A null string never matches, not even an empty builder; lengths are compared before any
        // character.
        if(str == null)
            return false;

        if(str.Length != sb.Length)
            return false;
        
        for ( int i = 0; i < sb.Length; ++i )
        {
            if(sb[i] != str[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Appends the number's digits.
    /// </summary>
    public static SystemStringBuilder Concat( this SystemStringBuilder sb, int value )
    {
        return sb.Append( value );
    }
}
