/*
 * Pairs a link path with the target it points to.
 */
namespace ConfigurationManagement.WebManager
{
    public class SymLinkInfo
    {
        public string LinkPath { get; set; }
        public string TargetPath { get; set; }
    }
}
