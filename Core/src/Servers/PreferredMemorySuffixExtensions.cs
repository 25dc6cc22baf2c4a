/*
 * Converts memory amounts between megabytes and gigabytes for a PreferredMemorySuffix, at 1024 MB
 * per GB, rounding each result to a whole number.
 */
using System;

namespace Core.Servers;

public static class PreferredMemorySuffixExtensions
{
    /// <summary>
    /// Converts the value to MB
    /// </summary>
    public static int ConvertToMegabytes(this PreferredMemorySuffix @this, int value)
    {
        // A suffix outside MB and GB passes the value through unchanged.
        return @this switch
        {
            PreferredMemorySuffix.MB => value,
            PreferredMemorySuffix.GB => GetInMegabytes(value),
            _ => value
        };
    }

    /// <summary>
    /// For MB the value is multiplied by 1024, and for GB it is divided by 1024 and rounded; any
    /// other suffix gives 0.
    /// </summary>
    public static int ConvertValueToOpposite(this PreferredMemorySuffix @this, int value)
    {
        return @this switch
        {
            PreferredMemorySuffix.MB => GetInMegabytes(value),
            PreferredMemorySuffix.GB => GetInGigabytes(value),
            _ => 0
        };
    }

    public static int GetInMegabytes(int gigabytes)
    {
        return (int)Math.Round(gigabytes * 1024D, 0);
    }

    public static int GetInGigabytes(int megabytes)
    {
        // Math.Round rounds halves to even by default: 1536 MB is 1.5 and gives 2, and 2560 MB is
        // 2.5 and also gives 2.
        return (int)Math.Round(megabytes / 1024d, 0);
    }
}
