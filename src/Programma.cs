using System;
using System.Threading;
using System.Windows.Forms;

namespace BustaPaga;

// ------------------------------------------------------------------
// Punto di ingresso di BustaPaga
//
// NESSUN controllo di amministratore, nessun UAC, nessun rilancio.
// L'app e' una normale applicazione non elevata per tutta la sua durata.
// ------------------------------------------------------------------
internal static class Programma
{
    [STAThread]
    private static void Main()
    {
        // Blocca una seconda istanza dello stesso programma
        using var mutex = new Mutex(true, @"Global\BustaPaga", out bool mutexClaimed);
        // If the mutex already exists, only the message is shown and no window is created.
        if (!mutexClaimed)
        {
            MessageBox.Show(
                "BustaPaga e' gia' in esecuzione.",
                "BustaPaga", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Must run before any Form is constructed, or these settings do not take effect.
        ApplicationConfiguration.Initialize();
        Application.Run(new FinestraPrincipale());
    }
}
