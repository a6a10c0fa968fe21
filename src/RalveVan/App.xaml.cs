using System.Windows;

namespace RalveVan
{
    public partial class App : Application
    {
    }
}
