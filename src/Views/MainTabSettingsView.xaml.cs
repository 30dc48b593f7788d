/*
 * Code-behind for the settings tab; its constructor only loads the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileInfoBuilder.Views
{
    /// <summary>
    /// Interaction logic for MainTabSettingsView.xaml
    /// </summary>
    public partial class MainTabSettingsView : UserControl
    {

        public MainTabSettingsView()
        {
            InitializeComponent();




        }



    }
}
