using System.Windows.Forms;

namespace BustaPaga;

// Classe minima per la configurazione standard dell'applicazione.
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        // These calls follow the standard Windows Forms order and apply to every window the
        // process opens afterwards.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
