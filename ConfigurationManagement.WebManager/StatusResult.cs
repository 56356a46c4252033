/*
 * Collects status results by kind; each list stays null unless the matching query list was
 * supplied.
 */
using System.Collections.Generic;

namespace ConfigurationManagement.WebManager
{
    public class StatusResult
    {
        public List<ObjectStatus> ApplicationPools { get; set; }
        public List<ObjectStatus> WebSites { get; set; }
        public List<ObjectStatus> WindowsServices { get; set; }
        public List<ApplicationStatus> Applications { get; set; }
    }
}
