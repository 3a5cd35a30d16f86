/*
 * Imports tab-indented text files into an SQLite database and shows them in a WPF window as
 * category trees, where each line carries a colored status marker that can be changed and saved
 * back. All methods share the one connection opened in the constructor. Import writes a document
 * row to all_tables, block lines to blocks and indented lines to content, using SplitBlock and
 * SplitString to pull out inline tooltip, color and comment tags. LoadAllTAbles reads the three
 * tables back. DrawAllCategories builds the category items, and DrawAllTables then hangs
 * documents, blocks and nested content lines under them, so categories must be drawn first.
 * TreeViewItems and their headers carry string tags built from names and ids, which the menu
 * handlers parse to find the rows they update, and UpdateAllDataToGrid redraws everything while
 * keeping which items were expanded.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Падло
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Application base directory. The database file name is appended to it directly, and the
        /// images folder is looked up beneath it.
        /// </summary>
        private static string directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The single connection every command in this class uses. It is created with the field and
        /// opened in the constructor, so no query method may run before the constructor has called
        /// Open.
        /// </summary>
        private SQLiteConnection CONNECT = new SQLiteConnection($"Data Source= {directory}db.sqllite; Version=3;UseUTF16Encoding=True;");

        public MainWindow()
        {
            // Order matters here. InitializeComponent creates the named elements (WinBackground,
            // StackDataPanel) that the later calls use, and the connection must be open before any
            // query. DrawAllCategories must fill StackDataPanel before DrawAllTables runs, because
            // DrawAllTables attaches each document to the category item it finds by tag.
            InitializeComponent();
            CONNECT.Open();
            SetWinBackgroud();
            DrawAllCategories();
            DrawAllTables();
        }

        #region base

        /// <summary>
        /// Picks one image at random from the images folder and makes it the window background.
        /// With no .png, .jpg or .jpeg file, the current background stays as it is.
        /// Directory.GetFiles throws when the folder does not exist, and that exception is not
        /// caught here, so it reaches the constructor or the button handler.
        /// </summary>
        private void SetWinBackgroud()
        {
            string[] files = Directory.GetFiles($"{directory}\\images\\");
            // Extensions are compared on the lowercased path, so "Sea.JPG" and "sea.jpeg" both
            // pass and every other file is ignored.
            List<string> listFiles = files.Where(t => t.ToLower().EndsWith(".png") || t.ToLower().EndsWith(".jpg") || t.ToLower().EndsWith(".jpeg")).ToList();
            if (listFiles.Count > 0)
            {
                // The upper bound of Next is exclusive, so with 3 images rnd is 0, 1 or 2.
                int rnd = new Random().Next(0, listFiles.Count);
                // GetFiles returns full paths built from the absolute base directory, so the Uri
                // gets an absolute file path.
                var BackGround = new Uri(listFiles[rnd]);
                this.WinBackground.ImageSource = new BitmapImage(BackGround);
            }
        }

        /// <summary>
        /// Inserts the document row with only its name and category. Import fills Header, CODE and
        /// ToolTIp afterwards, matching on the same name. ExecuteScalar only runs the statement
        /// here, and its result is ignored.
        /// </summary>
        private void CreateTabledb(string tableName, int catId)
        {
            SQLiteCommand cmd = new SQLiteCommand("insert into all_tables (name,cat_id) values (@name,@catId)", CONNECT);
            cmd.Parameters.AddWithValue("@name", tableName);
            cmd.Parameters.AddWithValue("@catId", catId);
            cmd.ExecuteScalar();
        }

        private void OpenFileImport(object sender, RoutedEventArgs e)//считывает файл в стринг лист и передает его в импорт
        {
            OpenFileDialog OFD = new OpenFileDialog();
            // ShowDialog returns a nullable bool, and anything other than true (Cancel or closing
            // the dialog) ends the handler before any file is read.
            if (OFD.ShowDialog() != true)
                return;
            // Each line of the chosen file becomes one list entry. The document goes into category
            // 1 under a name derived from its first line. Import reads data[0] without a check, so
            // the file needs at least one line.
            List<string> data = File.ReadAllLines(OFD.FileName).ToList();
            Import(data, 1);
        }

        /// <summary>
        /// Returns the id of the all_tables row with this name, skipping the row with id 0 as every
        /// name lookup in this class does. When no row matches, ExecuteScalar yields null and
        /// Convert.ToInt32(null) gives 0. The value -1 is returned only when the query throws,
        /// after the error has been shown.
        /// </summary>
        public int SearchIdTable(string tableName)
        {
            int tableId = -1;
            try
            {

                SQLiteCommand cmd = new SQLiteCommand("select id from all_tables where name = @name and id != 0", CONNECT);
                cmd.Parameters.AddWithValue("@name", tableName);
                tableId = Convert.ToInt32(cmd.ExecuteScalar());


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SearchIdTable()");
            }
            return tableId;
        }

        /// <summary>
        /// Parses one block line into SQL-ready fragments. Tabs are removed first. Then the "//"
        /// tooltip, the [CLR]…[/CLR] color and the [COM]…[/COM] comment are cut out in that order,
        /// each later search running on the already-shortened string. Each found value comes back
        /// as ",'value'" with single quotes doubled, and a missing part stays empty. For "Login //
        /// needs account[CLR]Red[/CLR]" the result is ("", ",'// needs account'", ",'Red'", "Login
        /// ").
        /// </summary>
        private (string, string, string, string) SplitBlock(string stroka) // стринг лист без табуляции , бэкграунд, комментарий
        {
            string tooltip = string.Empty;
            string color = string.Empty;
            string comment = string.Empty;
            // Removing tabs first means every index below refers to the tab-free text, and
            // indentation never reaches the stored text.
            stroka = stroka.Replace("\t", string.Empty);
            int indexBlockToolstart = stroka.IndexOf("//");
            int indexBlockToolend = -1;
            // The check is "> 0", not ">= 0", so a "//" at the very start of the line is never
            // treated as a tooltip. The same rule applies to "[CLR]" and "[COM]" below.
            if (indexBlockToolstart > 0)
                indexBlockToolend = stroka.IndexOf("[", indexBlockToolstart);
            // Without a later "[", the tooltip runs to the end of the line. Otherwise it stops
            // just before the first "[" after the "//", so any tags that follow are still parsed.
            if (indexBlockToolstart > 0 && indexBlockToolend == -1)
            {
                // No "[" follows the "//", so the tooltip is everything from "//" to the end of
                // the line, the two slashes included.
                tooltip = stroka.Substring(indexBlockToolstart, stroka.Length - indexBlockToolstart);
                // Replace removes every occurrence of the tooltip text, not only the one found at
                // indexBlockToolstart.
                stroka = stroka.Replace(tooltip, string.Empty);
                // Doubling single quotes keeps the value a valid SQL string literal once it is
                // pasted between quotes. The leading comma lets the fragment follow the fixed
                // values of the INSERT directly.
                tooltip = $",'{tooltip.Replace("'", "''")}'";
            }
            else if (indexBlockToolstart > 0 && indexBlockToolend > 0)
            {
                // The length runs from "//" to the first later "[". For "a // hint[CLR]Red[/CLR]",
                // start 2 and end 9 give "// hint", and the color tag stays in place for the next
                // step.
                tooltip = stroka.Substring(indexBlockToolstart, indexBlockToolend - indexBlockToolstart);
                stroka = stroka.Replace(tooltip, string.Empty);
                tooltip = $",'{tooltip.Replace("'", "''")}'";
            }
            int indexBlockCLRstart = stroka.IndexOf("[CLR]");
            int indexBlockCLRend = stroka.IndexOf("[/CLR]");
            if (indexBlockCLRstart > 0 && indexBlockCLRend > 0)
            {
                // The length end - start + 6 reaches past the 6-character "[/CLR]", so both tags
                // are cut. In "Login [CLR]Red[/CLR]", start is 6, end is 14, and Substring(6, 14)
                // is "[CLR]Red[/CLR]".
                color = stroka.Substring(indexBlockCLRstart, indexBlockCLRend - (indexBlockCLRstart - 6));
                stroka = stroka.Replace(color, string.Empty);
                // Only the inner text remains, such as "Red". The converters later match this
                // value against White, Red, Gray and the other status names.
                color = color.Replace("[CLR]", string.Empty).Replace("[/CLR]", string.Empty);
                color = $",'{color.Replace("'", "''")}'";
            }
            // The comment is searched after the color has been removed, so its indexes refer to
            // the shortened string. It is cut with the same length rule as the color.
            int indexBlockCOMstart = stroka.IndexOf("[COM]");
            int indexBlockCOMend = stroka.IndexOf("[/COM]");
            if (indexBlockCOMstart > 0 && indexBlockCOMend > 0)
            {
                comment = stroka.Substring(indexBlockCOMstart, indexBlockCOMend - (indexBlockCOMstart - 6));
                stroka = stroka.Replace(comment, string.Empty);
                comment = comment.Replace("[COM]", string.Empty).Replace("[/COM]", string.Empty);
                comment = $",'{comment.Replace("'", "''")}'";
            }
            // The positions are (COM text, // text, CLR text, remaining text).
            return (comment, tooltip, color, stroka);
        }

        /// <summary>
        /// Returns the ids of all blocks of one document as a comma-separated string, such as
        /// "4,5,9", for use in the IN (...) lists of other queries. A document without blocks gives
        /// an empty string, and so does a failed query, after its message has been shown.
        /// </summary>
        private string SearchBlockInTable(int idTable)//finc - по ид таблицы получает перечисление ид по block
        {
            List<int> ids = new List<int>();
            string idString = string.Empty;
            try
            {


                // idTable is an int, so interpolating it puts only digits into the SQL text.
                SQLiteCommand cmd = new SQLiteCommand($"select id from blocks where id_table = {idTable}", CONNECT);
                var read = cmd.ExecuteReader();
                while (read.Read())
                {
                    ids.Add(read.GetInt32(0));
                }
                // The reader is closed before this connection runs any other command.
                read.Close();
                if (ids.Count > 0)
                {
                    // A comma follows every id except the last. For ids 4, 5 and 9 the string
                    // grows "4", "4,", "4,5", "4,5,", "4,5,9".
                    for (int i = 0; i < ids.Count; i++)
                    {
                        idString += ids[i].ToString();
                        if (i != ids.Count - 1)
                        {
                            idString += ",";
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SearchBlockInTable");
            }
            return idString;
        }

        /// <summary>
        /// Finds the ids of all content lines of a document in two steps. SearchBlockInTable
        /// supplies the block ids, then content rows whose id_block is in that list are collected
        /// into the same comma-separated format. ResetStatusOnDocument uses the result to find the
        /// content items it repaints.
        /// </summary>
        private string SearchContentInTable(int idTable)
        {
            string id_blocks = SearchBlockInTable(idTable);
            string idString = string.Empty;
            List<int> ids = new List<int>();
            try
            {
                // The block list is pasted straight into the IN clause, so a document without
                // blocks produces "IN ()".
                SQLiteCommand cmd = new SQLiteCommand($"select id from content where id_block IN (" + id_blocks + ")", CONNECT);
                var read = cmd.ExecuteReader();
                while (read.Read())
                {
                    ids.Add(read.GetInt32(0));
                }
                read.Close();
                if (ids.Count > 0)
                {
                    for (int i = 0; i < ids.Count; i++)
                    {
                        idString += ids[i].ToString();
                        if (i != ids.Count - 1)
                        {
                            idString += ",";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SearchContentInTable");
            }
            return idString;
        }
        #endregion

        /// <summary>
        /// Writes one parsed document into the database. When editorTableName keeps its default
        /// string "null", the name is built from the first entry; the editor passes its own name
        /// instead. Entries 0, 1 and 2 set Header, CODE and ToolTIp on the document row. Every
        /// later entry becomes either a block (SaveAndReturnIDBlock) or a content row (SaveContent)
        /// linked to the most recent block. The local functions share data, idTable and
        /// currentIdBlock with the loop, so entries are handled strictly in file order.
        /// </summary>
        private void Import(List<string> data, int catId, string editorTableName = "null")
        {

            string tableName = string.Empty;
            if (editorTableName == "null")
            {
                tableName = CreateTableName(data[0]);
            }
            else { tableName = editorTableName; }

            // Re-importing an existing name first removes its content, then its blocks, then its
            // all_tables row, and creates a new row. If the dialog is declined, nothing is written.
            if (CheckTableName(tableName))
            {
                // TableName_is_exists is shown modally, and only a true result lets the old data
                // be replaced. Any other result returns before anything is written.
                var dialog = new TableName_is_exists(tableName);
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    // The id is looked up before anything is deleted, because the block list used
                    // below is derived from it.
                    int id_table = SearchIdTable(tableName);
                    // Content is deleted first. Its IN list is built from the document's block
                    // ids, and that list would come back empty once the blocks themselves were
                    // gone.
                    SQLiteCommand cmd = new SQLiteCommand("delete from content where id_block IN(" + SearchBlockInTable(id_table) + ")", CONNECT);
                    cmd.ExecuteScalar();
                    SQLiteCommand cmd1 = new SQLiteCommand("delete from blocks where id IN(" + SearchBlockInTable(id_table) + ")", CONNECT);
                    cmd1.ExecuteScalar();
                    // The old document row is removed by name. CreateTabledb then inserts a fresh
                    // row carrying catId, so re-importing with a different catId moves the
                    // document to that category.
                    SQLiteCommand cmd2 = new SQLiteCommand("delete from all_tables where name = @name and id != 0", CONNECT);
                    cmd2.Parameters.AddWithValue("@name", tableName);
                    cmd2.ExecuteScalar();
                    CreateTabledb(tableName, catId);
                }
                else
                {
                    return;
                }
            }
            else
            {
                CreateTabledb(tableName, catId);
            }
            // The id of the row just inserted. The local functions read it through the closure
            // when they write blocks.
            int idTable = SearchIdTable(tableName);
            // Holds the id of the last saved block, and SaveContent links each content line to it.
            // A content line that comes before any block is therefore stored with id_block 0.
            int currentIdBlock = 0;
            for (int i = 0; i < data.Count; i++)
            {
                if (i == 0)
                {
                    // The first entry is stored as Header unconditionally, even when blank.
                    // DrawAllTables shows it as the document title, and LoadAllTAbles sorts
                    // documents by it.
                    SQLiteCommand cmd = new SQLiteCommand("update all_tables set Header = @header where name =  @name and id != 0", CONNECT);
                    cmd.Parameters.AddWithValue("@header", data[0]);
                    cmd.Parameters.AddWithValue("@name", tableName);
                    cmd.ExecuteScalar();
                }
                else if (i == 1)
                {
                    // A blank or whitespace-only second entry leaves CODE untouched by this
                    // update. The third entry follows the same rule for ToolTIp.
                    if (!string.IsNullOrWhiteSpace(data[1]))
                    {
                        SQLiteCommand cmd = new SQLiteCommand("update all_tables set CODE = @code where name = @name and id != 0", CONNECT);
                        cmd.Parameters.AddWithValue("@code", data[i]);
                        cmd.Parameters.AddWithValue("@name", tableName);
                        cmd.ExecuteScalar();
                    }
                }
                else if (i == 2)
                {
                    if (!string.IsNullOrWhiteSpace(data[2]))
                    {
                        SQLiteCommand cmd = new SQLiteCommand("update all_tables set ToolTIp = @tooltip where name = @name and id != 0", CONNECT);
                        cmd.Parameters.AddWithValue("@tooltip", data[i]);
                        cmd.Parameters.AddWithValue("@name", tableName);
                        cmd.ExecuteScalar();
                    }
                }
                else
                {

                    // Finds the index of the first letter in the line. A character counts as a
                    // letter when its lower-case and upper-case forms differ, so tabs, spaces,
                    // digits and punctuation do not count. j stays 0 both when the line starts
                    // with a letter and when it has no letter at all.
                    int j = 0;
                    for (int t = 0; t < data[i].Length; t++)
                    {
                        if (Convert.ToString(data[i][t]).ToLower() != Convert.ToString(data[i][t]).ToUpper())
                        {
                            j = t;
                            break;
                        }
                    }
                    // j == 0 makes the line a block, as with "Login screen" (letter at 0) or
                    // "12345" (no letter). Anything before the first letter makes it content:
                    // "\tEnter password" gives j = 1 and "1. Check" gives j = 3, so a numbered
                    // line is content even without a tab.
                    if (j == 0)
                    {
                        currentIdBlock = SaveAndReturnIDBlock(i);
                    }
                    else
                    {
                        SaveContent(i);
                    }
                }
            }

            // Item1 (the [COM] text) goes to the Comment column, Item2 (the // text) goes to
            // ToolTip, and Item3 (the [CLR] text) goes to Color.
            int SaveAndReturnIDBlock(int i)
            {
                (string, string, string, string) SplitedStrings = SplitBlock(data[i]);
                string comment = SplitedStrings.Item1;
                string tooltip = SplitedStrings.Item2;
                string color = SplitedStrings.Item3;
                string text = SplitedStrings.Item4;

                // Each optional column name is added only when its value fragment is non-empty.
                // This keeps the column list and the values list the same length; with a tooltip
                // and a color but no comment, each list gains exactly two entries.
                string toolname = tooltip == string.Empty ? string.Empty : ",ToolTip";
                string color_name = color == string.Empty ? string.Empty : ",Color";
                string comment_name = comment == string.Empty ? string.Empty : ",Comment";
                int id = -1;
                // The new block id is max(id)+1, or 1 for an empty table. It is chosen here so the
                // method knows the id to return and to give to the content lines that follow.
                SQLiteCommand cmd = new SQLiteCommand("select max(id) from blocks", CONNECT);
                var read = cmd.ExecuteReader();
                while (read.Read())
                {
                    // max() over no rows still returns one row, holding NULL. That is why an empty
                    // table is detected with IsDBNull rather than by the absence of rows.
                    if (read.IsDBNull(0))
                    {
                        id = 1;
                    }
                    else
                    {
                        id = read.GetInt32(0) + 1;
                    }
                }
                read.Close();
                // Only Text goes through a parameter. id and idTable are ints, and the optional
                // fragments were already quoted by SplitBlock. For id 7, document 3 and color Red,
                // the statement inserts into ('id','Text','id_table',Color) the values (7, @text,
                // 3, 'Red').
                SQLiteCommand cmd2 = new SQLiteCommand($"insert into blocks ('id','Text','id_table' {toolname} {color_name} {comment_name}) values ({id},@text, {idTable}  {tooltip} {color} {comment})", CONNECT);
                cmd2.Parameters.AddWithValue("@text", text);
                cmd2.ExecuteScalar();
                // The loop stores the returned id in currentIdBlock.
                return id;
            }

            // Stores one indented line under the most recent block. SplitString applies the same
            // tag extraction as SplitBlock and also counts the leading tabs, which are saved as
            // Tabulation so DrawAllTables can rebuild the nesting. For example, "\t\tCheck login
            // // hint" is stored with Tabulation 2, Text "Check login " and ToolTip "// hint".
            void SaveContent(int i)
            {
                (string, string, string, string, int) SplitedStrings = SplitString(data[i]);
                string comment = SplitedStrings.Item1;
                string tooltip = SplitedStrings.Item2;
                string color = SplitedStrings.Item3;
                string text = SplitedStrings.Item4;
                string toolname = tooltip == string.Empty ? string.Empty : ",ToolTip";
                string color_name = color == string.Empty ? string.Empty : ",Color";
                string comment_name = comment == string.Empty ? string.Empty : ",Comment";
                int tabulationCounter = TabulationCounter(data[i]);
                // currentIdBlock and the tab count are ints, and the text is the only parameter.
                // Tooltip, color and comment arrive already quoted, each with its leading comma.
                SQLiteCommand cmd2 = new SQLiteCommand($"insert into content ('Text','id_block' ,'Tabulation' {toolname} {color_name} {comment_name}) values (@text, {currentIdBlock} , {tabulationCounter} {tooltip} {color} {comment})", CONNECT);
                cmd2.Parameters.AddWithValue("@text", text.Replace("\t", string.Empty));
                cmd2.ExecuteScalar();
            }
        }

        /// <summary>
        /// Counts only leading tabs and stops at the first other character. "\t\tA\tB" gives 2 and
        /// "A\tB" gives 0; an empty or all-tab string returns the count reached when the loop ends.
        /// </summary>
        private int TabulationCounter(string stroka)
        {
            int tabCounter = 0;
            for (int i = 0; i < stroka.Length; i++)
            {
                if (stroka[i] == '\t')
                {
                    tabCounter += 1;
                }
                else
                {
                    return tabCounter;

                }
            }
            return tabCounter;
        }

        /// <summary>
        /// Uses the same extraction as SplitBlock and returns the same first four items (comment,
        /// tooltip, color, remaining text), plus the number of leading tabs as a fifth item.
        /// </summary>
        private (string, string, string, string, int) SplitString(string stroka)//табуляция , ссылка , коментарий , цвет , все что осталось
        {
            int tabulation = 0;
            string color = string.Empty;
            string tooltip = string.Empty;
            string comment = string.Empty;
            // The tabs are counted before the next line strips them; after stripping, the depth
            // would be lost.
            tabulation = TabulationCounter(stroka);
            stroka = stroka.Replace("\t", string.Empty);
            int indexBlockToolstart = stroka.IndexOf("//");
            int indexBlockToolend = -1;
            if (indexBlockToolstart > 0)
                indexBlockToolend = stroka.IndexOf("[", indexBlockToolstart);
            if (indexBlockToolstart > 0 && indexBlockToolend == -1)
            {
                tooltip = stroka.Substring(indexBlockToolstart, stroka.Length - indexBlockToolstart);
                stroka = stroka.Replace(tooltip, string.Empty);
                tooltip = $",'{tooltip.Replace("'", "''")}'";
            }
            else if (indexBlockToolstart > 0 && indexBlockToolend > 0)
            {
                tooltip = stroka.Substring(indexBlockToolstart, indexBlockToolend - indexBlockToolstart);
                stroka = stroka.Replace(tooltip, string.Empty);
                tooltip = $",'{tooltip.Replace("'", "''")}'";
            }
            int indexBlockCLRstart = stroka.IndexOf("[CLR]");
            int indexBlockCLRend = stroka.IndexOf("[/CLR]");
            if (indexBlockCLRstart > 0 && indexBlockCLRend > 0)
            {
                color = stroka.Substring(indexBlockCLRstart, indexBlockCLRend - (indexBlockCLRstart - 6));
                stroka = stroka.Replace(color, string.Empty);
                color = color.Replace("[CLR]", string.Empty).Replace("[/CLR]", string.Empty);
                color = $",'{color.Replace("'", "''")}'";
            }
            int indexBlockCOMstart = stroka.IndexOf("[COM]");
            int indexBlockCOMend = stroka.IndexOf("[/COM]");
            if (indexBlockCOMstart > 0 && indexBlockCOMend > 0)
            {
                comment = stroka.Substring(indexBlockCOMstart, indexBlockCOMend - (indexBlockCOMstart - 6));
                stroka = stroka.Replace(comment, string.Empty);
                comment = comment.Replace("[COM]", string.Empty).Replace("[/COM]", string.Empty);
                comment = $",'{comment.Replace("'", "''")}'";
            }
            return (comment, tooltip, color, stroka, tabulation);
        }

        /// <summary>
        /// Reports whether a document row with this name (and an id other than 0) exists. Import
        /// uses it to choose between asking about replacement and creating a new row. A query error
        /// is shown and counts as false, so Import then goes on to insert a row.
        /// </summary>
        private bool CheckTableName(string tableName)
        {
            SQLiteCommand cmd = new SQLiteCommand("select * from all_tables where name = @name and id != 0", CONNECT);
            cmd.Parameters.AddWithValue("@name", tableName);
            try
            {
                var read = cmd.ExecuteReader();
                if (read.HasRows)
                {
                    read.Close();
                    return true;
                }
                read.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CheckTableName");
            }
            return false;
        }

        /// <summary>
        /// Turns a header into a document name. The header is lowercased and split on single
        /// spaces. In each word, digits and other non-letters are dropped, '.' becomes '_',
        /// Cyrillic letters are transliterated and other letters are kept, then the words are
        /// joined with '_'. For "Отчёт 2.1 Итоги" the words become "otchjot", "_" and "itogi",
        /// giving "otchjot___itogi". Consecutive spaces yield empty words and so extra underscores,
        /// and the digits 0–9 never appear in the result.
        /// </summary>
        private string CreateTableName(string stroka)
        {
            stroka = stroka.ToLower();
            string RetName = string.Empty;
            // Only 0–9 are listed here. Other characters without case, including other digit
            // forms, are removed by the letter test further down.
            char[] NumberArray = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            string[] tmpStr = stroka.Split(' ');
            List<string> ListString = new List<string>();
            try
            {
                for (int i = 0; i < tmpStr.Length; i++)
                {
                    string TmpString = string.Empty;
                    for (int j = 0; j < tmpStr[i].Length; j++)
                    {
                        if (NumberArray.Contains(tmpStr[i][j]))
                        {
                            continue;
                        }
                        else
                        {
                            // A dot is kept as an underscore, so "2.1" leaves "_" once its digits
                            // are gone.
                            if (tmpStr[i][j] == '.')
                            {
                                TmpString += "_";
                            }
                            else
                            {
                                // Characters whose lower-case and upper-case forms match, such as
                                // '№', '-' or quotes, are dropped.
                                if (Convert.ToString(tmpStr[i][j]).ToLower() == Convert.ToString(tmpStr[i][j]).ToUpper())
                                {
                                    continue;
                                }
                                else
                                {
                                    // The input is already lowercase, so only lowercase Cyrillic
                                    // cases are needed, and ъ and ь add nothing.
                                    switch (tmpStr[i][j])
                                    {
                                        case 'а':
                                            TmpString += "a";
                                            break;
                                        case 'б':
                                            TmpString += "b";
                                            break;
                                        case 'в':
                                            TmpString += "v";
                                            break;
                                        case 'г':
                                            TmpString += "g";
                                            break;
                                        case 'д':
                                            TmpString += "d";
                                            break;
                                        case 'е':
                                            TmpString += "e";
                                            break;
                                        case 'ё':
                                            TmpString += "jo";
                                            break;
                                        case 'ж':
                                            TmpString += "zh";
                                            break;
                                        case 'з':
                                            TmpString += "z";
                                            break;
                                        case 'и':
                                            TmpString += "i";
                                            break;
                                        case 'й':
                                            TmpString += "jj";
                                            break;
                                        case 'к':
                                            TmpString += "k";
                                            break;
                                        case 'л':
                                            TmpString += "l";
                                            break;
                                        case 'м':
                                            TmpString += "m";
                                            break;
                                        case 'н':
                                            TmpString += "n";
                                            break;
                                        case 'о':
                                            TmpString += "o";
                                            break;
                                        case 'п':
                                            TmpString += "p";
                                            break;
                                        case 'р':
                                            TmpString += "r";
                                            break;
                                        case 'с':
                                            TmpString += "s";
                                            break;
                                        case 'т':
                                            TmpString += "t";
                                            break;
                                        case 'у':
                                            TmpString += "u";
                                            break;
                                        case 'ф':
                                            TmpString += "f";
                                            break;
                                        case 'х':
                                            TmpString += "kh";
                                            break;
                                        case 'ц':
                                            TmpString += "c";
                                            break;
                                        case 'ч':
                                            TmpString += "ch";
                                            break;
                                        case 'ш':
                                            TmpString += "sh";
                                            break;
                                        case 'щ':
                                            TmpString += "shh";
                                            break;
                                        case 'ы':
                                            TmpString += "y";
                                            break;
                                        case 'ъ':
                                            break;
                                        case 'ь':
                                            break;
                                        case 'э':
                                            TmpString += "eh";
                                            break;
                                        case 'ю':
                                            TmpString += "yu";
                                            break;
                                        case 'я':
                                            TmpString += "ya";
                                            break;
                                        // Letters outside the table, such as Latin ones, are
                                        // copied unchanged.
                                        default:
                                            TmpString += tmpStr[i][j].ToString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    ListString.Add(TmpString);
                }
                // An underscore follows every word but the last, so the words "a" and "b" give
                // "a_b".
                for (int i = 0; i < ListString.Count; i++)
                {
                    RetName += ListString[i];
                    if (i != ListString.Count - 1) RetName += "_";
                }
            }
            catch (Exception ex)
            {
                // On an exception, the message is shown and RetName is returned as it stands,
                // which is empty unless the joining loop had already started.
                MessageBox.Show(ex.Message, "CreateTableName()");
            }
            return RetName;
        }

        /// <summary>
        /// Reads every document row except id 0, ordered by Header, then each document's blocks
        /// ordered by id, then each block's content lines ordered by id. This builds the object
        /// tree that DrawAllTables renders. Each reader is closed before the next query runs on the
        /// shared connection. Name, Header and Text are read with GetString without a null check,
        /// while ToolTip, Code, Color and Comment become null when the column is NULL. On an error,
        /// the message is shown and the documents loaded so far are returned.
        /// </summary>
        private List<Document> LoadAllTAbles()
        {
            List<Document> AllDocument = new List<Document>();
            try
            {
                SQLiteCommand cmd = new SQLiteCommand("select id,name,cat_id,ToolTip,Code,Header from all_tables where id != 0 order by Header asc", CONNECT);
                var read = cmd.ExecuteReader();
                while (read.Read())
                {
                    AllDocument.Add(new Document
                    {
                        Id = read.GetInt32(0),
                        Name = read.GetString(1),
                        Cat_id = read.GetInt32(2),
                        ToolTIp = read.IsDBNull(3) ? null : read.GetString(3),
                        Code = read.IsDBNull(4) ? null : read.GetString(4),
                        Header = read.GetString(5),
                    });
                }
                read.Close();
                for (int i = 0; i < AllDocument.Count; i++)
                {
                    // Ordering by id gives blocks in import order, because SaveAndReturnIDBlock
                    // hands out increasing ids. DrawAllTables likewise takes the id order of
                    // content lines as their line order when nesting them.
                    SQLiteCommand cmd2 = new SQLiteCommand($"select id,id_table,text,color,tooltip,comment from blocks where id_table = {AllDocument[i].Id} order by id asc", CONNECT);
                    var read1 = cmd2.ExecuteReader();
                    while (read1.Read())
                    {
                        AllDocument[i].Blocks.Add(new Block
                        {
                            Id = read1.GetInt32(0),
                            IdTable = read1.GetInt32(1),
                            Text = read1.GetString(2),
                            Color = read1.IsDBNull(3) ? null : read1.GetString(3),
                            ToolTip = read1.IsDBNull(4) ? null : read1.GetString(4),
                            Comment = read1.IsDBNull(5) ? null : read1.GetString(5),
                        });
                    }
                    read1.Close();
                    if (AllDocument[i].Blocks.Count > 0)
                    {
                        for (int j = 0; j < AllDocument[i].Blocks.Count; j++)
                        {
                            SQLiteCommand cmd3 = new SQLiteCommand($"select id,id_block,text,color,tooltip,comment,tabulation from content where id_block = {AllDocument[i].Blocks[j].Id} order by id asc", CONNECT);
                            var read2 = cmd3.ExecuteReader();
                            while (read2.Read())
                            {
                                AllDocument[i].Blocks[j].Contents.Add(new Content
                                {
                                    Id = read2.GetInt32(0),
                                    IdBlock = read2.GetInt32(1),
                                    Text = read2.GetString(2),
                                    Color = read2.IsDBNull(3) ? null : read2.GetString(3),
                                    ToolTip = read2.IsDBNull(4) ? null : read2.GetString(4),
                                    Comment = read2.IsDBNull(5) ? null : read2.GetString(5),
                                    Tabulation = read2.GetInt32(6),
                                });
                            }
                            read2.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "LOADDATA");
            }
            return AllDocument;
        }

        /// <summary>
        /// Returns the name of the document's category, which DrawAllCategories uses as the Tag of
        /// that category's TreeViewItem. When no row matches, ExecuteScalar yields null and
        /// Convert.ToString turns it into an empty string.
        /// </summary>
        private string ReturnCatTagForTable(string tableName)
        {
            SQLiteCommand cmd = new SQLiteCommand("select c.name from all_tables a join categories c ON c.id = a.cat_id where a.name = @name and a.id != 0", CONNECT);
            cmd.Parameters.AddWithValue("@name", tableName);
            return Convert.ToString(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Finds the first TreeViewItem under StackDataPanel whose Tag text equals tag, or returns
        /// null. The top-level children are TreeViews, so the items come from FindLogicalChildren,
        /// which walks the whole logical tree. Each call therefore visits every item drawn so far,
        /// and the drawing code calls it once per nested line. Lookups depend on distinct tags:
        /// category names, document name plus id, and "block" or "content" plus id.
        /// </summary>
        private TreeViewItem SearchTreeViewItem(string tag)
        {
            List<TreeViewItem> itemsFull = new List<TreeViewItem>();
            foreach (var obj in LogicalTreeHelper.GetChildren(StackDataPanel))
            {
                if (obj is DependencyObject)
                {
                    var depObj = (DependencyObject)obj;
                    if (depObj is TreeViewItem) { itemsFull.Add(depObj as TreeViewItem); }
                    foreach (var childOfChild in FindLogicalChildren<TreeViewItem>(depObj))
                    {
                        itemsFull.Add(childOfChild);
                    }
                }
            }
            // ToString is called on every item's Tag, so each TreeViewItem in the panel needs a
            // non-null Tag.
            return itemsFull.Where(t => t.Tag.ToString() == tag).FirstOrDefault();
        }

        /// <summary>
        /// Yields every logical descendant of type T, each node before its own descendants
        /// (depth-first, pre-order), which is the order FirstOrDefault sees them in. Logical
        /// children can be plain objects such as strings, so only DependencyObjects are checked and
        /// searched further. A null start yields nothing.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (var rawChild in LogicalTreeHelper.GetChildren(depObj))
                {
                    if (rawChild is DependencyObject)
                    {
                        var child = (DependencyObject)rawChild;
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

        /// <summary>
        /// Builds the category trees in StackDataPanel. Each category with a NULL cat_id gets its
        /// own TreeView with one root item, and every other category is then hung under the item of
        /// the category its cat_id points to. Items are tagged with the category name, and both the
        /// skip check and the parent lookup go by that name, so category names need to be distinct
        /// for the tree to come out right.
        /// </summary>
        private void DrawAllCategories()
        {
            try
            {
                List<Categories> Category = new List<Categories>();
                SQLiteCommand cmd = new SQLiteCommand("select id,name from categories where cat_id is null order by name asc", CONNECT);
                var read = cmd.ExecuteReader();
                while (read.Read())
                {
                    Category.Add(new Categories { id = read.GetInt32(0), Name = read.GetString(1) });
                }
                read.Close();
                //добавление главных категорий
                for (int i = 0; i < Category.Count; i++)
                {
                    TreeView view = new TreeView();
                    view.Margin = new Thickness(0, 0, 0, 5);
                    // Wheel events on trees and items are redirected to the outer ScrollViever, as
                    // ScrollViever_MouseWheel describes.
                    view.MouseWheel += ScrollViever_MouseWheel;
                    TreeViewItem TreeVievItem = new TreeViewItem()
                    {
                        Header = CatMainTextBlock(Category[i].Name),
                        Style = FindResource("TreeViewMainCat") as Style,
                        Tag = Category[i].Name
                    };
                    TreeVievItem.MouseWheel += ScrollViever_MouseWheel;
                    view.Items.Add(TreeVievItem);
                    StackDataPanel.Children.Add(view);
                }
                //добавление всех  категорий
                List<Categories> cats = new List<Categories>();
                SQLiteCommand cmd2 = new SQLiteCommand("select id,name,cat_id from categories where cat_id  is not null order by name asc", CONNECT);
                var read2 = cmd2.ExecuteReader();
                while (read2.Read())
                {
                    cats.Add(new Categories { id = read2.GetInt32(0), Name = read2.GetString(1), CatId = read2.GetInt32(2) });
                }
                read2.Close();

                // cats1 holds every category, so a parent can be found by id whether it is
                // top-level or itself a subcategory.
                List<Categories> cats1 = new List<Categories>();
                cats1.AddRange(Category);
                cats1.AddRange(cats);

                // After each attachment, the scan restarts (i = -1 below), so a subcategory whose
                // parent was not drawn yet gets placed on a later pass. Example, sorted by name: B
                // under A, and A under a root. Pass 1 skips B (no item for A yet) and adds A, pass
                // 2 adds B, and pass 3 finds both present, which ends the loop. A subcategory
                // whose parent never gets an item is skipped on every pass.
                for (int i = 0; i < cats.Count; i++)
                {
                    int cat_id = cats[i].CatId;
                    string name = cats[i].Name;
                    // A category that is already attached is recognised by its name tag and
                    // skipped.
                    if (SearchTreeViewItem(name) != null)
                        continue;
                    // Every subcategory's cat_id must match an existing category id. Otherwise
                    // this list is empty, indexing it throws, and the catch shows the message and
                    // ends the drawing of further subcategories.
                    var arrayTMP = cats1.Where(t => t.id == cat_id).OrderBy(t => t.id).ToList();
                    TreeViewItem MainCat = SearchTreeViewItem(arrayTMP[0].Name);
                    if (MainCat == null)
                    {
                        continue;
                    }
                    else
                    {
                        // The palette entry is chosen from i, the subcategory's position in cats,
                        // so the colors repeat every five entries.
                        TreeViewItem SecondaryCat = new TreeViewItem()
                        {
                            Header = CatSecondaryTextBlock(cats[i].Name),
                            Style = FindResource("TreeViewSecCat") as Style,
                            Tag = cats[i].Name,
                            BorderThickness = new Thickness(1),
                            BorderBrush = SecondaryCatRandColor(i).Item1,
                            Background = SecondaryCatRandColor(i).Item2
                        };
                        SecondaryCat.MouseWheel += ScrollViever_MouseWheel;
                        MainCat.Items.Add(SecondaryCat);
                        // i = -1 becomes 0 after the loop's i++, restarting the scan from the
                        // first subcategory.
                        i = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DrawCateg");
            }
        }

        /// <summary>
        /// Renders every loaded document under its category item. Each document gets a header with
        /// its title and an optional [?] icon, a four-entry context menu, one item per block, and
        /// the block's content lines nested by their Tabulation. Document items are tagged name
        /// plus id, block items "block" plus id, and content items "content" plus id.
        /// SearchTreeViewItem relies on these tags here to find the parent of a nested line, and
        /// later in ResetStatusOnDocument and UpdateAllDataToGrid. Any exception shows a message
        /// and stops the drawing of the remaining documents.
        /// </summary>
        private void DrawAllTables()
        {
            try
            {
                var AllDocument = LoadAllTAbles();
                for (int i = 0; i < AllDocument.Count; i++)
                {
                    StackPanel MainHeader = new StackPanel { Orientation = Orientation.Horizontal };
                    TextBlock MainText = new TextBlock { Text = AllDocument[i].Header, FontSize = 15, FontFamily = new FontFamily("Helvetica") };

                    // All four menu entries carry the document name in Tag. StartEditDoc and
                    // DeleteDocument read it there, while the other two handlers work from the
                    // item the menu was opened on.
                    ContextMenu cm = new ContextMenu();
                    MenuItem jump = new MenuItem() { Header = "Открыть полностью", Tag = AllDocument[i].Name };
                    cm.Items.Add(jump);

                    MenuItem reset = new MenuItem() { Header = "Сбросить статусы", Tag = AllDocument[i].Name };
                    cm.Items.Add(reset);

                    MenuItem edit = new MenuItem() { Header = "Редактировать документ", Tag = AllDocument[i].Name };
                    cm.Items.Add(edit);

                    MenuItem delete = new MenuItem() { Header = "Удалить документ", Tag = AllDocument[i].Name };
                    cm.Items.Add(delete);


                    delete.Click += DeleteDocument;
                    edit.Click += StartEditDoc;
                    jump.Click += OpenChildTreeVievItem;
                    reset.Click += ResetStatusOnDocument;


                    MainHeader.Children.Add(MainText);
                    // The [?] icon appears only when the document has a Code or a ToolTIp. Its
                    // hover tooltip lists both, and clicking it opens AdditionInfo with the same
                    // text.
                    if (AllDocument[i].Code != null || AllDocument[i].ToolTIp != null)
                    {
                        TextBlock SecondText = new TextBlock { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };
                        MainHeader.Children.Add(SecondText);
                        string tempText = string.Empty;
                        Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                        StackPanel stack = new StackPanel { Orientation = Orientation.Vertical };
                        border.Child = stack;
                        // ShowDuration is given in milliseconds.
                        ToolTipService.SetShowDuration(SecondText, 105000);

                        if (AllDocument[i].Code != null)
                        {
                            TextBlock AddText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = AllDocument[i].Code + " " };
                            stack.Children.Add(AddText);
                            tempText += AllDocument[i].Code;
                        }
                        if (AllDocument[i].ToolTIp != null)
                        {
                            // A newline separates Code and ToolTIp in the click text only when
                            // both exist.
                            if (AllDocument[i].Code != null)
                                tempText += "\n";
                            tempText += AllDocument[i].ToolTIp;
                            TextBlock AddText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = AllDocument[i].ToolTIp + " " };
                            stack.Children.Add(AddText);
                        }
                        SecondText.Tag = tempText;
                        SecondText.MouseLeftButtonUp += Tool_MouseLeftButtonUp;
                        SecondText.ToolTip = border;
                    }
                    // The Tag joins name and id with nothing between, as in "otchjot___itogi12";
                    // ResetStatusOnDocument recovers the id by collecting its digits.
                    TreeViewItem treeDocument = new TreeViewItem()
                    {
                        Header = MainHeader,
                        Tag = AllDocument[i].Name + Convert.ToString(AllDocument[i].Id),
                        BorderThickness = new Thickness(1),
                        BorderBrush = DocumentRandColor(i).Item1,
                        Background = DocumentRandColor(i).Item2,
                        Style = FindResource("TreeViewItemHeader") as Style,
                    };
                    treeDocument.MouseWheel += ScrollViever_MouseWheel;
                    treeDocument.ContextMenu = cm;
                    // The document is attached to the category whose name ReturnCatTagForTable
                    // returns. When no item has that tag, SearchResult is null, the next line
                    // throws, and the catch ends the drawing.
                    var SearchResult = SearchTreeViewItem(ReturnCatTagForTable(AllDocument[i].Name));
                    SearchResult.Items.Add(treeDocument);
                    for (int j = 0; j < AllDocument[i].Blocks.Count; j++)
                    {
                        ContextMenu cm2 = new ContextMenu();
                        // The comment menu's tag starts with "blocks", while the item's own tag
                        // starts with "block". OpenComment_Click passes that word on to
                        // CommentViewer as the item type.
                        MenuItem mi2 = new MenuItem() { Header = "Открыть комментарии", Tag = "blocks" + AllDocument[i].Blocks[j].Id.ToString() };
                        cm2.Items.Add(mi2);
                        mi2.Click += OpenComment_Click;

                        // BlockConverter gets "blocks", the table name that ChandgeStatusColor
                        // later reads from the header's tag to build its UPDATE.
                        TreeViewItem block = new TreeViewItem
                        {
                            Style = FindResource("TreeViewItemUsually") as Style,
                            Header = BlockConverter(AllDocument[i].Blocks[j], "blocks"),
                            Tag = "block" + AllDocument[i].Blocks[j].Id.ToString(),
                            ContextMenu = cm2
                        };
                        treeDocument.Items.Add(block);
                        // Content lines nest by comparing each line's Tabulation with the previous
                        // line's. A deeper line becomes a child of the previous line. An equal or
                        // shallower line goes under the nearest earlier line with a smaller
                        // Tabulation, or directly under the block when there is none. For tabs 1,
                        // 2, 2, 1, 3, entry 0 goes under the block, entries 1 and 2 under entry 0,
                        // entry 3 under the block, and entry 4 under entry 3.
                        for (int k = 0; k < AllDocument[i].Blocks[j].Contents.Count; k++)
                        {
                            ContextMenu cm_cont = new ContextMenu();
                            MenuItem mi_cont = new MenuItem() { Header = "Открыть комментарии", Tag = "content" + AllDocument[i].Blocks[j].Contents[k].Id.ToString() };
                            cm_cont.Items.Add(mi_cont);
                            mi_cont.Click += OpenComment_Click;
                            // The first content line of a block goes straight under the block,
                            // whatever its Tabulation.
                            if (k == 0)
                            {
                                TreeViewItem tgc = new TreeViewItem
                                {
                                    Style = FindResource("TreeViewItemUsually") as Style,
                                    Header = ContentConverter(AllDocument[i].Blocks[j].Contents[k], "content"),
                                    Tag = "content" + AllDocument[i].Blocks[j].Contents[k].Id.ToString(),
                                    ContextMenu = cm_cont
                                };
                                tgc.MouseWheel += ScrollViever_MouseWheel;
                                block.Items.Add(tgc);
                            }
                            else
                            {
                                int CurrentTabulation = AllDocument[i].Blocks[j].Contents[k].Tabulation;
                                int PrevTabulation = AllDocument[i].Blocks[j].Contents[k - 1].Tabulation;
                                // A deeper line goes under the previous line even when it is
                                // several tabs deeper, so a jump from 1 to 3 tabs nests only one
                                // level.
                                if (CurrentTabulation > PrevTabulation)
                                {
                                    TreeViewItem tgc = new TreeViewItem
                                    {
                                        Style = FindResource("TreeViewItemUsually") as Style,
                                        Header = ContentConverter(AllDocument[i].Blocks[j].Contents[k], "content"),
                                        Tag = "content" + AllDocument[i].Blocks[j].Contents[k].Id.ToString(),
                                        ContextMenu = cm_cont
                                    };
                                    tgc.MouseWheel += ScrollViever_MouseWheel;
                                    // The previous line's item was added in the previous
                                    // iteration, so this tag lookup finds it.
                                    TreeViewItem prev = SearchTreeViewItem("content" + AllDocument[i].Blocks[j].Contents[k - 1].Id.ToString());
                                    prev.Items.Add(tgc);
                                }
                                else if (CurrentTabulation == PrevTabulation)
                                {
                                    TreeViewItem tgc = new TreeViewItem
                                    {
                                        Style = FindResource("TreeViewItemUsually") as Style,
                                        Header = ContentConverter(AllDocument[i].Blocks[j].Contents[k], "content"),
                                        Tag = "content" + AllDocument[i].Blocks[j].Contents[k].Id.ToString(),
                                        ContextMenu = cm_cont
                                    };
                                    tgc.MouseWheel += ScrollViever_MouseWheel;
                                    int ParentId = -1;
                                    // Scans backwards for the nearest earlier line with a smaller
                                    // Tabulation, keeping its id rather than its index.
                                    for (int tab = k - 1; tab >= 0; tab--)
                                    {
                                        int tabmax = AllDocument[i].Blocks[j].Contents[tab].Tabulation;
                                        if (tabmax < CurrentTabulation)
                                        {
                                            ParentId = AllDocument[i].Blocks[j].Contents[tab].Id;
                                            break;
                                        }
                                    }
                                    if (ParentId == -1)
                                    {
                                        block.Items.Add(tgc);
                                    }
                                    else
                                    {
                                        TreeViewItem prev = SearchTreeViewItem("content" + ParentId.ToString());
                                        prev.Items.Add(tgc);
                                    }
                                }
                                else if (CurrentTabulation < PrevTabulation)
                                {
                                    TreeViewItem tgc = new TreeViewItem
                                    {
                                        Style = FindResource("TreeViewItemUsually") as Style,
                                        Header = ContentConverter(AllDocument[i].Blocks[j].Contents[k], "content"),
                                        Tag = "content" + AllDocument[i].Blocks[j].Contents[k].Id.ToString(),
                                        ContextMenu = cm_cont
                                    };
                                    tgc.MouseWheel += ScrollViever_MouseWheel;
                                    int ParentIndex = -1;
                                    // Uses the same backward scan as the equal case, but keeps the
                                    // index and reads the id from it afterwards. Both branches
                                    // place the item the same way.
                                    for (int tab = k - 1; tab >= 0; tab--)
                                    {
                                        int tabmax = AllDocument[i].Blocks[j].Contents[tab].Tabulation;
                                        if (tabmax < CurrentTabulation)
                                        {
                                            ParentIndex = tab;
                                            break;
                                        }
                                    }
                                    if (ParentIndex == -1)
                                    {
                                        block.Items.Add(tgc);
                                    }
                                    else
                                    {
                                        TreeViewItem prev = SearchTreeViewItem("content" + AllDocument[i].Blocks[j].Contents[ParentIndex].Id.ToString());
                                        prev.Items.Add(tgc);
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DrawAllTables(---)");
            }
        }

        /// <summary>
        /// Context-menu handler. PlacementTarget is the document item the menu was opened on; all
        /// its descendants are expanded first, then the item itself.
        /// </summary>
        public static void OpenChildTreeVievItem(object sender, RoutedEventArgs e)//меняет состоение параметра  Isexpanded
        {
            TreeViewItem targetDocument = ((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as TreeViewItem;
            OpenChildTreeVievItem(targetDocument);
            targetDocument.IsExpanded = true;
        }

        /// <summary>
        /// Recursively sets IsExpanded on every descendant. The foreach casts each child to
        /// TreeViewItem, which holds for the trees DrawAllTables builds; a failed cast is caught
        /// and shown.
        /// </summary>
        internal static void OpenChildTreeVievItem(TreeViewItem items)
        {
            try
            {
                foreach (TreeViewItem item in items.Items)
                {
                    if (item.Items.Count > 0)
                    {
                        item.IsExpanded = true;
                        OpenChildTreeVievItem(item);

                    }
                    else
                    {
                        item.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OpenChildTreeVievItem");
            }
        }

        /// <summary>
        /// Opens a non-modal AdditionInfo window with the text stored in the clicked [?] icon's
        /// Tag. The mouse position is taken relative to this window and converted with
        /// PointToScreen, and the result becomes the window's Left and Top. Owner ties the new
        /// window to the main one.
        /// </summary>
        private void Tool_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) // открывает окно дополнительной информации о конкретном доке
        {
            Point mousePos = Mouse.GetPosition(this);
            Point mousePosvin = this.PointToScreen(mousePos);
            AdditionInfo AI = new AdditionInfo((sender as TextBlock).Tag.ToString());
            AI.Owner = this;
            AI.Left = mousePosvin.X;
            AI.Top = mousePosvin.Y;
            AI.Show();
        }

        /// <summary>
        /// Header text for a top-level category. It matches CatSecondaryTextBlock except for the
        /// thin font weight.
        /// </summary>
        private TextBlock CatMainTextBlock(string text)
        {
            return new TextBlock { Text = text, FontFamily = new FontFamily("Veranda"), FontSize = 14, FontWeight = FontWeights.Thin };
        }

        private TextBlock CatSecondaryTextBlock(string text)
        {
            return new TextBlock { Text = text, FontFamily = new FontFamily("Veranda"), FontSize = 14 };
        }

        /// <summary>
        /// Builds the header of a content line: a status ellipse, the text rendered through
        /// TextToTag, an optional [?] tooltip icon, and an '@' mark when the line has a comment.
        /// The panel's Tag is the id followed by tableName, such as "42content". ChandgeStatusColor
        /// splits it back into id 42 and table content to write the status.
        /// </summary>
        private StackPanel ContentConverter(Content thisString, string tableName)//создает стат панель для аттачмента в hedaer TreeViewItem - конкретно для content (находится в grid стэк панели) стат панель состоит из элипса и текст блока
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Tag = Convert.ToString(thisString.Id) + tableName };
            Ellipse ellipse = new Ellipse
            {
                Height = 12,
                Width = 12,
                Margin = new Thickness(0, 0, 5, 2),
                StrokeThickness = 1,
                Stroke = Brushes.Black,
                VerticalAlignment = VerticalAlignment.Center,
                Fill = Brushes.White
            };
            // Color holds a status name, either written by ChandgeStatusColor or imported from a
            // [CLR] tag. Gray and Blue are drawn as SlateGray and RoyalBlue. Null or any other
            // value matches no case and keeps the white fill.
            switch (thisString.Color)
            {
                case "White":
                    ellipse.Fill = Brushes.White;
                    break;
                case "Red":
                    ellipse.Fill = Brushes.Red;
                    break;
                case "Gray":
                    ellipse.Fill = Brushes.SlateGray;
                    break;
                case "Green":
                    ellipse.Fill = Brushes.Green;
                    break;
                case "Orange":
                    ellipse.Fill = Brushes.Orange;
                    break;
                case "Blue":
                    ellipse.Fill = Brushes.RoyalBlue;
                    break;
                case "Violet":
                    ellipse.Fill = Brushes.Violet;
                    break;
            }
            //контекст меню для элипса в конкретном блоке
            ContextMenu cm_ell = new ContextMenu();
            ellipse.ContextMenu = cm_ell;
            // Seven status entries, each drawn in its own color. Clicking one calls
            // ChandgeStatusColor, which maps the entry's header text to a fill and a stored Color
            // name; the second entry's text is black, yet it sets Gray.
            Dictionary<string, Brush> MenuItems = new Dictionary<string, Brush>();
            MenuItems.Add("Нет данных", Brushes.Black);
            MenuItems.Add("Хер его знает", Brushes.Black);
            MenuItems.Add("Работает", Brushes.Green);
            MenuItems.Add("НЕ работает", Brushes.Red);
            MenuItems.Add("Частично работает", Brushes.Orange);
            MenuItems.Add("Не могу проверить", Brushes.RoyalBlue);
            MenuItems.Add("Ожидаем ответа Аналитика", Brushes.Violet);

            foreach (var item in MenuItems)
            {
                MenuItem menu = new MenuItem() { Header = item.Key, Foreground = item.Value, FontWeight = FontWeights.Bold };
                menu.Click += ChandgeStatusColor;
                cm_ell.Items.Add(menu);
            }


            // TextToTag turns [FB], [FI] and the other inline tags into styled runs.
            TextBlock txt = TextToTag(thisString.Text);
            stackPanel.Children.Add(ellipse);
            stackPanel.Children.Add(txt);
            if (thisString.ToolTip != null)
            {
                TextBlock toolIcon = new TextBlock() { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };



                // Clicking the icon shows the tooltip with its "|n" and "|N" markers turned into
                // real line breaks.
                string replacedTooltip = thisString.ToolTip.Replace("|N", "\n").Replace("|n", "\n");
                toolIcon.Tag = replacedTooltip;
                toolIcon.MouseLeftButtonUp += Tool_MouseLeftButtonUp;



                Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                StackPanel stack = new StackPanel { Orientation = Orientation.Vertical };
                border.Child = stack;
                ToolTipService.SetShowDuration(toolIcon, 105000);
                // On hover, the same text is split at those markers into one TextBlock per line,
                // so "// see spec|nstep 2" gives "// see spec" and "step 2".
                var strings = thisString.ToolTip.Split(new string[] { "|n", "|N" }, StringSplitOptions.None);
                for (int i = 0; i < strings.Length; i++)
                {
                    TextBlock AddText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = strings[i] + " " };
                    stack.Children.Add(AddText);
                }

                toolIcon.ToolTip = border;
                stackPanel.Children.Add(toolIcon);
            }
            // The '@' mark appears only for a comment that is not null, not empty and not a single
            // space. The comment itself is opened through the item's context menu in
            // CommentViewer.
            if (thisString.Comment != null && thisString.Comment != " " && thisString.Comment != String.Empty)
            {
                TextBlock commentIcon = new TextBlock() { Text = "\t@", Foreground = Brushes.Teal, FontWeight = FontWeights.Bold };
                stackPanel.Children.Add(commentIcon);
            }
            return stackPanel;
        }

        /// <summary>
        /// Block counterpart of ContentConverter. It is the same except that the status marker is a
        /// small rounded rectangle instead of an ellipse, and its caller passes "blocks", so the
        /// tag reads like "7blocks".
        /// </summary>
        private StackPanel BlockConverter(Block thisString, string tableName)//создает стат панель для аттачмента в hedaer TreeViewItem - конкретно для content (находится в grid стэк панели) стат панель состоит из прямоугольника и текст блока
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Tag = Convert.ToString(thisString.Id) + tableName };
            Rectangle rectangle = new Rectangle
            {
                Height = 10,
                Width = 10,
                RadiusX = 1,
                RadiusY = 1,
                Margin = new Thickness(0, 0, 5, 2),
                StrokeThickness = 1,
                Stroke = Brushes.Black,
                VerticalAlignment = VerticalAlignment.Center,
                Fill = Brushes.White
            };
            // Uses the same name-to-brush mapping as the content markers, so a status written to
            // either table reads back the same way.
            switch (thisString.Color)
            {
                case "White":
                    rectangle.Fill = Brushes.White;
                    break;
                case "Red":
                    rectangle.Fill = Brushes.Red;
                    break;
                case "Gray":
                    rectangle.Fill = Brushes.SlateGray;
                    break;
                case "Green":
                    rectangle.Fill = Brushes.Green;
                    break;
                case "Orange":
                    rectangle.Fill = Brushes.Orange;
                    break;
                case "Blue":
                    rectangle.Fill = Brushes.RoyalBlue;
                    break;
                case "Violet":
                    rectangle.Fill = Brushes.Violet;
                    break;
            }
            //контекст меню для rectangle в конкретном блоке
            ContextMenu cm_rect = new ContextMenu();
            rectangle.ContextMenu = cm_rect;
            // The entry texts must match the case labels in ChandgeStatusColor exactly, because
            // that method switches on the header text.
            Dictionary<string, Brush> MenuItems = new Dictionary<string, Brush>();
            MenuItems.Add("Нет данных", Brushes.Black);
            MenuItems.Add("Хер его знает", Brushes.Black);
            MenuItems.Add("Работает", Brushes.Green);
            MenuItems.Add("НЕ работает", Brushes.Red);
            MenuItems.Add("Частично работает", Brushes.Orange);
            MenuItems.Add("Не могу проверить", Brushes.RoyalBlue);
            MenuItems.Add("Ожидаем ответа Аналитика", Brushes.Violet);

            foreach (var item in MenuItems)
            {
                MenuItem menu = new MenuItem() { Header = item.Key, Foreground = item.Value, FontWeight = FontWeights.Bold };
                menu.Click += ChandgeStatusColor;
                cm_rect.Items.Add(menu);
            }


            TextBlock txt = TextToTag(thisString.Text);
            stackPanel.Children.Add(rectangle);
            stackPanel.Children.Add(txt);
            if (thisString.ToolTip != null)
            {
                TextBlock toolIcon = new TextBlock() { Text = "[?]", FontWeight = FontWeights.Bold, Foreground = Brushes.Peru, Margin = new Thickness(10, 0, 0, 0) };


                string replacedTooltip = thisString.ToolTip.Replace("|N", "\n").Replace("|n", "\n");
                toolIcon.Tag = replacedTooltip;
                toolIcon.MouseLeftButtonUp += Tool_MouseLeftButtonUp;



                Border border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Peru, Background = Brushes.Bisque };
                StackPanel stack = new StackPanel { Orientation = Orientation.Vertical };
                border.Child = stack;
                ToolTipService.SetShowDuration(toolIcon, 105000);
                var strings = thisString.ToolTip.Split(new string[] { "|n", "|N" }, StringSplitOptions.None);
                for (int i = 0; i < strings.Length; i++)
                {
                    TextBlock AddText = new TextBlock { FontSize = 14, FontFamily = new FontFamily("Veranda"), Text = strings[i] + " " };
                    stack.Children.Add(AddText);
                }

                toolIcon.ToolTip = border;
                stackPanel.Children.Add(toolIcon);
            }
            if (thisString.Comment != null && thisString.Comment != " " && thisString.Comment != String.Empty)
            {
                TextBlock commentIcon = new TextBlock() { Text = "\t@", Foreground = Brushes.Teal, FontWeight = FontWeights.Bold };
                stackPanel.Children.Add(commentIcon);
            }
            return stackPanel;
        }

        /// <summary>
        /// Renders inline markup into one TextBlock. CustomSplitter cuts the text into bracket
        /// tokens and plain pieces. The known tags switch formatting flags on and off, and every
        /// other token, including unknown bracket text such as "[X]", becomes a Run styled by the
        /// flags then in force. For "a [FB]b[/FB] c" the runs are "a ", a bold "b" and " c". Tags
        /// need not be closed; a flag simply stays on to the end of the text.
        /// </summary>
        private TextBlock TextToTag(string text)
        {
            TextBlock TransformedText = new TextBlock()
            {
                FontSize = 14,
                FontFamily = new FontFamily("Veranda")
            };
            bool BoldBool = false,
                 ChoiceTextBool = false,
                 ItalicBool = false,
                 DecorBool = false,
                 StrikeThroughBool = false,
                 TeleprinterBool = false;
            var StringArray = CustomSplitter(text);
            for (int i = 0; i < StringArray.Count; i++)
            {
                switch (StringArray[i])
                {
                    case "[FB]":
                        BoldBool = true;
                        break;
                    case "[FS]":
                        StrikeThroughBool = true;
                        break;
                    case "[FI]":
                        ItalicBool = true;
                        break;
                    case "[FD]":
                        DecorBool = true;
                        break;
                    case "[FR]":
                        TeleprinterBool = true;
                        break;
                    case "[BB]":
                        ChoiceTextBool = true;
                        break;
                    case "[/FB]":
                        BoldBool = false;
                        break;
                    case "[/FS]":
                        StrikeThroughBool = false;
                        break;
                    case "[/FI]":
                        ItalicBool = false;
                        break;
                    case "[/FD]":
                        DecorBool = false;
                        break;
                    case "[/FR]":
                        TeleprinterBool = false;
                        break;
                    case "[/BB]":
                        ChoiceTextBool = false;
                        break;
                    default:
                        Run run = new Run
                        {
                            FontWeight = BoldBool ? FontWeights.Bold : FontWeights.Normal,
                            FontStyle = ItalicBool ? FontStyles.Italic : FontStyles.Normal
                        };
                        run.Text = StringArray[i];
                        // Decorations are assigned, not combined, so with [FD] and [FS] both open
                        // only the strikethrough shows.
                        if (DecorBool)
                        {
                            run.TextDecorations = TextDecorations.Underline;
                        }
                        if (StrikeThroughBool)
                        {
                            run.TextDecorations = TextDecorations.Strikethrough;
                        }
                        if (ItalicBool)
                        {
                            run.FontStyle = FontStyles.Italic;
                        }
                        if (TeleprinterBool)
                        {
                            run.Foreground = Brushes.DodgerBlue;
                        }
                        // [BB] overrides [FR], because its white-on-black colors are set last.
                        if (ChoiceTextBool)
                        {
                            run.Foreground = Brushes.White;
                            run.Background = Brushes.Black;
                        }
                        TransformedText.Inlines.Add(run);
                        break;
                }
            }

            return TransformedText;
        }

        /// <summary>
        /// Splits text into alternating plain pieces and bracketed tokens, so "x[FB]y" gives "x",
        /// "[FB]" and "y". Each pass either ends the loop or shortens tmp, so the loop terminates.
        /// A '[' without a later ']' ends the splitting and keeps the rest as one piece. Text
        /// ending with a tag yields a final empty piece, and empty text yields one empty piece;
        /// both become empty runs in TextToTag.
        /// </summary>
        private List<string> CustomSplitter(string text)
        {
            List<string> returnList = new List<string>();
            string tmp = text;
            try
            {
                while (true)
                {
                    int OpenBracket = tmp.IndexOf('[');
                    if (OpenBracket == -1)
                    {
                        returnList.Add(tmp);
                        break;
                    }
                    int CloseBracket = tmp.IndexOf(']', OpenBracket);
                    if (CloseBracket == -1)
                    {
                        returnList.Add(tmp);
                        break;
                    }
                    if (OpenBracket == 0)
                    {
                        // OpenBracket is 0 here, so the length CloseBracket + 1 takes the whole
                        // tag, including ']'.
                        returnList.Add(tmp.Substring(OpenBracket, CloseBracket + 1));
                        tmp = tmp.Substring(CloseBracket + 1, tmp.Length - (CloseBracket + 1));
                    }
                    else
                    {
                        returnList.Add(tmp.Substring(0, OpenBracket));
                        tmp = tmp.Substring(OpenBracket, tmp.Length - OpenBracket);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return returnList;
        }

        /// <summary>
        /// Picks a subcategory's border and background as i modulo the palette size, so i = 7 gives
        /// entry 2. The tuple is (border, background), matching how DrawAllCategories assigns Item1
        /// and Item2.
        /// </summary>
        private (SolidColorBrush, SolidColorBrush) SecondaryCatRandColor(int i)
        {
            List<ServiceColor> ColorsStars = new List<ServiceColor>
            {
                new ServiceColor { BackGround = "#abad87", BorderColor = "#b2b572" },
                new ServiceColor { BackGround = "#91b086", BorderColor = "#7dad6c" },
                new ServiceColor { BackGround = "#7d8e99", BorderColor = "#728b9c" },
                new ServiceColor { BackGround = "#887799", BorderColor = "#806996" },
                new ServiceColor { BackGround = "#967869", BorderColor = "#996b56" }
            };
            int RandIndex = i % ColorsStars.Count;
            SolidColorBrush background = (SolidColorBrush)(new BrushConverter().ConvertFromString(ColorsStars[RandIndex].BackGround));
            SolidColorBrush border = (SolidColorBrush)(new BrushConverter().ConvertFromString(ColorsStars[RandIndex].BorderColor));
            return (border, background);
        }

        /// <summary>
        /// Same scheme for document items, with a palette of six, so i = 7 gives entry 1.
        /// </summary>
        private (SolidColorBrush, SolidColorBrush) DocumentRandColor(int i)
        {
            List<ServiceColor> ColorsStars = new List<ServiceColor>
            {
                new ServiceColor { BackGround = "#FCFBFC", BorderColor = "#CFCFCF" } ,
                new ServiceColor { BackGround = "#FFFFF1", BorderColor = "#DADACF" } ,
                new ServiceColor { BackGround = "#F5FCF4", BorderColor = "#D1DCCF" },
                new ServiceColor { BackGround = "#EFFEFA", BorderColor = "#CFDCD8" },
                new ServiceColor { BackGround = "#F6F8FE", BorderColor = "#CDD0D8" },
                new ServiceColor { BackGround = "#F7F3FD", BorderColor = "#CEC9D4" }
            };
            int RandIndex = i % ColorsStars.Count;
            SolidColorBrush background = (SolidColorBrush)(new BrushConverter().ConvertFromString(ColorsStars[RandIndex].BackGround));
            SolidColorBrush border = (SolidColorBrush)(new BrushConverter().ConvertFromString(ColorsStars[RandIndex].BorderColor));
            return (border, background);
        }

        /// <summary>
        /// Applies a status chosen from a marker's context menu: it repaints the ellipse or
        /// rectangle and writes the matching Color name to the row. The row comes from the header
        /// panel's Tag, such as "42content". The leading digits give id 42, and removing them
        /// leaves the table name content, which is pasted into the UPDATE.
        /// </summary>
        private void ChandgeStatusColor(object sender, RoutedEventArgs e)//смена статуса
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // PlacementTarget is the Shape the menu was opened on, and its Parent is the
                // header StackPanel built by ContentConverter or BlockConverter.
                Shape target = mi.Parent as ContextMenu != null ? (Shape)((ContextMenu)mi.Parent).PlacementTarget : null;
                StackPanel parent = target.Parent as StackPanel;
                string my_id_with_table_name = parent.Tag.ToString();
                string id_string = string.Empty;
                for (int i = 0; i < my_id_with_table_name.Length; i++)
                {
                    if (char.IsNumber(my_id_with_table_name[i]))
                    {
                        id_string += my_id_with_table_name[i].ToString();
                    }
                    else { break; }
                }
                int id = Convert.ToInt32(id_string);
                // Replace removes every occurrence of the digits. The table name survives intact
                // because "content" and "blocks" contain no digits.
                string table = my_id_with_table_name.Replace(id_string, string.Empty);
                SQLiteCommand cmd = null;
                // The header text selects both the fill and the stored name. The stored names
                // White, Gray, Green, Red, Orange, Blue and Violet are the cases the converters
                // recognise when redrawing.
                switch (mi.Header)
                {
                    case "Нет данных":
                        target.Fill = Brushes.White;
                        cmd = new SQLiteCommand($"update {table} set Color = 'White' where id = {id}", CONNECT);
                        break;
                    case "Хер его знает":
                        target.Fill = Brushes.SlateGray;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Gray' where id = {id}", CONNECT);
                        break;
                    case "Работает":
                        target.Fill = Brushes.Green;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Green' where id = {id}", CONNECT);
                        break;
                    case "НЕ работает":
                        target.Fill = Brushes.Red;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Red' where id = {id}", CONNECT);
                        break;
                    case "Частично работает":
                        target.Fill = Brushes.Orange;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Orange' where id = {id}", CONNECT);
                        break;
                    case "Не могу проверить":
                        target.Fill = Brushes.RoyalBlue;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Blue' where id = {id}", CONNECT);
                        break;
                    case "Ожидаем ответа Аналитика":
                        target.Fill = Brushes.Violet;
                        cmd = new SQLiteCommand($"update {table} set Color = 'Violet' where id = {id}", CONNECT);
                        break;
                    default:
                        break;
                }
                cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ChandgeColor");
            }
        }

        /// <summary>
        /// Opens the Editor dialog for the document named in the menu item's Tag. When the dialog
        /// is confirmed and returns lines, they are imported under the dialog's name and category;
        /// if that name already exists, Import asks through TableName_is_exists before replacing
        /// it. The view is rebuilt afterwards whether or not anything was imported.
        /// </summary>
        private void StartEditDoc(object sender, RoutedEventArgs e)//вызывает овкно допа
        {
            string tableName = (sender as MenuItem).Tag.ToString();
            int catId = 0;
            string tableNameOk = string.Empty;
            List<string> editDocument = new List<string>();
            var dialog = new Editor(tableName);
            var result = dialog.ShowDialog();
            if (result == true)
            {
                editDocument = dialog.newDocument;
                if (editDocument.Count > 0)
                {
                    tableNameOk = dialog.tableName;
                    catId = dialog.newCatId;
                    Import(editDocument, catId, tableNameOk);
                }
            }
            UpdateAllDataToGrid(UpdateButton, null);
        }

        /// <summary>
        /// Deletes the document named in the menu item's Tag after a Yes/No confirmation that shows
        /// its header. Only Yes changes anything. Deletion runs content, then blocks, then the
        /// document row, because the content query needs the block ids; afterwards the view is
        /// rebuilt.
        /// </summary>
        private void DeleteDocument(object sender, RoutedEventArgs e)
        {
            string tableName = (sender as MenuItem).Tag.ToString();
            int idTable = SearchIdTable(tableName);
            string documentHeader = string.Empty;
            SQLiteCommand cmdHeader = new SQLiteCommand("select header from all_tables where id != 0 and name = @name", CONNECT);
            cmdHeader.Parameters.AddWithValue("@name", tableName);
            // Convert.ToString turns a missing row's null into an empty header in the prompt.
            documentHeader = Convert.ToString(cmdHeader.ExecuteScalar());
            var result = MessageBox.Show($"Вы уверены,что хотите удалить документ {documentHeader}?", "Удаление документа", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.None:
                    break;
                case MessageBoxResult.OK:
                    break;
                case MessageBoxResult.Cancel:
                    break;
                case MessageBoxResult.Yes:
                    SQLiteCommand cmd = new SQLiteCommand("delete from content where id_block IN(" + SearchBlockInTable(idTable) + ")", CONNECT);
                    cmd.ExecuteScalar();
                    SQLiteCommand cmd1 = new SQLiteCommand("delete from blocks where id IN(" + SearchBlockInTable(idTable) + ")", CONNECT);
                    cmd1.ExecuteScalar();
                    // The document row is removed by id here, whereas Import removes it by name.
                    SQLiteCommand cmd2 = new SQLiteCommand($"delete from all_tables where id = {idTable}", CONNECT);
                    cmd2.ExecuteScalar();
                    UpdateAllDataToGrid(new MenuItem(), null);
                    break;
                case MessageBoxResult.No:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Redraws all categories and documents from the database without losing which items were
        /// open. It records each TreeViewItem's Tag and IsExpanded, clears the panel and redraws.
        /// Each new item then gets the saved state of the first old item with the same Tag, and
        /// items with a new tag stay collapsed.
        /// </summary>
        private void UpdateAllDataToGrid(object sender, RoutedEventArgs e)//обновляет данные не перезапуская
        {
            List<TreeViewItem> items = new List<TreeViewItem>();
            // collect all item
            foreach (var obj in LogicalTreeHelper.GetChildren(StackDataPanel))
            {
                if (obj is DependencyObject)
                {
                    var depObj = (DependencyObject)obj;
                    if (depObj is TreeViewItem) { items.Add(depObj as TreeViewItem); }
                    foreach (var childOfChild in FindLogicalChildren<TreeViewItem>(depObj))
                    {
                        items.Add(childOfChild);
                    }
                }
            }

            // save map wich elements is expand
            List<string> tags = new List<string>();
            List<bool> isExpaneds = new List<bool>();
            foreach (var item in items)
            {
                // Tags and states are kept in two parallel lists, matched index for index.
                tags.Add(item.Tag.ToString());
                isExpaneds.Add(item.IsExpanded);
            }

            // clear panel with data
            StackDataPanel.Children.Clear();

            DrawAllCategories();
            DrawAllTables();

            // collect new all item
            List<TreeViewItem> newItems = new List<TreeViewItem>();
            foreach (var obj in LogicalTreeHelper.GetChildren(StackDataPanel))
            {
                if (obj is DependencyObject)
                {
                    var depObj = (DependencyObject)obj;
                    if (depObj is TreeViewItem) { newItems.Add(depObj as TreeViewItem); }
                    foreach (var childOfChild in FindLogicalChildren<TreeViewItem>(depObj))
                    {
                        newItems.Add(childOfChild);
                    }
                }
            }

            // restore expand state for new items
            foreach (var item in newItems)
            {
                // A linear search for each new item. Because of the break, when tags are
                // duplicated the first saved state wins.
                for (int i = 0; i < tags.Count; i++)
                {
                    if (item.Tag.ToString() == tags[i])
                    {
                        item.IsExpanded = isExpaneds[i];
                        break;
                    }
                }
            }
        }

        private void ClickNewRandImgBackgroud(object sender, RoutedEventArgs e)
        {
            // Picks another random background from the images folder; the same image can come up
            // again.
            SetWinBackgroud();
        }

        /// <summary>
        /// Opens the comment window for a block or content line. The menu item's Tag is the table
        /// word plus the id, such as "content42" or "blocks7". The word found becomes the item
        /// type, and removing it leaves the id. The window is modal and owned by this one.
        /// </summary>
        private void OpenComment_Click(object sender, RoutedEventArgs e)//открывает комментарий 
        {

            string tag = (sender as MenuItem).Tag.ToString();
            string[] Options = { "content", "blocks" };
            string ItemType = string.Empty;
            int ItemId = 0;
            // "content" is tested before "blocks", but neither word contains the other, so the
            // order does not change the result.
            for (int i = 0; i < Options.Length; i++)
            {
                if (tag.Contains(Options[i]))
                {
                    ItemType = Options[i];
                    ItemId = Convert.ToInt32(tag.Replace(ItemType, string.Empty));
                    break;
                }
            }
            CommentViewer commentViewer = new CommentViewer(ItemType, ItemId);
            commentViewer.Owner = this;
            commentViewer.ShowDialog();
        }

        /// <summary>
        /// Scrolls the outer ScrollViever by the wheel delta and marks the event handled. The event
        /// bubbles through nested items that all carry this handler, so without Handled each
        /// ancestor would scroll again for the same notch. A notch away from the user usually has
        /// Delta 120, which lowers the offset by 120 and moves the view up.
        /// </summary>
        private void ScrollViever_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                ScrollViever.ScrollToVerticalOffset(ScrollViever.VerticalOffset - e.Delta);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every block and content status of a document back to White, both in the database
        /// and on screen. The id comes from the document item's Tag by collecting all its digits.
        /// For "otchjot___itogi12" that is 12, which holds while the name part has no digits, as
        /// names from CreateTableName never do.
        /// </summary>
        private void ResetStatusOnDocument(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem targetDocument = ((MenuItem)sender).Parent as ContextMenu != null ? (TreeViewItem)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget : null;
                int id = 0;
                string idString = string.Empty;
                for (int i = 0; i < targetDocument.Tag.ToString().Length; i++)
                {
                    if (char.IsNumber(targetDocument.Tag.ToString()[i])) idString += targetDocument.Tag.ToString()[i].ToString();
                }
                id = Convert.ToInt32(idString);
                // One command text carries two UPDATE statements separated by ';'. Blocks are
                // matched by id_table, and content is matched through the document's block id
                // list.
                SQLiteCommand cmd = new SQLiteCommand($"update blocks set Color = 'White' where id_table = {id};" + $"update content set Color = 'White' where id_block IN({SearchBlockInTable(id)});", CONNECT);
                cmd.ExecuteScalar();
                // The screen markers are then repainted item by item, found by the "block" and
                // "content" tags that DrawAllTables gave them. Both Ellipse and Rectangle are
                // checked, so either kind of marker is reset.
                var array = SearchBlockInTable(id).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < array.Length; i++)
                {
                    TreeViewItem block = SearchTreeViewItem("block" + array[i]);
                    StackPanel stackPanel = block.Header as StackPanel;

                    foreach (var item in stackPanel.Children)
                    {
                        if (item is Ellipse) (item as Ellipse).Fill = Brushes.White;
                        if (item is Rectangle) (item as Rectangle).Fill = Brushes.White;
                    }
                }
                var array2 = SearchContentInTable(id).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < array2.Length; i++)
                {
                    TreeViewItem content = SearchTreeViewItem("content" + array2[i]);
                    StackPanel stackPanel = content.Header as StackPanel;

                    foreach (var item in stackPanel.Children)
                    {
                        if (item is Ellipse) (item as Ellipse).Fill = Brushes.White;
                        if (item is Rectangle) (item as Rectangle).Fill = Brushes.White;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ResetStatusOnDocument");
            }
        }
    }
}
