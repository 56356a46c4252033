/*
 * Reports one application's existence state alongside the name that was queried.
 */
namespace ConfigurationManagement.WebManager
{
    public class ApplicationStatus
    {
        public ApplicationName AppName { get; set; }
        public ObjectState State { get; set; }
    }
}
