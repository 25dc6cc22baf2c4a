/*
 * Marks authentication results with a success flag that is settable only at initialization.
 */
using Core.Security;
using GenHTTP.Api.Protocol;
using Newtonsoft.Json;

namespace QuaveVik.Logic
{
    public interface IAuthResponse
    {
        public bool Success { get; init; }
    }
}
