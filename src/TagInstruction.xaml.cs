using System.Windows;

namespace Падло
{
    /// <summary>
    /// Логика взаимодействия для TagInstruction.xaml
    /// </summary>
    public partial class TagInstruction : Window 
    {
        /// <summary>
        /// Shows only the markup; this window has no logic of its own.
        /// </summary>
        public TagInstruction()
        {
            InitializeComponent();
        }
    }
}
