/*
 * Serves a user's avatar as a PNG through a GenHTTP resource method, gated by the shared access
 * signature from the remote settings. The checks run in order: signature present, signature
 * matching, non-empty user id, user exists. Each failing check returns its own error status. The
 * image comes from the user's avatar file or from the bundled default. A failure while loading it
 * falls back to the default rather than failing the request. A local helper encodes the chosen
 * bitmap into memory and builds the response.
 */
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Authentication;
using GenHTTP.Modules.Basics;
using GenHTTP.Modules.IO;
using GenHTTP.Modules.IO.Streaming;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Layouting.Provider;
using GenHTTP.Modules.Security;
using LogicLayer;
using QuaveVik.Logic;
using Core;
using System.Drawing;
using GenHTTP.Modules.Conversion.Serializers.Json;
using GenHTTP.Api.Content.Authentication;
using GenHTTP.Modules.Webservices;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using Core.Security;
using Core.WebApi;
using QuaveVik.Params;

namespace QuaveVik.Controllers
{
    public class ProtectedBackendController
    {
        private Mcss _logic;

        public ProtectedBackendController(Mcss logic)
        {
            _logic = logic;
        }

        // Get Userdata /////////////////////////////////////////////////////////////////////////////////////////////////
        #region Accounts
        [ResourceMethod("users/:userId/avatar")]
        public IResponse GetUserAvatar(Guid userId, string sasKey, IRequest request)
        {
            // Helper function to return an image as PNG response
            IResponse returnImageResponse(Bitmap userAvatar)
            {
                try
                {
                    MemoryStream imageMemory = new MemoryStream();
                    userAvatar.Save(imageMemory, ImageFormat.Png);
                    // Every image handed in here is a fresh one, loaded or made for this answer.
                    userAvatar.Dispose();

                    // The encoded length is passed to StreamContent so the response carries a
                    // known content length for the PNG bytes.
                    return request.Respond()
                                  .Content(new StreamContent(imageMemory, (ulong)imageMemory.Length, null))
                                  .Type("image/png")
                                  .Status(ResponseStatus.OK)
                                  .Build();
                }
                catch (Exception)
                {
                    // A failure while encoding or building the response becomes a 500 with a text
                    // message instead of an image.
                    return ApiHelperMethodes.Respond(request, ResponseStatus.InternalServerError, "Something went wrong");
                }
            }

            try
            {
                // An empty or missing sasKey gives 401 before any comparison, so the two cases
                // report different messages.
                if (string.IsNullOrEmpty(sasKey))
                {
                    return ApiHelperMethodes.Respond(request, ResponseStatus.Unauthorized, $"Missing {nameof(sasKey)}");
                }
                // Plain string inequality, so the match is exact and case-sensitive.
                if (sasKey != Globals.RemoteSettings.SharedAccessSignature)
                {
                    return ApiHelperMethodes.Respond(request, ResponseStatus.Unauthorized, "Invalid sharedAccessSignature");
                }

                // An all-zero id is refused with 400 before any user lookup.
                if (userId == Guid.Empty)
                {
                    return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, $"Missing {nameof(userId)}");
                }

                // Validates above and returns 404 if it does not exist
                if (!Auth.DoesUserExist(userId))
                {
                    return ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Unknown User");
                }

                Bitmap usersAvatar;

                try
                {
                    // Let's get the user
                    var userData = Auth.GetUser(userId);

                    // Generate path to avatar file
                    string pathToFile = FileHandler.GeneratePathToAvatarFile(userData.AvatarIdentifier);

                    // Are they using default avatar?
                    if (userData.AvatarIdentifier == Guid.Empty)
                    {
                        // An empty AvatarIdentifier marks a user on the default avatar, so the
                        // bundled resource is used and the generated path is never read.
                        usersAvatar = Properties.Resources.default_avatar;
                    }
                    else
                    {
                        usersAvatar = ImageHelper.GetImageFromFile(pathToFile) as Bitmap;
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Error(e, $"Failed to load server avatar from disk", "GetUserAvatar");
                    // Errors from the user lookup or the file read are logged, and the default
                    // image is sent instead.
                    usersAvatar = Properties.Resources.default_avatar;
                }

                return returnImageResponse(usersAvatar);
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e, $"Something went wrong, could not not fetch user avatar.", "GetUserAvatar");
                // Errors outside the inner load, including those from the signature and existence
                // checks, also answer with the default avatar image.
                return returnImageResponse(Properties.Resources.default_avatar);
            }
        }

        #endregion
    }
}
