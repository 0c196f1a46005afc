/*
 * Holds no state: the class has no members and its constructor does nothing.
 */
namespace EvlaLio.Client.Services;

public class AppState
{
    public AppState()
    {

    }

}
