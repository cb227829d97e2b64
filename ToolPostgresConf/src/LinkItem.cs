/*
 * A title paired with a URL. Converting it to a string yields only the title.
 */
namespace ToolPostgresConf
{
    internal class LinkItem
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public override string ToString() => Title;
    }
}
