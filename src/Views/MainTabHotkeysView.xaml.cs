/*
 * Code-behind for the hotkeys tab; its constructor only loads the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileInfoBuilder.Views
{
    /// <summary>
    /// Interaction logic for MainTabHotkeysView.xaml
    /// </summary>
    public partial class MainTabHotkeysView : UserControl
    {

        public MainTabHotkeysView()
        {
            InitializeComponent();




        }



    }
}
