/*
 * Shows the comments attached to one row of a given table, reading them from a SQLite file in the
 * application folder. All reads go through one connection, which is opened in the constructor and
 * closed when the window closes. The row's comment column holds a list of comment ids.
 * UpdateComment reads that list, loads the matching rows from the comments table and binds them
 * with open comments before closed ones. Creating a comment or double-clicking one opens a modal
 * EditorComment, and the list is reloaded once it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SQLite;

namespace Падло
{
    public partial class CommentViewer : Window
    {
        static string directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Every query in this window uses this connection. It is opened in the constructor and
        /// closed only by Window_Closed.
        /// </summary>
        private SQLiteConnection CONNECT = new SQLiteConnection($"Data Source= {directory}db.sqllite; Version=3;UseUTF16Encoding=True;");
        private string TableName = string.Empty;
        private int IdString = 0;
        public CommentViewer(string tableName,int idString)
        {
            InitializeComponent();
            CONNECT.Open();
            Title = Title + " " + LoadTitle(tableName, idString);
            // These fields must be set before UpdateComment runs, because it reads the table and
            // row from them rather than from the constructor's arguments.
            TableName = tableName;
            IdString = idString;
            // If the comment column is NULL or no row matches, the grid stays empty and the
            // comments table is never queried.
            if (FindCommetString(tableName, idString) != null)
            {
                try
                {
                    UpdateComment();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "CommentViewerUpdate");
                }
            }
        }
        private string LoadTitle(string tableName,int idString)
        {
            SQLiteCommand command = new SQLiteCommand($"select text from {tableName} where id = {idString}", CONNECT);
            // ExecuteScalar gives null when no row matches, so the title then ends with just a
            // space.
            string text = (string)command.ExecuteScalar();
            return text;
        }
        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            Comment item = row.Item as Comment;
            // The clicked row's comment id is passed along with the table and row, so the editor
            // works on that one comment.
            EditorComment editorComment = new EditorComment(TableName,IdString,item.Id);
            editorComment.ShowDialog();
            // The list is reloaded after the modal editor closes, whether or not anything was
            // saved.
            UpdateComment();
        }
        public void UpdateComment()
        {
            // The old source is detached first, so the grid drops its previous rows before the new
            // list is bound.
            CommentView.ItemsSource = null;
            CommentView.Items.Refresh();
            string listComment = FindCommetString(TableName,IdString);
            List<Comment> data = LoadComment(listComment);
            // Open comments (status 1) come before closed ones (status 0), and each group is
            // ordered newest first by Date. A comment with any other status is left out of the
            // grid. For example, statuses 0, 1, 1 show both 1s and then the 0.
            List<Comment> opened = (from comment in data where comment.Status == 1 select comment).OrderByDescending((comment) => comment.Date).ToList();
            List<Comment> closed = (from comment in data where comment.Status == 0 select comment).OrderByDescending((comment) => comment.Date).ToList();
            List<Comment> allData = new List<Comment>();
            allData.AddRange(opened);
            allData.AddRange(closed);
            CommentView.ItemsSource = allData;
        }
        private string FindCommetString(string tableName, int idString)
        {
            SQLiteCommand command = new SQLiteCommand($"select comment from {tableName} where id = {idString}", CONNECT);
            SQLiteDataReader query = command.ExecuteReader();
            // Only the first row is read, and the reader is closed on every path before the method
            // returns.
            while (query.Read())
            {
                if (query.IsDBNull(0))
                {
                    query.Close();
                    return null;
                }
                else
                {
                    string comment = query.GetString(0);
                    query.Close();
                    return comment;
                }
            }
            query.Close();
            return null;
        }
        /// <summary>
        /// The id list is pasted into an IN clause, so it must be a comma-separated list of
        /// numbers; an empty or null list gives "IN ()", which matches no row.
        /// </summary>
        private List<Comment> LoadComment(string listComments)
        {
            SQLiteCommand command = new SQLiteCommand("select id,header,text,date,status from comments where id IN (" + listComments + ")", CONNECT);
            SQLiteDataReader query = command.ExecuteReader();
            List<Comment> list = new List<Comment>();
            while (query.Read())
            {
                list.Add(new Comment(query.GetInt32(4)) { Id = query.GetInt32(0),Header = query.GetString(1),Text = query.GetString(2),Date = query.GetString(3)});
            }
            query.Close();
            return list;
        }
        private void HandleColumnHeaderSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // A column header cannot be narrowed below 60 units; any smaller width resets its
            // column to 60.
            if (sizeChangedEventArgs.NewSize.Width <= 60)
            {
                sizeChangedEventArgs.Handled = true;
                ((GridViewColumnHeader)sender).Column.Width = 60;
            }
        }

        private void NewComment_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the double-click handler, this opens the editor without a comment id.
            EditorComment editorComment = new EditorComment(TableName, IdString);
            editorComment.ShowDialog();
            UpdateComment();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            CONNECT.Close();
        }
    }
}
