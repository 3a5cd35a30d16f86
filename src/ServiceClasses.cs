/*
 * Flat record pairing text and optional tabulation with a table id and display strings.
 */
namespace Падло
{
    class ServiceClasses
    {
        public int id { get; set; }
        public string Text { get; set; }
        public int? Tabulation { get; set; }
        public int id_table { get; set; }
        public string Color;
        public string ToolTip;
        public string Comment;
    }
}
