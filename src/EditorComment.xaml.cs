/*
 * A window for adding or editing one row of the comments table in a SQLite file in the
 * application's base directory. The two constructors open the shared connection, and the editing
 * one fills the form from the stored row. On save, an existing row is updated in place. A new row
 * is inserted, its id is looked up again, and that id is appended to a comma-separated list in the
 * comment column of row IdString of table TableName. Closing the window closes the connection.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Падло
{
    /// <summary>
    /// Логика взаимодействия для EditorComment.xaml
    /// </summary>
    public partial class EditorComment : Window
    {
        /// <summary>
        /// Static fields are initialised before any instance exists, so directory is already set
        /// here even though it is declared lower in the class.
        /// </summary>
        private SQLiteConnection CONNECT = new SQLiteConnection("Data Source= " + directory + "db.sqllite; Version=3;UseUTF16Encoding=True;");
        private string TableName = string.Empty;
        /// <summary>
        /// Id of the row in TableName whose comment column receives the id of a newly saved
        /// comment.
        /// </summary>
        private int IdString = 0;

        public EditorComment(string tableName , int idString , int id)
        {
            this.Title += "Редактирую коммент";
            TableName = tableName;
            this.IdString = idString;
            // The connection stays open for the window's whole life and is closed only in
            // Window_Closed.
            CONNECT.Open();
            InitializeComponent();
            
            // Loading runs after InitializeComponent because DrawComment writes into controls that
            // only exist from then on.
            var comment = LoadComment(id);
            if (comment != null)
                DrawComment(comment);
        }
        public EditorComment(string tableName, int idString)
        {            
            this.Title += "Новый комментарий";
            TableName = tableName;
            this.IdString = idString;
            CONNECT.Open();
            InitializeComponent();
            // A new comment starts with the second status entry selected; the index itself is what
            // gets stored.
            Status.SelectedIndex = 1;
        }
        // загрузка комментария 
        private Comment LoadComment( int id)
        {
            Comment comment = null;
            try
            {
                SQLiteCommand command = new SQLiteCommand(string.Format("select id,header,text,date,status from comments where id = {0}", id), CONNECT);
                SQLiteDataReader query = command.ExecuteReader();
                // Only the last row read is kept; if no row matches, comment stays null.
                while (query.Read())
                {
                    // Column indexes follow the order of the select list: 0 is id and 4 is status.
                    comment = new Comment(query.GetInt32(4))
                    {
                        Id = query.GetInt32(0),
                        Header = query.GetString(1),
                        Text = query.GetString(2),
                        Date = query.GetString(3)                        
                    };
                }
                query.Close();
                return comment;
            }
            catch (Exception ex)
            {
                // Returning null makes the constructor skip DrawComment, so the form stays empty
                // with no code.
                MessageBox.Show(ex.Message,"EditorComment");
                return null;
            }
        }
        // отрисовка 
        private void DrawComment(Comment comment)
        {
            Code.Text = comment.Id.ToString();
            Header.Text = comment.Header;
            // The stored status is used directly as the combo box index, and saving writes
            // SelectedIndex back the same way.
            Status.SelectedIndex = comment.Status;
            Date.Text = comment.Date;
            TextEditor.Text = comment.Text;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the editing constructor fills Code, through DrawComment, so an empty code means
            // the window was opened for a new comment, or the comment to edit could not be loaded
            // and is saved as a new one.
            if (string.IsNullOrEmpty(Code.Text)) // если новый 
            {
                if (string.IsNullOrEmpty(Header.Text))
                {
                    MessageBox.Show("Ошибка!Нет заголовка");
                }
                else if (string.IsNullOrEmpty(TextEditor.Text))
                {
                    MessageBox.Show("Ошибка!Нет текста комментария");
                }
                else
                {
                    // The same date string goes into the insert and into the lookup below, so the
                    // lookup can match the row just written.
                    Date.Text = System.DateTime.Now.ToString();
                    // записываем
                    SQLiteCommand cmd = new SQLiteCommand(
                    string.Format("insert into comments (Header,Status,Date,Text) values ('{0}',{1},'{2}','{3}')", Header.Text.Replace("'","''"), Status.SelectedIndex, Date.Text, TextEditor.Text.Replace("'", "''")), CONNECT
                    );
                    cmd.ExecuteScalar();
                    // узнаем код добавленного комментария 
                    SQLiteCommand read = new SQLiteCommand(string.Format("select id from comments where Header = '{0}' and Status = {1} and Date = '{2}' and Text = '{3}' order by id desc", Header.Text.Replace("'", "''"), Status.SelectedIndex, Date.Text, TextEditor.Text.Replace("'", "''")), CONNECT);
                    // The new row is found by matching all four values. If identical rows exist,
                    // order by id desc makes ExecuteScalar return the highest id, which is the
                    // newest.
                    int newId = Convert.ToInt32(read.ExecuteScalar());
                    SQLiteCommand command = new SQLiteCommand(string.Format("select comment from {0} where id = {1}", TableName , IdString), CONNECT);
                    SQLiteDataReader query = command.ExecuteReader();
                    while (query.Read())
                    {
                        // A null column gets the new id alone, for example "7". Otherwise the id
                        // is appended, turning "3,5" into "3,5,7".
                        if (query.IsDBNull(0))
                        {
                            SQLiteCommand update = new SQLiteCommand(string.Format("update {0} set comment = '{1}' where id = {2}", TableName , newId , IdString), CONNECT);
                            update.ExecuteScalar();
                        }
                        else
                        {
                            SQLiteCommand update = new SQLiteCommand(string.Format("update {0} set comment = '{1}' where id = {2}", TableName, query.GetString(0) + "," + newId.ToString(), IdString), CONNECT);
                            update.ExecuteScalar();
                        }
                    }
                    query.Close();
                    // Closing raises Window_Closed, which releases the connection.
                    this.Close();
                }
            }
            else // если существующий 
            {
                if (string.IsNullOrEmpty(Header.Text))
                {
                    MessageBox.Show("Ошибка!Нет заголовка");
                }
                else if (string.IsNullOrEmpty(TextEditor.Text))
                {
                    MessageBox.Show("Ошибка!Нет текста комментария");
                }
                else
                {
                    SQLiteCommand cmd = new SQLiteCommand(
                    "update comments set Header = @header,Status = @status,Date = @date,Text = @text where id = @id", CONNECT
                    );
                    cmd.Parameters.AddWithValue("@header", Header.Text);
                    cmd.Parameters.AddWithValue("@status", Status.SelectedIndex);
                    // Editing replaces the stored date with the current time rather than keeping
                    // the loaded one.
                    cmd.Parameters.AddWithValue("@date", System.DateTime.Now.ToString());
                    cmd.Parameters.AddWithValue("@text", TextEditor.Text);
                    // The id comes from the Code text box, which DrawComment filled from the
                    // loaded row.
                    cmd.Parameters.AddWithValue("@id", Code.Text);
                    cmd.ExecuteScalar();
                    this.Close();
                }
            }
           
        }

        /// <summary>
        /// The base directory is joined directly to the file name in the connection string.
        /// </summary>
        private static string directory = AppDomain.CurrentDomain.BaseDirectory;
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closes the connection that either constructor opened.
            CONNECT.Close();
        }
    }
}
