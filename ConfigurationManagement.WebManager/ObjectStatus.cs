/*
 * Carries a queried object's name and the state found for it.
 */
namespace ConfigurationManagement.WebManager
{
    public class ObjectStatus
    {
        public string Name { get; set; }
        public ObjectState State { get; set; }
    }
}
