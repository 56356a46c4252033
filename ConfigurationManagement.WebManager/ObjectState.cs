/*
 * Lists the states a status query reports for a pool, site, application or service.
 */
namespace ConfigurationManagement.WebManager
{
    public enum ObjectState
    {
        NonExistent = 0,
        Existent = 1,
        Running = 2,
        Stopped = 3,
    }
}
