/*
 * Builds the main navigation window and makes the font resource stored under the DinRegular key
 * the default font family for windows, navigation windows, text blocks, labels, buttons and
 * toolbars. OverrideMetadata changes the default for each type across the whole application, so
 * controls of these types created anywhere after this constructor runs pick up the font when they
 * set no font of their own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // The as cast yields null rather than throwing when the key is absent or holds
            // something other than a FontFamily.
            var fontFamily = Application.Current.Resources["DinRegular"] as FontFamily;

            Control.FontFamilyProperty.OverrideMetadata(typeof(Window),
                  new FrameworkPropertyMetadata(fontFamily));

            Control.FontFamilyProperty.OverrideMetadata(typeof(NavigationWindow),
                  new FrameworkPropertyMetadata(fontFamily));

            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock),
                  new FrameworkPropertyMetadata(fontFamily));

            Control.FontFamilyProperty.OverrideMetadata(typeof(Label),
                    new FrameworkPropertyMetadata(fontFamily));

            Control.FontFamilyProperty.OverrideMetadata(typeof(Button),
                    new FrameworkPropertyMetadata(fontFamily));

            Control.FontFamilyProperty.OverrideMetadata(typeof(ToolBar),
                  new FrameworkPropertyMetadata(fontFamily));
        }

        /// <summary>
        /// Only forwards to the base handler, which raises SourceInitialized once the window's
        /// native handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }
    }
}
