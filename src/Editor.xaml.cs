/*
 * Edits one document, stored in the all_tables, blocks and content tables, as a single tagged text
 * in EditorPole, and lets the user pick its category. For an existing document, the constructor
 * reads it with LoadData and flattens it into lines with DrawTable. Preview checks and cleans the
 * text into newDocument, clears the id 0 draft rows and opens the Preview window. Only a true
 * result from that window enables saving, and any later edit disables it again. SaveDoc ends the
 * dialog with true, leaving newDocument and newCatId in public fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Падло
{
    public partial class Editor : Window
    {
        static string directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// All queries use this one connection. It is opened in the constructor and closed in
        /// Window_Closed.
        /// </summary>
        private SQLiteConnection CONNECT = new SQLiteConnection($"Data Source= {directory}db.sqllite; Version=3;UseUTF16Encoding=True;");
        /// <summary>
        /// The text "null" marks a new document. Such a document gets the category list but no
        /// loaded content.
        /// </summary>
        public string tableName = string.Empty;
        /// <summary>
        /// Set by Preview from the selected category's Tag just before the Preview window opens.
        /// </summary>
        public int newCatId = 0;
        /// <summary>
        /// Holds the editor text split into trimmed, cleaned lines. Preview clears it at the start
        /// of each run.
        /// </summary>
        public List<string> newDocument = new List<string>();
        public Editor(string tableName)
        {
            InitializeComponent();
            CONNECT.Open();
            this.tableName = tableName;
            if(tableName == "null")
            {
                LoadAndDrawAllCAtegories();
            }
            else
            {
                Title = Title + " " + LoadHeadDocument(tableName);
                LoadAndDrawAllCAtegories();
                // After an error, LoadData shows a message and returns null, and the editor then
                // stays empty.
                Document document = LoadData(tableName);
                if (document != null)
                    DrawTable(document);
            }
        }
        private int ReturnCatIdForTable(string tableName)
        {
            SQLiteCommand command = new SQLiteCommand("select c.id from all_tables a "+
                                                        "join categories c ON c.id = a.cat_id "+
                                                       "where a.name = @name and a.id != 0",CONNECT);
            command.Parameters.AddWithValue("@name", tableName);
            // With no matching row, ExecuteScalar gives null and Convert.ToInt32 turns it into 0.
            // A new document therefore selects no category unless some category has id 0.
            return Convert.ToInt32(command.ExecuteScalar());
        }
        private string LoadHeadDocument(string tableName)
        {
            // This value is used only for the window title, and it is null when no row matches.
            SQLiteCommand command = new SQLiteCommand("select header from all_tables where name = @name and id != 0", CONNECT);
            command.Parameters.AddWithValue("@name", tableName);
            return (string)command.ExecuteScalar();
        }
        private void LoadAndDrawAllCAtegories()
        {
            try
            {
                List<Categories> all = new List<Categories>();
                // Top-level categories have a NULL cat_id. The second query gets the
                // subcategories, whose cat_id points at their parent.
                SQLiteCommand command = new SQLiteCommand("select id,name from categories where cat_id is null", CONNECT);
                SQLiteDataReader query = command.ExecuteReader();
                while (query.Read())
                {
                    all.Add(new Categories() { id = query.GetInt32(0), Name = query.GetString(1) });
                }
                query.Close();
                List<Categories> cats = new List<Categories>();
                SQLiteCommand command1 = new SQLiteCommand("select id,name,cat_id from categories where cat_id  is not null", CONNECT);
                SQLiteDataReader query1 = command1.ExecuteReader();
                while (query1.Read())
                {
                    cats.Add(new Categories() { id = query1.GetInt32(0), Name = query1.GetString(1), CatId = query1.GetInt32(2) });
                }
                query1.Close();

                // Each parent is added in bold and followed by its children, indented by two
                // spaces. Tag holds the id that Preview later uses as newCatId. For example,
                // parent 1 with child 3 gives items tagged 1 and then 3. A subcategory whose
                // parent is not top-level is never listed.
                for (int j = 0; j < all.Count; j++)
                {
                    ComboBoxItem typeItem = new ComboBoxItem()
                    {
                        Content = new TextBlock() { Text = $"{all[j].Name}", FontSize = 12, FontWeight = FontWeights.Bold },
                        Tag = all[j].id
                    };
                    Categories.Items.Add(typeItem);
                    for (int k = 0; k < cats.Count; k++)
                    {
                        if (all[j].id == cats[k].CatId)
                        {
                            ComboBoxItem typeItem1 = new ComboBoxItem()
                            {
                                Content = new TextBlock() { Text = $"  {cats[k].Name}" },
                                Tag = cats[k].id
                            };
                            Categories.Items.Add(typeItem1);
                        }
                    }
                }
                foreach (ComboBoxItem cat in Categories.Items)
                {
                    // The Tag and the document's category id are compared as strings. The category
                    // query runs again for each item.
                    if (cat.Tag.ToString() == ReturnCatIdForTable(tableName).ToString())
                    {
                        cat.IsSelected = true;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The error is rethrown after the message, so it escapes the constructor.
                throw;
            }
        }
    
        public Document LoadData(string tableName)
        {
            Document document = new Document();
            try
            {
                // If several rows match, the last one read wins. Id 0 is excluded; it is the same
                // row Preview deletes before opening the Preview window.
                SQLiteCommand command = new SQLiteCommand("select id,cat_id,ToolTIp,Code,Header from all_tables where name = @name and id != 0", CONNECT);
                command.Parameters.AddWithValue("@name", tableName);
                SQLiteDataReader query = command.ExecuteReader();
                while (query.Read())
                {
                    document.Id = query.GetInt32(0);
                    document.Cat_id = query.GetInt32(1);
                    // ToolTIp and Code may be NULL. A NULL in any column read with plain GetString
                    // throws, which makes LoadData return null.
                    document.ToolTIp = query.IsDBNull(2) ? null : query.GetString(2);
                    document.Code = query.IsDBNull(3) ? null : query.GetString(3);
                    document.Header = query.GetString(4);
                    document.Name = tableName;
                }
                query.Close();

                // Blocks are kept in id order, and DrawTable writes them in that order.
                SQLiteCommand command1 = new SQLiteCommand($"select id,id_table,text,color,tooltip,comment from blocks where id_table = {document.Id} order by id asc", CONNECT);
                SQLiteDataReader query1 = command1.ExecuteReader();
                while (query1.Read())
                {

                    document.Blocks.Add(new Block()
                    {
                        Id = query1.GetInt32(0),
                        IdTable = query1.GetInt32(1),
                        Text = query1.GetString(2),
                        Color = query1.GetString(3),
                        ToolTip = query1.IsDBNull(4) ? null : query1.GetString(4),
                        Comment =query1.IsDBNull(5) ? null : query1.GetString(5)
                    });
                }
                query1.Close();
                for (int i = 0; i < document.Blocks.Count; i++)
                {
                    // Contents are read block by block with no ORDER BY.
                    SQLiteCommand command2 = new SQLiteCommand($"select id,id_block,text,color,tooltip,comment,tabulation from content where id_block = {document.Blocks[i].Id}", CONNECT);
                    SQLiteDataReader query2 = command2.ExecuteReader();
                    while (query2.Read())
                    {
                        document.Blocks[i].Contents.Add(new Content()
                        {
                            Id = query2.GetInt32(0),
                            IdBlock = query2.GetInt32(1),
                            Text = query2.GetString(2),
                            Color = query2.GetString(3),
                            ToolTip = query2.IsDBNull(4) ? null : query2.GetString(4),
                            Comment = query2.IsDBNull(5) ? null : query2.GetString(5),
                            Tabulation = query2.GetInt32(6)
                        });
                    }
                    query2.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            return document;
        } 
        private void DrawTable(Document document)
        {
            // The first three lines are always header, code and tooltip. An empty line replaces a
            // missing code or tooltip, so block lines always begin on the fourth line.
            EditorPole.Text += $"{document.Header}\n";
            if(document.Code != null)
            EditorPole.Text += $"{document.Code}\n";
            else
                EditorPole.Text += "\n";
            if(document.ToolTIp != null)
            EditorPole.Text += $"{document.ToolTIp}\n";
            else
                EditorPole.Text += "\n";
            for (int i = 0; i < document.Blocks.Count; i++)
            {
                // A block line is its text, then any tooltip appended directly, then an optional
                // [COM]...[/COM], then a closing [CLR]color[/CLR]. For example, text Intro with
                // color Red and nothing else gives Intro[CLR]Red[/CLR].
                EditorPole.Text += document.Blocks[i].Text;
                if (document.Blocks[i].ToolTip != null)
                    EditorPole.Text += document.Blocks[i].ToolTip;
                if (document.Blocks[i].Comment != null)
                    EditorPole.Text += "[COM]"+ document.Blocks[i].Comment + "[/COM]";
                EditorPole.Text += "[CLR]" + document.Blocks[i].Color + "[/CLR]\n";
                for (int j = 0; j < document.Blocks[i].Contents.Count; j++)
                {
                    string tab = string.Empty;
                    // Tabulation becomes that many leading tab characters; a value of 2 puts two
                    // tabs before the content text.
                    for (int t = 0;t < document.Blocks[i].Contents[j].Tabulation; t++)
                        tab += "\t";
                    EditorPole.Text += tab+document.Blocks[i].Contents[j].Text;
                    if (document.Blocks[i].Contents[j].ToolTip != null)
                        EditorPole.Text += document.Blocks[i].Contents[j].ToolTip;
                    if (document.Blocks[i].Contents[j].Comment != null)
                        EditorPole.Text += "[COM]" + document.Blocks[i].Contents[j].Comment + "[/COM]";
                    EditorPole.Text += "[CLR]" + document.Blocks[i].Contents[j].Color + "[/CLR]\n";
                }
            }
            // Every path above ends the text with a newline, so this removes exactly that final
            // newline.
            EditorPole.Text = EditorPole.Text.Substring(0, EditorPole.Text.Length-1);
        }
        private void SaveDoc(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes its ShowDialog return true.
            // The save button is enabled only after a successful preview.
            DialogResult = true;
        }
        private void Preview(object sender, RoutedEventArgs e)
        {
            newDocument.Clear();
            // Nothing is built without a category, because newCatId comes from the selected item's
            // Tag.
            if (Categories.SelectedIndex == -1)
            {
                MessageBox.Show("Не задана категория", "Editor");
                return;
            }
            // Trimming '\r' below also handles CRLF input.
            string[] lines = EditorPole.Text.Split(new[] { "\n" }, StringSplitOptions.None);
            // Trim removes line breaks only at the ends of a line, so leading tabs, which encode
            // Tabulation, are kept.
            char[] myChars = new char[] { '\n', '\r' };

            for (int row = 0; row < lines.Length; row++)
            {
                newDocument.Add(lines[row].Trim(myChars));
                // Blank lines are allowed only in the first three rows, where code and tooltip may
                // be empty. The message reports the zero-based row index.
                if (string.IsNullOrWhiteSpace(newDocument[row]) && row > 2)
                {
                    MessageBox.Show($"Найдена пустая строка №{row}.Нужно устранить", "Editor");
                    return;
                }
            }
            string[] startTags = new string[] { "[FB]", "[FS]", "[FI]", "[FD]", "[FR]", "[BB]","[CLR]","[COM]" };
            string[] endTags = new string[] { "[/FB]", "[/FS]", "[/FI]", "[/FD]", "[/FR]", "[/BB]", "[/CLR]", "[/COM]" };

            
            for (int row = 0; row < newDocument.Count; row++)
            {
                for (int tag = 0; tag < startTags.Length; tag++)
                {
                    // Each tag must open as many times as it closes on the same line. Counts come
                    // from Split, where n occurrences give n+1 parts. Order and nesting are not
                    // checked, so [/CLR]x[CLR] passes.
                    int ASize = newDocument[row].Split(new[] { startTags[tag] }, StringSplitOptions.None).Length - 1;
                    int BSize = newDocument[row].Split(new[] { endTags[tag] }, StringSplitOptions.None).Length - 1;
                    if (ASize != BSize)
                    {
                        MessageBox.Show($"Колличество тагов {startTags[tag]}({ASize}) и {endTags[tag]}({BSize}) в следующей строке:\n\n{newDocument[row]} \n\n НЕ является одинаковым!","Editor");
                        return;
                    }
                }
            }
            bool isFindTabulation = false;
            // The loop starts at the fourth row, skipping header, code and tooltip.
            for(int row = 3; row < newDocument.Count; row++)
            {
                int indexLetter = -1;
                for (int charPosition = 0;charPosition < newDocument[row].Length;charPosition++)
                {
                    // A character counts as a letter only if its lower and upper case differ.
                    // Digits, punctuation and caseless scripts are passed over.
                    if(Convert.ToString(newDocument[row][charPosition]).ToLower() != Convert.ToString(newDocument[row][charPosition]).ToUpper())
                    {
                        indexLetter = charPosition;
                        break;
                    }
                }
                // With no letter, or a letter in the first position, there is no leading zone to
                // clean.
                if (indexLetter <= 0)
                    continue;
                else
                {
                    // The zone is everything before the first letter, and textOnly is the rest, so
                    // the line's text itself is never changed.
                    string tabulationZone = newDocument[row].Substring(0, indexLetter);
                    string textOnly = newDocument[row].Substring(indexLetter, newDocument[row].Length - indexLetter);
                    for (int tabChar = 0; tabChar < tabulationZone.Length; tabChar++)
                    {
                        // Every space in the zone is removed, while tabs and any other characters
                        // stay. For example, a tab, two spaces, a tab and then Item becomes two
                        // tabs followed by Item.
                        if (tabulationZone[tabChar] == ' ')
                        {
                            isFindTabulation = true;
                            tabulationZone = tabulationZone.Replace(tabulationZone[tabChar].ToString(), string.Empty);
                            tabChar = 0;
                        }
                    }
                    newDocument[row] = tabulationZone + textOnly;
                }
            }
            // When spaces were removed, the cleaned lines are written back and no preview opens,
            // so the user must check the text and run Preview again. The rewrite also fires
            // TextChanged, which greys out saving.
            if (isFindTabulation)
            {
                MessageBox.Show("После переборки текста в одном\\нескольких предложениях в зоне табуляции были найдены пробелы.\nЯ их все почистил," +
                    "но теперь вам нужно убедиться,что не нарушился порядок документа");
                EditorPole.Text = string.Empty;
                for (int i = 0;i < newDocument.Count; i++)
                {
                    EditorPole.Text += newDocument[i];
                    if(i != newDocument.Count-1)
                        EditorPole.Text += "\n";
                }
            }
            else
            {
                newCatId = Convert.ToInt32((Categories.SelectedItem as ComboBoxItem).Tag);
                // Collects the ids of the id 0 draft's blocks before that draft row is deleted,
                // because the block and content deletes below need those ids.
                string findBlocks = SearchBlockInTable(0);
                // The draft rows with table id 0 and their blocks and contents are deleted before
                // Preview. An empty block list gives "IN ()", so both deletes remove nothing.
                SQLiteCommand command = new SQLiteCommand("delete from all_tables where id = 0", CONNECT);
                command.ExecuteScalar();
                SQLiteCommand command1 = new SQLiteCommand("Delete from blocks where id IN (" + findBlocks + ")", CONNECT);
                command1.ExecuteScalar();
                SQLiteCommand command2 = new SQLiteCommand("Delete from content where id_block IN (" + findBlocks + ")", CONNECT);
                command2.ExecuteScalar();
                Preview preview = new Preview(newDocument, newCatId)
                {
                    Owner = this.Parent as Window
                };
                Nullable<bool> result = preview.ShowDialog();
                // Only a true result from the Preview window enables saving and switches the icon
                // to green.
                if (result == true)
                {
                    SaveButton.IsEnabled = true;
                    Uri uri = new Uri(@"files/saveGreen.png", UriKind.Relative);
                    SaveImage.Source = new BitmapImage(uri);
                }
               
            }
        }
        private void EditorPole_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the text, including text written by DrawTable or Preview, disables
            // saving until Preview succeeds again.
            SaveButton.IsEnabled = false;
            Uri uri = new Uri(@"files/saveGray.png", UriKind.Relative);
            SaveImage.Source = new BitmapImage(uri);
        }
        private void OpenIntro(object sender, RoutedEventArgs e)
        {
            TagInstruction instruction = new TagInstruction();
            instruction.ShowDialog();
        }
        private string SearchBlockInTable(int idTable)
        {
            List<int> block = new List<int>();
            string BlockString = string.Empty;
            try
            {
                SQLiteCommand command = new SQLiteCommand($"select id from blocks where id_table = {idTable}", CONNECT);
                SQLiteDataReader query = command.ExecuteReader();
                while (query.Read())
                {
                    block.Add(query.GetInt32(0));
                }
                query.Close();
                if (block.Count > 0)
                {
                    // Ids are joined with commas and no trailing comma, so 4, 7 and 9 give 4,7,9.
                    // No blocks, or a failed query, gives an empty string.
                    for (int i = 0;i < block.Count;i++)
                    {
                        BlockString += block[i].ToString();
                        if(i != block.Count-1)
                        {
                            BlockString += ",";
                        }
                    } 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,"SearchBlockInTable" );
            }
            return BlockString;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closes the connection opened in the constructor.
            CONNECT.Close();
        }
    }
}
