/*
 * Stores a user avatar: a base64 data URL is decoded by ImageHelper, loaded as a bitmap and
 * re-encoded as PNG at a path derived from a Guid, with failures logged and reported as false.
 */
using System.Drawing;
using Core;
using DataAccessLayer.Utils;
using Logging;

namespace QuaveVik.Logic;

public static class FileHandler
{
    public static bool SaveToAvatarLocation(string base64, Guid fileName)
    {
        if (base64 is null)
        {
            return false;
        }

        try
        {
            FileSystemHelper.CreateDirectoryIfMissing(Globals.PathPanelAvatars);
            var generatedFile = GeneratePathToAvatarFile(fileName);

            // For malformed input ConvertFromBase64 returns null, the MemoryStream constructor
            // then throws, and the catch below makes the method return false.
            using var ms = new MemoryStream(ImageHelper.ConvertFromBase64(base64));
            using var image = new Bitmap(ms);
            image.Save(generatedFile, System.Drawing.Imaging.ImageFormat.Png);
            return true;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to save user avatar.", nameof(SaveToAvatarLocation));
        }
        return false;
    }

    public static string GeneratePathToAvatarFile(Guid fileName)
    {
        return Path.Combine(Globals.PathPanelAvatars, $"{fileName}.png");
    }
}
