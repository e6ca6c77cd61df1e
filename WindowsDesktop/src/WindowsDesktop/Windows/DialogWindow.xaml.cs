/*
 * A simple dialog: callers set its title and message through properties, and the confirm button
 * sets DialogResult to true.
 */
using System.Windows;

namespace WindowsDesktop.Windows
{
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// The setter writes both the window caption and the Subject text; the getter reads only
        /// Subject.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                return Subject.Text;
            }
            set
            {
                Title = value;
                Subject.Text = value;
            }
        }

        public string DialogMessage
        {
            get
            {
                return Message.Text;
            }
            set
            {
                Message.Text = value;
            }
        }

        public DialogWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For a window opened with ShowDialog, setting DialogResult closes it and makes ShowDialog
        /// return true.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

}
