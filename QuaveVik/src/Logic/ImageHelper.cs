/*
 * Helpers that read images from disk and decode base64 image payloads, logging failures and
 * returning null instead of throwing.
 */
using System.Drawing;
using Logging;

namespace QuaveVik.Logic;

public static class ImageHelper
{
    public static Image GetImageFromFile(string pathToImage)
    {
        try
        {
            return Image.FromFile(pathToImage);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to retreive image from file", nameof(GetImageFromFile));
        }

        return null;
    }

    public static byte[] ConvertFromBase64(string rawImage)
    {
        try
        {
            if (string.IsNullOrEmpty(rawImage))
            {
                return null;
            }

            // Expects a data URL such as 'data:image/png;base64,AAAA', whose single comma splits
            // it into two parts; bare base64 with no prefix gives one part and yields null.
            var splitParts = rawImage.Split(',');
            if (splitParts.Length != 2)
            {
                return null;
            }

            // Invalid base64 after the comma throws FormatException, which the catch logs before
            // returning null.
            return Convert.FromBase64String(splitParts[1]);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to convert base64 to image", nameof(ConvertFromBase64));
            return null;
        }
    }
}
