/*
 * Code-behind for a resource dictionary; its row double-click handler does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace Падло
{
    public partial class Dictionary1 : ResourceDictionary
    {
        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
