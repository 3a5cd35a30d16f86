using System.Windows;
using System.Windows.Input;

namespace Падло
{
    public partial class AdditionInfo : Window
    {
        /// <summary>
        /// Popup showing read-only text; it sizes itself to the text, right-click closes it and
        /// left-drag moves it.
        /// </summary>
        public AdditionInfo(string text)
        {
            InitializeComponent();
            OutputText.Text = text;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pointer position on the screen, offset by 20 so the popup opens just below and
            // right of the pointer.
            Point mousePos = PointToScreen(Mouse.GetPosition(this));
            Top = mousePos.Y + 20;
            Left = mousePos.X + 20;
        }
    }
}
