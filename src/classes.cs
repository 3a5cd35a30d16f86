/*
 * Plain data types with no behaviour beyond one constructor. A Document owns a list of Blocks, and
 * each Block owns a list of Contents, linked back by IdTable and IdBlock. DATA groups four lists
 * of ServiceClasses records with one Tabledb header. Comment derives a status label from a number.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Падло
{
    public class Block
    {
 

        public int Id { get; set; }
        public int IdTable { get; set; }
        public string Text { get; set; }
        public string Color { get; set; }
        public string ToolTip { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Created with the block, so callers can add contents without a null check.
        /// </summary>
        public List<Content> Contents = new List<Content>();

    }

    public class Content
    {

        public int Id { get; set; }
        public int IdBlock { get; set; }
        public string Text { get; set; }
        public string Color { get; set; }
        public string ToolTip { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Not nullable, unlike ServiceClasses.Tabulation, so a missing value has to become a
        /// number when converted.
        /// </summary>
        public int Tabulation { get; set; }
    }

    public class Document
    {
       
        public string Name;
        public string Header;
        public string Code;
        public string ToolTIp;
        /// <summary>
        /// Nullable, so a document may have no category.
        /// </summary>
        public int? Cat_id;
        public int Id;
        public List<Block> Blocks = new List<Block>();
    }
    internal class Categories
    {
        public int id { get; set; }
        public string Name { get; set; }
        public int CatId { get; set; }
    }

    internal class DATA
    {
        public List<ServiceClasses> Inicializator;
        public List<ServiceClasses> InputData;
        public List<ServiceClasses> OutputData;
        public List<ServiceClasses> Logic;
        public Tabledb TableInfo;
    }

    /// <summary>
    /// Has the same header fields as Document but no Blocks list.
    /// </summary>
    internal class Tabledb
    {
        public string Name;
        public string Header;
        public string Code;
        public string ToolTIp;
        public int? Cat_id;
        public int Id;
    }

    internal class ServiceColor
    {
        public string BackGround;
        public string BorderColor;
    }

    class SpecialString
    {
        public string TabulationPart;
        public string WordsPart;
    }


        public class Comment
        {
            /// <summary>
            /// A status of 0 gives the not-relevant label; any other value, such as 1 or -1, gives
            /// the relevant label.
            /// </summary>
            public Comment(int status)
            {

                Status = status;
                if (status == 0)
                {
                    StatusText = "НЕ актуально";
                }
                else
                {
                    StatusText = "Актуально";
                }

            }

            /// <summary>
            /// Leaves Status at 0 and StatusText null until they are set.
            /// </summary>
            public Comment()
            { }

            public int Id { get; set; }
            public string Header { get; set; }
            public string Date { get; set; }
            public string Text { get; set; }
            public int Status { get; set; }
            public string StatusText { get; set; }


        }
}
