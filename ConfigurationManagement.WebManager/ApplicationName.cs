/*
 * Pairs a web site name with an application name inside it.
 */
namespace ConfigurationManagement.WebManager
{
    public class ApplicationName
    {
        public string WebSiteName { get; set; }
        public string Name { get; set; }
    }
}
