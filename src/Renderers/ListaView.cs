/*
 * Declares a ListView subclass with no added members or behaviour.
 */
using Xamarin.Forms;

namespace ZalleDex.Renderers
{
    public class ListaView : ListView
    {
        public ListaView()
        {

        }
    }
}
