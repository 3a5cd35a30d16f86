/*
 * Builds a preview of one imported document: the text lines are written into SQLite under a table
 * row with id 0, then read back and drawn as a category tree. The constructor fixes the order:
 * open the shared connection, import the lines, draw the one category, then draw the tables that
 * hang under it. Import sorts each line into a block or a content row and uses SplitBlock,
 * SplitString and TabulationCounter to pull the tooltip, colour, comment and indent out of the raw
 * line. DrawAllTables reloads the rows through LoadAllTAbles and nests the content items by their
 * tab depth. It uses SearchTreeViewItem to find the parent items by their Tag strings. Every step
 * that catches an error clears buttonState, and the constructor then uses that flag to enable or
 * disable the Accept button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data.SQLite;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Windows.Input;

namespace Падло
{
    /// <summary>
    /// Логика взаимодействия для Preview.xaml
    /// </summary>
    public partial class Preview : Window
    {
        /// <summary>
        /// The application's base directory, so the database file is looked for beside the
        /// executable and not in the current working directory.
        /// </summary>
        static string directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The one connection shared by every command in this window. It is opened in the
        /// constructor and closed only in Window_Closed, so each query here runs while the window
        /// is open.
        /// </summary>
        private SQLiteConnection CONNECT = new SQLiteConnection($@"Data Source= {directory}db.sqllite; Version=3;UseUTF16Encoding=True;");
        /// <summary>
        /// Starts true, and any catch block in the import and drawing steps sets it to false. The
        /// constructor copies it to AcceptButton once, after all steps have run, so a later change
        /// does not update the button.
        /// </summary>
        private bool buttonState = true;
        /// <summary>
        /// data holds the header in item 0, the code in item 1 and the tooltip in item 2, and every
        /// later item is a block or content line. Import must run before drawing because the
        /// drawers read back the rows it writes. Categories must be drawn before tables because
        /// DrawAllTables finds its parent item by the category name Tag.
        /// </summary>
        public Preview(List<string> data, int catId)
        {
            InitializeComponent();
            CONNECT.Open();
            Import(data, catId);
            DrawAllCategories(catId);
            DrawAllTables();
            AcceptButton.IsEnabled = buttonState;
        }
        #region SQLFuncs
        /// <summary>
        /// Inserts the preview's row into all_tables with the fixed id 0. Import's header, code and
        /// tooltip updates and every later load find the row by that id. A failure is shown and
        /// disables Accept, but Import goes on with the next steps.
        /// </summary>
        private void CreateTabledb(string tableName, int catId)
        {
            try
            {
                // Single quotes are doubled so that a quote in the name stays inside the SQL
                // string literal. The other inserts and updates in this class do the same.
                SQLiteCommand addTableSQLITE = new SQLiteCommand($@"insert into all_tables (id,name,cat_id) values (0,'{tableName.Replace("'", "''")}',{catId})", CONNECT);
                addTableSQLITE.ExecuteScalar();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "CreateTabledb => Preview");
                buttonState = false;
            }
        }
        /// <summary>
        /// Walks the lines in order and writes them to all_tables, blocks and content. The whole
        /// loop sits in one try, so the first exception skips every remaining line while rows
        /// already written stay in place. An empty list fails at data[0] and lands in the same
        /// catch.
        /// </summary>
        private void Import(List<string> data, int catId)
        {

            try
            {
                string tableName = CreateTableName(data[0]);
                CreateTabledb(tableName, catId);
                // Holds the id of the most recently inserted block, and each content line is
                // attached to it. Content lines that come before any block get 0.
                int currentIdBlock = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (i == 0)
                    {
                        // The header text is stored as written, with only its quotes doubled. The
                        // transliterated form from CreateTableName goes into the name column.
                        SQLiteCommand setHeader = new SQLiteCommand("update all_tables set Header = '" + data[0].Replace("'", "''") + "' where id = 0", CONNECT);
                        setHeader.ExecuteScalar();

                    }
                    else if (i == 1)
                    {
                        // A blank or whitespace code line leaves the column unset, so
                        // LoadAllTAbles reads it as null and DrawAllTables shows no code in the
                        // tooltip. The tooltip line at item 2 is handled the same way.
                        if (!string.IsNullOrWhiteSpace(data[1]))
                        {
                            SQLiteCommand setCode = new SQLiteCommand("update all_tables set CODE = '" + data[i].Replace("'", "''") + "' where id = 0", CONNECT);
                            setCode.ExecuteScalar();
                        }

                    }
                    else if (i == 2)
                    {
                        if (!string.IsNullOrWhiteSpace(data[2]))
                        {
                            SQLiteCommand setToolTip = new SQLiteCommand("update all_tables set ToolTIp = '" + data[i].Replace("'", "''") + "' where  id = 0", CONNECT);
                            setToolTip.ExecuteScalar();
                        }
                    }
                    else
                    {
                        // t ends as the index of the first cased letter, meaning a char whose
                        // upper and lower forms differ. For example, "\t\tItem" gives t = 2 and
                        // "Intro" gives t = 0.
                        var t = 0;
                        for (int letter = 0; letter < data[i].Length; letter++)
                        {
                            if (Convert.ToString(data[i][letter]).ToLower() != Convert.ToString(data[i][letter]).ToUpper())
                            {
                                t = letter;
                                break;
                            }
                        }
                        // t stays 0 both when the line starts with a letter and when it has no
                        // letter at all, so a line such as "12345" or an empty line is also stored
                        // as a block.
                        if (t == 0)//Строка - это блок
                        {
                            #region BlockSTR
                            // idTable "0" ties each block to the preview row created by
                            // CreateTabledb.
                            string idTable = "0",
                                text = string.Empty,
                                toolTip = string.Empty,
                                comment = string.Empty,
                                color = string.Empty;
                            // SplitBlock returns the tooltip, colour and comment already in the
                            // form ",'value'", or empty when a part is missing.
                            var stringData = SplitBlock(data[i]);
                            comment = stringData.Item1;
                            toolTip = stringData.Item2;
                            color = stringData.Item3;
                            text = stringData.Item4;
                            string toolTipGet, commentGet, colorGet;
                            // Each optional column name is added only when its value piece is
                            // non-empty. This keeps the column list and the value list the same
                            // length and in the same ToolTip, Color, Comment order.
                            toolTipGet = toolTip == string.Empty ? string.Empty : ",ToolTip";
                            colorGet = color == string.Empty ? string.Empty : ",Color";
                            commentGet = comment == string.Empty ? string.Empty : ",Comment";
                            // The block id is chosen here as max(id) + 1, not left to the
                            // database, because currentIdBlock needs the id at once for the
                            // content lines that follow.
                            int blockMaxId = -1;
                            SQLiteCommand maxIdCommand = new SQLiteCommand($@"select max(id) from blocks", CONNECT);
                            SQLiteDataReader maxIdReader = maxIdCommand.ExecuteReader();
                            while (maxIdReader.Read())
                            {
                                if (maxIdReader.IsDBNull(0))
                                {
                                    // max(id) over an empty table reads as NULL, so the first
                                    // block gets id 1.
                                    blockMaxId = 1;
                                }
                                else
                                {
                                    blockMaxId = maxIdReader.GetInt32(0) + 1;
                                }
                            }
                            maxIdReader.Close();
                            // For example, text "Intro" with tooltip "//hint" and no colour or
                            // comment, and a max id of 4, gives the columns
                            // ('id','Text','id_table' ,ToolTip) and the values (5,'Intro', 0
                            // ,'//hint').
                            SQLiteCommand addBlock = new SQLiteCommand($@"insert into blocks ('id','Text','id_table' {toolTipGet} {colorGet} {commentGet}) values ({blockMaxId},'{text.Replace("'", "''")}', {idTable}  {toolTip} {color} {comment})", CONNECT);
                            addBlock.ExecuteScalar();
                            // From here on, content lines attach to this block until the next
                            // block line.
                            currentIdBlock = blockMaxId;

                            #endregion
                        }
                        else //строка контент
                        {

                            #region CONTENT
                            string text = string.Empty,
                                toolTip = string.Empty,
                            comment = string.Empty,
                                color = string.Empty;

                            // The tuple is read by position, the same way as for blocks.
                            var stringData = SplitString(data[i]);
                            comment = stringData.Item1;
                            toolTip = stringData.Item2;
                            color = stringData.Item3;
                            text = stringData.Item4;
                            string toolTipGet, commentGet, colorGet;
                            toolTipGet = toolTip == string.Empty ? string.Empty : ",ToolTip";
                            colorGet = color == string.Empty ? string.Empty : ",Color";
                            commentGet = comment == string.Empty ? string.Empty : ",Comment";
                            // Counts the leading tabs of the raw line. SplitString has removed the
                            // tabs from its own copy, so its returned text cannot be used for this
                            // count.
                            int Tabulation = TabulationCounter(data[i]);
                            // The value fragments come from SplitString in the same ",'value'"
                            // form as for blocks. The tab removal on the text repeats what
                            // SplitString already did.
                            SQLiteCommand addContent = new SQLiteCommand($@"insert into content ('Text','id_block' ,'Tabulation' {toolTipGet} {colorGet} {commentGet}) values ('{text.Replace("\t", string.Empty).Replace("'", "''")}', {currentIdBlock} , {Tabulation} {toolTip} {color} {comment})", CONNECT);
                            addContent.ExecuteScalar();

                            #endregion
                        }
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "Import => Preview");
                buttonState = false;
            }
        }
        /// <summary>
        /// Counts only the tabs at the start of the string and stops at the first other char.
        /// "\t\tA\tB" gives 2, and an empty string or one with no leading tab gives 0.
        /// </summary>
        private int TabulationCounter(string stroka)
        {
            var counter = 0;
            for (int i = 0; i < stroka.Length; i++)
            {
                if (stroka[i] == '\t')
                {
                    counter++;
                    continue;
                }
                break;
            }
            return counter;
        }
        /// <summary>
        /// Builds an ASCII-style identifier from the header. The text is lowercased and split on
        /// spaces, each word is transliterated, the words are joined with "_", and "_preview" is
        /// added at the end. For example, "Глава 1. Вход" gives the words "глава", "1." and "вход",
        /// which become "glava", "_" and "vkhod", so the result is "glava___vkhod_preview".
        /// </summary>
        private string CreateTableName(string stroka)
        {
            // Lowercasing first means the switch below only needs the lowercase Russian letters.
            stroka = stroka.ToLower();
            string engName = string.Empty;

            char[] num = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            // Splitting on a single space means two spaces in a row give an empty word, and that
            // adds an extra underscore when the words are joined.
            string[] resultToEn = stroka.Split(' ');
            List<string> splits = new List<string>();
            try
            {
                for (int sp = 0; sp < resultToEn.Length; sp++)
                {
                    string TR = string.Empty;
                    for (int punkt = 0; punkt < resultToEn[sp].Length; punkt++)
                    {
                        // Digits are dropped.
                        if (num.Contains(resultToEn[sp][punkt]))
                        {

                        }
                        else if (resultToEn[sp][punkt] == '.')
                        {
                            // A dot turns into an underscore.
                            TR += "_";
                        }
                        else if (Convert.ToString(resultToEn[sp][punkt]).ToLower() == Convert.ToString(resultToEn[sp][punkt]).ToUpper())
                        {

                        }
                        else
                        {
                            switch (resultToEn[sp][punkt])
                            {
                                case 'а':
                                    TR += "a";
                                    break;
                                case 'б':
                                    TR += "b";
                                    break;
                                case 'в':
                                    TR += "v";
                                    break;
                                case 'г':
                                    TR += "g";
                                    break;
                                case 'д':
                                    TR += "d";
                                    break;
                                case 'е':
                                    TR += "e";
                                    break;
                                case 'ё':
                                    TR += "jo";
                                    break;
                                case 'ж':
                                    TR += "zh";
                                    break;
                                case 'з':
                                    TR += "z";
                                    break;
                                case 'и':
                                    TR += "i";
                                    break;
                                case 'й':
                                    TR += "jj";
                                    break;
                                case 'к':
                                    TR += "k";
                                    break;
                                case 'л':
                                    TR += "l";
                                    break;
                                case 'м':
                                    TR += "m";
                                    break;
                                case 'н':
                                    TR += "n";
                                    break;
                                case 'о':
                                    TR += "o";
                                    break;
                                case 'п':
                                    TR += "p";
                                    break;
                                case 'р':
                                    TR += "r";
                                    break;
                                case 'с':
                                    TR += "s";
                                    break;
                                case 'т':
                                    TR += "t";
                                    break;
                                case 'у':
                                    TR += "u";
                                    break;
                                case 'ф':
                                    TR += "f";
                                    break;
                                case 'х':
                                    TR += "kh";
                                    break;
                                case 'ц':
                                    TR += "c";
                                    break;
                                case 'ч':
                                    TR += "ch";
                                    break;
                                case 'ш':
                                    TR += "sh";
                                    break;
                                case 'щ':
                                    TR += "shh";
                                    break;
                                case 'ы':
                                    TR += "y";
                                    break;
                                // The hard and soft signs add nothing to the name.
                                case 'ъ':
                                    break;
                                case 'ь':
                                    break;
                                case 'э':
                                    TR += "eh";
                                    break;
                                case 'ю':
                                    TR += "yu";
                                    break;
                                case 'я':
                                    TR += "ya";
                                    break;
                                // Cased letters outside this table, such as Latin letters, are
                                // copied unchanged.
                                default:
                                    TR += resultToEn[sp][punkt];
                                    break;
                            }
                        }
                    }
                    splits.Add(TR);
                }

                // Joins the words with "_" between them and adds no separator after the last word.
                for (int ee = 0; ee < splits.Count; ee++)
                {
                    engName += splits[ee];
                    if (ee != splits.Count - 1)
                    {
                        engName += "_";
                    }

                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "CreateTableName => Preview");
                buttonState = false;
            }



            // The suffix is added even after a caught exception, so a failure still returns
            // whatever part of the name was built.
            return engName + "_preview";
        }
        #endregion
        #region LOADERS
        /// <summary>
        /// Reads every all_tables row with id 0 and fills each one with its blocks, and each block
        /// with its content rows. It runs one query per table and one per block. If an exception
        /// occurs, the list is returned as far as it was filled.
        /// </summary>
        private List<Document> LoadAllTAbles()
        {
            List<Document> allTables = new List<Document>();
            try
            {
                // Only preview rows are read, sorted by Header.
                SQLiteCommand com = new SQLiteCommand($@"select id,name,cat_id,ToolTip,Code,Header from all_tables where id = 0 order by Header asc", CONNECT);
                SQLiteDataReader reader = com.ExecuteReader();
                while (reader.Read())
                {
                    // Header is read as a plain string and expected to be non-null, while ToolTip
                    // and Code map a NULL column to null. The drawer tests for null to decide
                    // whether to show the "[?]" marker.
                    allTables.Add(new Document { Id = reader.GetInt32(0), Name = reader.GetString(1), Cat_id = reader.GetInt32(2), ToolTIp = reader.IsDBNull(3) ? null : reader.GetString(3), Code = reader.IsDBNull(4) ? null : reader.GetString(4), Header = reader.GetString(5), });
                }
                // Each reader is closed before the next command runs on the same shared
                // connection.
                reader.Close();
                for (int j = 0; j < allTables.Count; j++)
                {

                    // Blocks are read in id order. Import gives ids as max + 1, so this is the
                    // order in which they were inserted.
                    SQLiteCommand getBlocks = new SQLiteCommand($@"select id,id_table,text,color,tooltip,comment from blocks where id_table = {allTables[j].Id} order by id asc", CONNECT);
                    SQLiteDataReader blocksReader = getBlocks.ExecuteReader();
                    while (blocksReader.Read())
                    {
                        allTables[j].Blocks.Add(new Block { Id = blocksReader.GetInt32(0), IdTable = blocksReader.GetInt32(1), Text = blocksReader.GetString(2), Color = blocksReader.IsDBNull(3) ? null : blocksReader.GetString(3), ToolTip = blocksReader.IsDBNull(4) ? null : blocksReader.GetString(4), Comment = blocksReader.IsDBNull(5) ? null : blocksReader.GetString(5), });
                    }
                    blocksReader.Close();
                    if (allTables[j].Blocks.Count > 0)
                    {
                        for (int z = 0; z < allTables[j].Blocks.Count; z++)
                        {
                            // Content rows must come back in insertion order, because
                            // DrawAllTables picks each row's parent by comparing its tabulation
                            // with the rows before it.
                            SQLiteCommand getContent = new SQLiteCommand($@"select id,id_block,text,color,tooltip,comment,tabulation from content where id_block = {allTables[j].Blocks[z].Id} order by id asc", CONNECT);
                            SQLiteDataReader ContentReader = getContent.ExecuteReader();
                            while (ContentReader.Read())
                            {
                                allTables[j].Blocks[z].Contents.Add(new Content { Id = ContentReader.GetInt32(0), IdBlock = ContentReader.GetInt32(1), Text = ContentReader.GetString(2), Color = ContentReader.IsDBNull(3) ? null : ContentReader.GetString(3), ToolTip = ContentReader.IsDBNull(4) ? null : ContentReader.GetString(4), Comment = ContentReader.IsDBNull(5) ? null : ContentReader.GetString(5), Tabulation = ContentReader.GetInt32(6), });
                            }
                            ContentReader.Close();
                        }
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "LOADDATA");
                buttonState = false;
            }
            return allTables;


        }
        /// <summary>
        /// Removes the tooltip, colour and comment parts from one content line and returns them
        /// together with the remaining text and the leading tab count. Each marker is recognised
        /// only when it is found past index 0.
        /// </summary>
        private (string comment, string toolTip, string color, string text, int tabulation) SplitString(string stroka)
        {
            int tabulation = 0;
            string ToolTip = string.Empty;
            string Color = string.Empty;
            string Comment = string.Empty;
            try
            {
                // The count is taken before the tabs are removed just below.
                tabulation = TabulationCounter(stroka);
                // All the indexes below refer to the text without tabs.
                stroka = stroka.Replace("\t", string.Empty);
                // A tooltip starts at "//" and runs to the first "[" after it, or to the end of
                // the line.
                int index = stroka.IndexOf("//");
                var index2 = -1;
                if (index > 0)
                    index2 = stroka.IndexOf("[", index);
                if (index > 0 && index2 == -1)
                {
                    // The tooltip keeps its leading "//", and that is the text that gets stored
                    // and later shown.
                    ToolTip = stroka.Substring(index, stroka.Length - index);
                    // Replace removes every occurrence of the tooltip text from the line, not only
                    // the one found.
                    stroka = stroka.Replace(ToolTip, string.Empty);
                    // The value is returned as a ready ",'...'" fragment with its quotes doubled,
                    // so Import can append it directly to the VALUES list.
                    ToolTip = "," + $@"'{ToolTip.Replace("'", "''")}'";
                }
                else if (index > 0 && index2 > 0)
                {
                    // Stopping at "[" leaves the [CLR] and [COM] parts in the line for the steps
                    // below. For example, "Item //hint[CLR]Red[/CLR]" gives the tooltip "//hint"
                    // and leaves "Item [CLR]Red[/CLR]".
                    ToolTip = stroka.Substring(index, index2 - index);
                    stroka = stroka.Replace(ToolTip, string.Empty);
                    ToolTip = "," + $@"'{ToolTip.Replace("'", "''")}'";
                }
                int indexColorStart = stroka.IndexOf("[CLR]");
                int indexColorEnd = stroka.IndexOf("[/CLR]");
                if (indexColorStart > 0 && indexColorEnd > 0)
                {
                    // The length is end - start + 6, and 6 is the length of "[/CLR]", so the
                    // substring covers both tags. In "Item [CLR]Red[/CLR]" the start is 5 and the
                    // end is 13, which gives a length of 14 and the text "[CLR]Red[/CLR]".
                    Color = stroka.Substring(indexColorStart, indexColorEnd - (indexColorStart - 6));
                    stroka = stroka.Replace(Color, string.Empty);
                    // Only the inner text, such as "Red", is kept. The converters match that text
                    // against their colour names.
                    Color = Color.Replace("[CLR]", string.Empty).Replace("[/CLR]", string.Empty);
                    Color = "," + $@"'{Color.Replace("'", "''")}'";
                }
                int indexComStart = stroka.IndexOf("[COM]");
                int indexComEnd = stroka.IndexOf("[/COM]");
                if (indexComStart > 0 && indexComEnd > 0)
                {
                    // Uses the same arithmetic as for colour, because "[/COM]" is also 6 chars
                    // long.
                    Comment = stroka.Substring(indexComStart, indexComEnd - (indexComStart - 6));
                    stroka = stroka.Replace(Comment, string.Empty);
                    Comment = Comment.Replace("[COM]", string.Empty).Replace("[/COM]", string.Empty);
                    Comment = "," + $@"'{Comment.Replace("'", "''")}'";
                }
            }
            catch (Exception er)
            {
                // The parts parsed before the error are still returned, and the unparsed markers
                // stay inside the text.
                MessageBox.Show(er.Message, "SpringSplit => Preview");
                buttonState = false;
            }
            return (Comment, ToolTip, Color, stroka, tabulation);
        }
        /// <summary>
        /// Does the same parsing as SplitString but returns no tab count and has no try of its own,
        /// so an exception reaches Import's catch and stops the import.
        /// </summary>
        private (string comment, string toolTip, string color, string text) SplitBlock(string stroka)
        {


            string ToolTip = string.Empty;
            string Color = string.Empty;
            string Comment = string.Empty;
            stroka = stroka.Replace("\t", string.Empty);
            int index = stroka.IndexOf("//");
            var index2 = -1;
            if (index > 0)
                index2 = stroka.IndexOf("[", index);
            if (index > 0 && index2 == -1)
            {
                ToolTip = stroka.Substring(index, stroka.Length - index);
                stroka = stroka.Replace(ToolTip, string.Empty);
                ToolTip = "," + $@"'{ToolTip.Replace("'", "''")}'";
            }
            else if (index > 0 && index2 > 0)
            {
                ToolTip = stroka.Substring(index, index2 - index);
                stroka = stroka.Replace(ToolTip, string.Empty);
                ToolTip = "," + $@"'{ToolTip.Replace("'", "''")}'";
            }
            int indexColorStart = stroka.IndexOf("[CLR]");
            int indexColorEnd = stroka.IndexOf("[/CLR]");
            if (indexColorStart > 0 && indexColorEnd > 0)
            {
                Color = stroka.Substring(indexColorStart, indexColorEnd - (indexColorStart - 6));
                stroka = stroka.Replace(Color, string.Empty);
                Color = Color.Replace("[CLR]", string.Empty).Replace("[/CLR]", string.Empty);
                Color = "," + $@"'{Color.Replace("'", "''")}'";
            }
            int indexComStart = stroka.IndexOf("[COM]");
            int indexComEnd = stroka.IndexOf("[/COM]");
            if (indexComStart > 0 && indexComEnd > 0)
            {
                Comment = stroka.Substring(indexComStart, indexComEnd - (indexComStart - 6));
                stroka = stroka.Replace(Comment, string.Empty);
                Comment = Comment.Replace("[COM]", string.Empty).Replace("[/COM]", string.Empty);
                Comment = "," + $@"'{Comment.Replace("'", "''")}'";
            }
            return (Comment, ToolTip, Color, stroka);


        }
        #endregion
        #region DRAWERS
        /// <summary>
        /// Returns the name of the category joined to the preview row with this name. An empty
        /// result gives an empty string through Convert.ToString, and SearchTreeViewItem then finds
        /// no match.
        /// </summary>
        private string ReturnCatTagForTable(string tableName)
        {
            SQLiteCommand getCatTag = new SQLiteCommand($@"select c.name from all_tables a join categories c ON c.id = a.cat_id where a.name = '{tableName.Replace("'", "''")}' and a.id = 0", CONNECT);
            return Convert.ToString(getCatTag.ExecuteScalar());
        }
        /// <summary>
        /// Builds the header of a block item: a 10 px rounded square coloured by the block's
        /// colour, the formatted text, and an optional "[?]" marker that shows the tooltip.
        /// </summary>
        private StackPanel BlockConverter(Block thisString, string tableName)
        {
            // The Tag is the id followed by the table label. SearchTreeViewItem never looks at
            // this panel, because it only matches TreeViewItem tags.
            StackPanel panelToRet = new StackPanel { Orientation = Orientation.Horizontal, Tag = thisString.Id.ToString() + tableName };
            Rectangle mainPoint = new Rectangle { Height = 10, Width = 10, RadiusX = 1, RadiusY = 1, Margin = new Thickness(0, 0, 5, 2), StrokeThickness = 1, Stroke = Brushes.Black, VerticalAlignment = VerticalAlignment.Center, Fill = Brushes.White, };
            // A null colour or a name not listed here leaves the fill White.
            switch (thisString.Color)
            {
                case "White":
                    mainPoint.Fill = Brushes.White;
                    break;
                case "Red":
                    mainPoint.Fill = Brushes.Red;
                    break;
                case "Gray":
                    mainPoint.Fill = Brushes.SlateGray;
                    break;
                case "Green":
                    mainPoint.Fill = Brushes.Green;
                    break;
                case "Orange":
                    mainPoint.Fill = Brushes.Orange;
                    break;
                case "Blue":
                    mainPoint.Fill = Brushes.RoyalBlue;
                    break;
                case "Violet":
                    mainPoint.Fill = Brushes.Violet;
                    break;
                default:
                    break;
            }
            // TextToTag turns the inline [FB], [FI] and similar markers into formatted runs.
            TextBlock textToRet = TextToTag(thisString.Text);
            panelToRet.Children.Add(mainPoint);
            panelToRet.Children.Add(textToRet);
            if (thisString.ToolTip != null)
            {
                TextBlock inf = new TextBlock { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };
                // inf.Tag gets the tooltip with "|N" and "|n" turned into newlines, while the
                // visible tooltip below uses the split lines instead.
                string tooltipStr = thisString.ToolTip.Replace(@"|N", "\n").Replace(@"|n", "\n");
                inf.Tag = tooltipStr;
                Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };
                border.Child = stackPanel;
                // The tooltip stays open for 105000 ms, which is 105 seconds.
                ToolTipService.SetShowDuration(inf, 105000);
                // Each "|n" or "|N" starts a new TextBlock line. "a|nb" gives "a " and "b ".
                string[] additional = thisString.ToolTip.Split(new[] { "|n", "|N" }, StringSplitOptions.None);
                for (int i = 0; i < additional.Length; i++)
                {
                    TextBlock addText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = additional[i] + " " };
                    stackPanel.Children.Add(addText);
                }
                inf.ToolTip = border;
                panelToRet.Children.Add(inf);
            }
            return panelToRet;
        }
        /// <summary>
        /// Builds a content item header the same way as BlockConverter, but with a 12 px circle in
        /// place of the square and no Tag set on the marker.
        /// </summary>
        private StackPanel ContentConverter(Content thisString, string tableName)
        {
            StackPanel panelToRet = new StackPanel { Orientation = Orientation.Horizontal, Tag = thisString.Id.ToString() + tableName };
            Ellipse mainPoint = new Ellipse { Height = 12, Width = 12, Margin = new Thickness(0, 0, 5, 2), StrokeThickness = 1, Stroke = Brushes.Black, VerticalAlignment = VerticalAlignment.Center, Fill = Brushes.White, };
            switch (thisString.Color)
            {
                case "White":
                    mainPoint.Fill = Brushes.White;
                    break;
                case "Red":
                    mainPoint.Fill = Brushes.Red;
                    break;
                case "Gray":
                    mainPoint.Fill = Brushes.SlateGray;
                    break;
                case "Green":
                    mainPoint.Fill = Brushes.Green;
                    break;
                case "Orange":
                    mainPoint.Fill = Brushes.Orange;
                    break;
                case "Blue":
                    mainPoint.Fill = Brushes.RoyalBlue;
                    break;
                case "Violet":
                    mainPoint.Fill = Brushes.Violet;
                    break;
                default:
                    break;
            }
            TextBlock textToRet = TextToTag(thisString.Text);
            panelToRet.Children.Add(mainPoint);
            panelToRet.Children.Add(textToRet);
            if (thisString.ToolTip != null)
            {
                TextBlock inf = new TextBlock { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };
                Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };
                border.Child = stackPanel;
                ToolTipService.SetShowDuration(inf, 105000);
                string[] additional = thisString.ToolTip.Split(new[] { "|n", "|N" }, StringSplitOptions.None);
                for (int i = 0; i < additional.Length; i++)
                {
                    TextBlock addText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = additional[i] + " " };
                    stackPanel.Children.Add(addText);
                }
                inf.ToolTip = border;
                panelToRet.Children.Add(inf);
            }

            return panelToRet;
        }
        /// <summary>
        /// The header text used for a category's root item.
        /// </summary>
        private TextBlock CatMainTextBlock(string text)
        {
            return new TextBlock { Text = text, FontFamily = new FontFamily("Veranda"), FontSize = 14, FontWeight = FontWeights.Thin };
        }
        #endregion
        #region ExtraDrawers
        /// <summary>
        /// Adds every loaded preview table under its category item, its blocks under the table, and
        /// its content rows under the blocks, nested by tabulation. Any exception stops the
        /// drawing, is shown, and disables Accept.
        /// </summary>
        private void DrawAllTables()
        {
            try
            {
                List<Document> allTables = LoadAllTAbles();

                for (int tab = 0; tab < allTables.Count; tab++)
                {
                    StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
                    TextBlock textBlock = new TextBlock { Text = allTables[tab].Header, FontSize = 14, FontFamily = new FontFamily("Veranda"), TextDecorations = TextDecorations.Underline };
                    panel.Children.Add(textBlock);
                    // The "[?]" marker appears only when the code or the tooltip exists, and the
                    // code line is placed above the tooltip.
                    if (allTables[tab].Code != null || allTables[tab].ToolTIp != null)
                    {
                        TextBlock inf = new TextBlock { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };
                        panel.Children.Add(inf);
                        Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                        StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };
                        border.Child = stackPanel;
                        ToolTipService.SetShowDuration(inf, 105000);
                        if (allTables[tab].Code != null)
                        {
                            TextBlock code = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = allTables[tab].Code + " " };
                            stackPanel.Children.Add(code);
                        }
                        if (allTables[tab].ToolTIp != null)
                        {
                            TextBlock tool = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = allTables[tab].ToolTIp + " " };
                            stackPanel.Children.Add(tool);
                        }
                        inf.ToolTip = border;
                    }
                    // FindResource throws if the named style is missing, and that ends the drawing
                    // in the catch.
                    TreeViewItem main = new TreeViewItem { Header = panel, Tag = allTables[tab].Name + allTables[tab].Id.ToString(), BorderThickness = new Thickness(1), Style = FindResource("TreeViewItemHeader") as Style };
                    // Each table and content item passes wheel events on to the outer scroll
                    // viewer.
                    main.MouseWheel += ScrollViever_MouseWheel;
                    // Once this item is loaded, every tree item in the panel is expanded.
                    main.Loaded += OpenChildTreeVievItem;
                    // The category item must already exist. If the lookup returns null, the next
                    // line throws and the catch disables Accept.
                    var catItem = SearchTreeViewItem(ReturnCatTagForTable(allTables[tab].Name));
                    catItem.Items.Add(main);
                    for (int blok = 0; blok < allTables[tab].Blocks.Count; blok++)
                    {
                        // Block items are tagged "block" plus the table name, so blocks of the
                        // same table share a tag.
                        TreeViewItem bloksItem = new TreeViewItem { Header = BlockConverter(allTables[tab].Blocks[blok], "blocks"), Tag = "block" + allTables[tab].Name, };
                        main.Items.Add(bloksItem);
                        // Each row's parent is the nearest earlier row with fewer tabs, or the
                        // block when there is none. For tabs 1, 2, 2, 1, 3: row 0 goes under the
                        // block, row 1 under row 0, row 2 under row 0, row 3 under the block, and
                        // row 4 under row 3.
                        for (int cont = 0; cont < allTables[tab].Blocks[blok].Contents.Count; cont++)
                        {
                            // The first row of a block goes straight under the block, whatever its
                            // tab count.
                            if (cont == 0)
                            {
                                var contentItem = new TreeViewItem { Style = FindResource("TreeViewItemUsually") as Style, Header = ContentConverter(allTables[tab].Blocks[blok].Contents[cont], "content"), Tag = "content" + allTables[tab].Blocks[blok].Contents[cont].Id.ToString() };
                                contentItem.MouseWheel += ScrollViever_MouseWheel;
                                bloksItem.Items.Add(contentItem);
                            }
                            else
                            {
                                var CurrentTabulation = allTables[tab].Blocks[blok].Contents[cont].Tabulation;
                                var PreviousTabulation = allTables[tab].Blocks[blok].Contents[cont - 1].Tabulation;

                                // A deeper row becomes a child of the row just before it, found by
                                // its "content"+id tag.
                                if (CurrentTabulation > PreviousTabulation)
                                {
                                    var contentItem = new TreeViewItem { Style = FindResource("TreeViewItemUsually") as Style, Header = ContentConverter(allTables[tab].Blocks[blok].Contents[cont], "content"), Tag = "content" + allTables[tab].Blocks[blok].Contents[cont].Id.ToString() };
                                    contentItem.MouseWheel += ScrollViever_MouseWheel;
                                    SearchTreeViewItem("content" + allTables[tab].Blocks[blok].Contents[cont - 1].Id.ToString()).Items.Add(contentItem);

                                }
                                else if (CurrentTabulation == PreviousTabulation)
                                {
                                    
                                    var contentItem = new TreeViewItem { Style = FindResource("TreeViewItemUsually") as Style, Header = ContentConverter(allTables[tab].Blocks[blok].Contents[cont], "content"), Tag = "content" + allTables[tab].Blocks[blok].Contents[cont].Id.ToString() };
                                    contentItem.MouseWheel += ScrollViever_MouseWheel;
                                    int idParent = -1;
                                    // Walks back to the nearest earlier row with fewer tabs. That
                                    // row's content id is used as the parent.
                                    for (int x = cont - 1; x >= 0; x--)
                                    {
                                        var tab1 = allTables[tab].Blocks[blok].Contents[x].Tabulation;
                                        if (tab1 < CurrentTabulation)
                                        {
                                            idParent = allTables[tab].Blocks[blok].Contents[x].Id;
                                            break;
                                        }
                                    }
                                    // No shallower row was found, so the row sits directly under
                                    // the block.
                                    if (idParent == -1)
                                    {
                                        bloksItem.Items.Add(contentItem);
                                    }
                                    else
                                    {
                                        var search = SearchTreeViewItem("content" + idParent.ToString());
                                        search.Items.Add(contentItem);
                                    }

                                }
                                else if (CurrentTabulation < PreviousTabulation)
                                {
                                    var contentItem = new TreeViewItem { Style = FindResource("TreeViewItemUsually") as Style, Header = ContentConverter(allTables[tab].Blocks[blok].Contents[cont], "content"), Tag = "content" + allTables[tab].Blocks[blok].Contents[cont].Id.ToString() };
                                    contentItem.MouseWheel += ScrollViever_MouseWheel;
                                    int idParent = -1;
                                    for (int x = cont - 1; x >= 0; x--)
                                    {
                                        var tab1 = allTables[tab].Blocks[blok].Contents[x].Tabulation;
                                        if (tab1 < CurrentTabulation)
                                        {
                                            // This branch stores the list index rather than the
                                            // id, and the id is taken from that index when the
                                            // parent is looked up.
                                            idParent = x;
                                            break;
                                        }
                                    }
                                    if (idParent == -1)
                                    {
                                        bloksItem.Items.Add(contentItem);
                                    }
                                    else
                                    {
                                        var search = SearchTreeViewItem("content" + allTables[tab].Blocks[blok].Contents[idParent].Id.ToString());
                                        search.Items.Add(contentItem);
                                    }

                                }
                            }

                        }

                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "DrawAllTables(---)");
                buttonState = false;
            }
        }
        /// <summary>
        /// Runs on each table item's Loaded event. It collects every TreeViewItem in
        /// StackDataPanel's logical tree and expands them all, so each load expands the whole panel
        /// again. Errors are shown, but they do not change buttonState.
        /// </summary>
        private void OpenChildTreeVievItem(object sender, RoutedEventArgs e)
        {
           try
           {
                List<TreeViewItem> itemList = new List<TreeViewItem>();
                foreach (var control in LogicalTreeHelper.GetChildren(StackDataPanel))
                {
                    if (control is DependencyObject)
                    {
                        DependencyObject depObj = (DependencyObject)control;
                        if (depObj as TreeViewItem != null)
                        {
                            itemList.Add((TreeViewItem)depObj);
                        }
                        foreach (TreeViewItem subControl in FindLogicalChildren<TreeViewItem>(depObj))
                        {
                            itemList.Add(subControl);
                        }

                    }
                }
                foreach (var item in itemList)
                {
                    item.IsExpanded = true;
                }
           }
           catch (Exception er)
           {
                MessageBox.Show(er.Message , "OpenChildTreeVievItem");
           }
           

        }
        #endregion
        #region EXTRAExtrada
        /// <summary>
        /// Adds one TreeView per category row whose id equals catId. The root item is tagged with
        /// the category name, which is the value ReturnCatTagForTable returns for the lookup in
        /// DrawAllTables.
        /// </summary>
        private void DrawAllCategories(int catId)
        {
            try
            {
                List<Categories> categories = new List<Categories>();
                SQLiteCommand getCateg = new SQLiteCommand($@"select id,name from categories where id = {catId}", CONNECT);
                SQLiteDataReader readerCateg = getCateg.ExecuteReader();
                while (readerCateg.Read())
                {
                    categories.Add(new Categories { id = readerCateg.GetInt32(0), Name = readerCateg.GetString(1) });

                }
                readerCateg.Close();
                for (int i = 0; i < categories.Count; i++)
                {
                    TreeView treeView = new TreeView { Margin = new Thickness(0, 0, 0, 5) };
                    TreeViewItem treeViewItem = new TreeViewItem { Header = CatMainTextBlock(categories[i].Name), Style = FindResource("TreeViewMainCat") as Style, Tag = categories[i].Name };
                    treeView.Items.Add(treeViewItem);
                    StackDataPanel.Children.Add(treeView);
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "DrawCateg => Preview");
                buttonState = false;
            }

        }
        /// <summary>
        /// Walks all of StackDataPanel's logical descendants on each call and returns the first
        /// TreeViewItem whose Tag text equals tag, or null. DrawAllTables calls it for each nested
        /// row, so the cost grows with the tree size.
        /// </summary>
        private TreeViewItem SearchTreeViewItem(string tag)
        {
            List<TreeViewItem> allTreeViewItems = new List<TreeViewItem>();

            foreach (var control in LogicalTreeHelper.GetChildren(StackDataPanel))
            {
                if (control is DependencyObject)
                {
                    DependencyObject depObj = (DependencyObject)control;
                    if (depObj as TreeViewItem != null)
                    {
                        allTreeViewItems.Add((TreeViewItem)depObj);
                    }
                    foreach (TreeViewItem subControl in FindLogicalChildren<TreeViewItem>(depObj))
                    {
                        allTreeViewItems.Add(subControl);
                    }

                }
            }

            // t.Tag.ToString() needs a non-null Tag. Every TreeViewItem this class creates sets
            // one.
            return allTreeViewItems
                .Where(t => t.Tag.ToString() == tag)
                .FirstOrDefault();
        }
        /// <summary>
        /// Yields the logical descendants of type T lazily in depth-first pre-order. It keeps
        /// descending below a match, so nested matches are returned too. A null start yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (object rawChild in LogicalTreeHelper.GetChildren(depObj))
                {
                    if (rawChild is DependencyObject)
                    {
                        DependencyObject child = (DependencyObject)rawChild;
                        if (child is T)
                        {
                            yield return (T)child;
                        }

                        foreach (T childOfChild in FindLogicalChildren<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }
        #endregion
        #region TAGDESERIALISER
        /// <summary>
        /// Turns a line with paired markers into one TextBlock of runs. The markers are [FB] for
        /// bold, [FS] for strikethrough, [FI] for italic, [FD] for underline, [FR] for blue and
        /// [BB] for white on black. For example, "a[FB]b[/FB]" gives a plain "a" run and a bold "b"
        /// run. Any other bracket token is not a marker and is shown as literal text.
        /// </summary>
        private TextBlock TextToTag(string text)
        {
            TextBlock transformedText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda") };
            Boolean isBold = false;
            Boolean isItalic = false;
            Boolean isDecorate = false;
            Boolean isStrike = false;
            Boolean isClrBLue = false;
            Boolean isChoiceText = false;
            // The pieces come in order, and each marker only switches a flag that the text runs
            // after it will use.
            List<string> recurData = CustomSplitter(text);
            for (int i = 0; i < recurData.Count; i++)
            {
                if (recurData[i] == "[FB]")
                {
                    isBold = true;
                    continue;
                }
                else if (recurData[i] == "[FS]")
                {
                    isStrike = true;
                    continue;
                }
                else if (recurData[i] == "[FI]")
                {
                    isItalic = true;
                    continue;
                }
                else if (recurData[i] == "[FD]")
                {
                    isDecorate = true;
                    continue;
                }
                else if (recurData[i] == "[FR]")
                {
                    isClrBLue = true;
                    continue;
                }
                else if (recurData[i] == "[BB]")
                {
                    isChoiceText = true;
                    continue;
                }
                else if (recurData[i] == "[/FB]")
                {
                    isBold = false;
                    continue;
                }
                else if (recurData[i] == "[/FS]")
                {
                    isStrike = false;
                    continue;
                }
                else if (recurData[i] == "[/FI]")
                {
                    isItalic = false;
                    continue;
                }
                else if (recurData[i] == "[/FD]")
                {
                    isDecorate = false;
                    continue;
                }
                else if (recurData[i] == "[/FR]")
                {
                    isClrBLue = false;
                    continue;
                }
                else if (recurData[i] == "[/BB]")
                {
                    isChoiceText = false;
                    continue;
                }
                else
                {
                    // Each text piece gets its own run with the flags as they stand at that point.
                    // Markers need not be closed, and an unclosed one stays in effect to the end.
                    Run run = new Run { FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal, FontStyle = isItalic ? FontStyles.Italic : FontStyles.Normal};
                    run.Text = recurData[i];
                    if (isDecorate)
                    {
                        run.TextDecorations = TextDecorations.Underline;
                    }
                    if (isStrike)
                    {
                        // When both are on, strikethrough replaces the underline, because
                        // TextDecorations holds only the last value assigned here.
                        run.TextDecorations = TextDecorations.Strikethrough;
                    }
                    if (isClrBLue)
                    {
                        run.Foreground = Brushes.DodgerBlue;
                    }
                    if (isChoiceText)
                    {
                        // The [BB] colours are set after the blue foreground, so they win when
                        // both are on.
                        run.Foreground = Brushes.White;
                        run.Background = Brushes.Black;
                    }
                    transformedText.Inlines.Add(run);
                    continue;
                }
            }
            return transformedText;
        }
        /// <summary>
        /// Splits text into plain pieces and whole "[...]" tokens. For example, "a[FB]b[/FB]" gives
        /// "a", "[FB]", "b", "[/FB]", "". A final empty piece is always added once the text is used
        /// up, and TextToTag renders it as an empty run. A "[" without a following "]" leaves the
        /// rest as one text piece.
        /// </summary>
        private List<string> CustomSplitter(string text)
        {
            List<string> splittedText = new List<string>();
            string recurText = text;
            try
            {
                while (true)
                {
                    // Each pass removes at least one char from recurText, so the loop always ends.
                    int firstIndex = recurText.IndexOf('[');
                    if (firstIndex == -1)
                    {
                        splittedText.Add(recurText);
                        break;
                    }
                    // The "]" is looked for only after the "[", so a "]" that comes earlier is
                    // treated as plain text.
                    int secondIndex = recurText.IndexOf(']', firstIndex);
                    if (secondIndex == -1)
                    {
                        splittedText.Add(recurText);
                        break;
                    }
                    if (firstIndex == 0)
                    {
                        // The "[" is at index 0 here, so the length secondIndex + 1 takes the
                        // whole token, brackets included.
                        splittedText.Add(recurText.Substring(firstIndex, secondIndex + 1));
                        recurText = recurText.Substring(secondIndex + 1, recurText.Length - (secondIndex + 1));
                    }
                    else
                    {
                        // Emits the text before the "[" and keeps the rest, starting at "[", for
                        // the next pass.
                        splittedText.Add(recurText.Substring(0, firstIndex));
                        recurText = recurText.Substring(firstIndex, recurText.Length - firstIndex);
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "CustomSplitter => Preview");
                buttonState = false;
            }

            return splittedText;
        }
        #endregion
        #region EVENTS
        /// <summary>
        /// The caller that opened this window sees true as the result and treats the preview as
        /// accepted.
        /// </summary>
        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// Scrolls the outer ScrollViever by the wheel delta and marks the event handled, so the
        /// tree items do not scroll themselves and the whole page moves instead.
        /// </summary>
        private void ScrollViever_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            try
            {
                // Subtracting the delta makes a forward wheel turn move toward the top.
                ScrollViever.ScrollToVerticalOffset(ScrollViever.VerticalOffset - e.Delta);
                e.Handled = true;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

        }
        /// <summary>
        /// Closes the shared connection that the constructor opened. After this, no command in this
        /// class can run.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            CONNECT.Close();
        }
        #endregion
    }
}
