/*
 * Holds one company as returned by GetCompanias. Every string starts empty, so fields missing from
 * the JSON read as empty, not null.
 */
namespace Lorlerel.Custom
{
    public class CompaniaInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string GuidDSL { get; set; }
        public string RFC { get; set; }
        public string AdminPAQID { get; set; }

        public CompaniaInfo()
        {
            Name = string.Empty;
            Path = string.Empty;
            GuidDSL = string.Empty;
            RFC = string.Empty;
            AdminPAQID = string.Empty;
        }
    }
}
