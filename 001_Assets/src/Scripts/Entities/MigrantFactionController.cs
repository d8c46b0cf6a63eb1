/// <summary>
/// Faction controller for migrants that adds nothing to its base class.
/// </summary>
public class MigrantFactionController : AFactionController
{
}
