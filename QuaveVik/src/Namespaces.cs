// Namespaces that files of this part import but that hold no types.
namespace Core.Games { }
namespace Core.Settings { }
namespace Core.WebApiResponses.Auth { }
namespace QuaveVik.Payloads.Server.Request { }
