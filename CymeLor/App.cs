/*
 * Application root that shows a newly built MainPage as its main page.
 */
using Xamarin.Forms;

namespace CymeLor
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
