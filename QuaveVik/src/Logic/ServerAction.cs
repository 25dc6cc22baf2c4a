/*
 * Names actions on a server; the zero value marks an invalid or empty action.
 */
using Core.Security;
using GenHTTP.Api.Protocol;
using Newtonsoft.Json;

namespace QuaveVik.Logic
{
    public enum ServerAction
    {
        InvalidOrEmpty = 0,
        Stop,
        Start,
        Kill,
        Restart
    }
}
