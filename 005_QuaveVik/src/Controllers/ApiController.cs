using LogicLayer;

namespace QuaveVik.Controllers;

/// <summary>
/// The v2 web API under /api/v2.
/// </summary>
public class ApiController
{
    private readonly Mcss _logic;

    public ApiController(Mcss logic)
    {
        _logic = logic;
    }
}
