/*
 * Maps the stored console encoding choice to a System.Text Encoding through the GetEncoding
 * extension.
 */
using System.Text;

namespace Core.Servers.Console;

/// <summary>
/// The text encoding a server's console output is read with.
/// </summary>
public enum ConsoleTextEncoding
{
    ASCII,
    BigEndianUnicode,
    Default,
    Unicode,
    UTF32,
    UTF7,
    UTF8
}

public static class ConsoleTextEncodingExtensions
{
    public static Encoding GetEncoding(this ConsoleTextEncoding @this)
    {
        // UTF8 gets a UTF8Encoding without byte-order mark instead of Encoding.UTF8, whose
        // preamble has one; Default and any cast value outside the enum both fall through to
        // Encoding.Default.
        return @this switch
        {
            ConsoleTextEncoding.ASCII => Encoding.ASCII,
            ConsoleTextEncoding.BigEndianUnicode => Encoding.BigEndianUnicode,
            ConsoleTextEncoding.Unicode => Encoding.Unicode,
            ConsoleTextEncoding.UTF32 => Encoding.UTF32,
            ConsoleTextEncoding.UTF7 => Encoding.UTF7,
            ConsoleTextEncoding.UTF8 => new UTF8Encoding(false),
            _ => Encoding.Default
        };
    }
}
