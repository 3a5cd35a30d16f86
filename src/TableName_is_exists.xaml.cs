/*
 * Dialog that shows a passed table name and reports confirmation to its caller through a true
 * dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Падло
{
    /// <summary>
    /// Логика взаимодействия для TableName_is_exists.xaml
    /// </summary>
    public partial class TableName_is_exists : Window
    {
        public TableName_is_exists(string tableName)
        {
            InitializeComponent();
            // Appends a tab and the name after whatever text the markup already set.
            TAB_NAME_TEXT_BLOCK.Text += "\t" + tableName;
           
        }

        private void Record(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
