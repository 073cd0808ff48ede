using System.Windows;
using Microsoft.Phone.Controls;

namespace Stop_the_Music_
{
    public partial class App : Application
    {
        // Constructor
        public App()
        {
            InitializeComponent();

            // The frame that the phone navigates to MainPage and the pages after it
            RootVisual = new PhoneApplicationFrame();
        }
    }
}
