using LogicLayer;

namespace QuaveVik.Controllers;

/// <summary>
/// The legacy v1 web API under /api/v1.
/// </summary>
public class ApiControllerV1
{
    private readonly ServerManager _serverManager;

    public ApiControllerV1(ServerManager serverManager)
    {
        _serverManager = serverManager;
    }
}
