using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalleDex.Extensions
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Pushes a new T without the system navigation bar, since the pages draw their own title
        /// bar.
        /// </summary>
        public static Task ToPageWithoutNavigationBar<T>(this INavigation navigation) where T : Page, new()
        {
            var page = new T();
            NavigationPage.SetHasNavigationBar(page, false);
            return navigation.PushAsync(page);
        }
    }
}
