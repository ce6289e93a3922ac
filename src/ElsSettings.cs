namespace Configurations
{
    /// <summary>
    /// Node address of the search cluster that ElsBasics connects to.
    /// </summary>
    public class ElsSettings
    {
        public static string ElsUrls = "http://localhost:9200";
    }
}
