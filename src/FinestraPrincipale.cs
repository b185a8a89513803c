/*
 * Hosts a WebView2 that fills the window and answers every request for a fixed local host name
 * with resources embedded in the assembly, so the web interface loads without network or loose
 * files. The constructor indexes resources whose names start with "webassets." by lowercased
 * relative path, reads the title version from app.json through that index, and defers browser
 * startup to the Load event. Startup creates a per-user data folder, registers a request filter
 * for the host, and navigates to the start page; any failure shows a message and closes the
 * window. Each intercepted request is mapped through the same index to a stream, sent with a
 * content type chosen by extension, or answered with 404.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BustaPaga;

// ------------------------------------------------------------------
// Finestra principale di BustaPaga
//
// Contiene un WebView2 limitato ESCLUSIVAMENTE all'interfaccia locale
// di BustaPaga, incorporata nell'eseguibile.
// ------------------------------------------------------------------
public class FinestraPrincipale : Form
{
    private readonly WebView2 glowebview;

    /// <summary>
    /// Maps a lowercased path relative to "webassets." to the full manifest resource name, which
    /// makes lookups case-insensitive.
    /// </summary>
    private readonly Dictionary<string, string> glorisorseincorporate;

    /// <summary>
    /// Requests to this host are answered by gestiscirichiestarisorsafnz from embedded resources
    /// instead of the network.
    /// </summary>
    private const string glonomehost = "bustapaga.app";
    private const string glopaginainiziale = "web/index.html";

    // ------------------------------------------------------------------
    public FinestraPrincipale()
    {
        // Must run before leggiversionefnz below, because apririsorsafnz looks names up in this
        // dictionary.
        glorisorseincorporate = caricaelencorisorsefnz();

        Text = "BustaPaga " + leggiversionefnz();
        Width = 1280;
        Height = 820;
        StartPosition = FormStartPosition.CenterScreen;

        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
        catch { /* icona non critica */ }

        glowebview = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(glowebview);

        // Browser startup is asynchronous and waits for Load; its own exceptions are caught inside
        // iniziawebviewfnz.
        Load += async (mittente, evento) => await iniziawebviewfnz();
    }

    // ------------------------------------------------------------------
    // Rileva tutte le risorse incorporate con prefisso "webassets."
    // ------------------------------------------------------------------
    private Dictionary<string, string> caricaelencorisorsefnz()
    {
        var elenco = new Dictionary<string, string>();

        foreach (string nome in Assembly.GetExecutingAssembly().GetManifestResourceNames())
        {
            if (!nome.StartsWith("webassets.", StringComparison.Ordinal)) continue;

            // Example: a resource named "webassets.web\index.html" becomes the key
            // "web/index.html".
            string percorsoRelativo = nome.Substring("webassets.".Length)
                                          .Replace('\\', '/');
            // Names that differ only in case collapse to one key, and the last one enumerated
            // wins.
            elenco[percorsoRelativo.ToLowerInvariant()] = nome;
        }

        return elenco;
    }

    private string leggiversionefnz()
    {
        try
        {
            using (Stream? flusso = apririsorsafnz("app.json"))
            {
                // A missing app.json, or a missing or non-string "versione", ends in an empty
                // version, so the title is just "BustaPaga ".
                if (flusso == null) return "";
                using (var lettore = new StreamReader(flusso))
                {
                    using (var documento = JsonDocument.Parse(lettore.ReadToEnd()))
                    {
                        return documento.RootElement.GetProperty("versione").GetString() ?? "";
                    }
                }
            }
        }
        catch { return ""; }
    }

    // ------------------------------------------------------------------
    private Stream? apririsorsafnz(string percorsorichiesto)
    {
        // Lowercasing matches the keys built in caricaelencorisorsefnz; an unknown path returns
        // null, which callers treat as not found.
        string chiave = percorsorichiesto.ToLowerInvariant();
        if (!glorisorseincorporate.TryGetValue(chiave, out string? nomecompleto))
            return null;

        // The caller owns the returned stream: leggiversionefnz disposes it, while the request
        // handler hands it to the WebView2 response.
        return Assembly.GetExecutingAssembly().GetManifestResourceStream(nomecompleto);
    }

    // ------------------------------------------------------------------
    private async Task iniziawebviewfnz()
    {
        try
        {
            string cartellaUtente = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BustaPaga", "WebView2");
            Directory.CreateDirectory(cartellaUtente);

            var ambiente = await CoreWebView2Environment.CreateAsync(
                userDataFolder: cartellaUtente);
            await glowebview.EnsureCoreWebView2Async(ambiente);

            // Only URLs under this host raise WebResourceRequested, so other addresses never reach
            // the handler.
            glowebview.CoreWebView2.AddWebResourceRequestedFilter(
                $"https://{glonomehost}/*",
                CoreWebView2WebResourceContext.All);
            glowebview.CoreWebView2.WebResourceRequested += gestiscirichiestarisorsafnz;

            // Navigation comes after the handler is attached, so the very first page request is
            // already served from resources.
            glowebview.CoreWebView2.Navigate($"https://{glonomehost}/{glopaginainiziale}");
        }
        catch (Exception eccezione)
        {
            MessageBox.Show(
                "Impossibile avviare il motore WebView2 (Microsoft Edge). " +
                "Verificare che sia installato.\n\n" +
                "Dettaglio: " + eccezione.Message,
                "BustaPaga", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Closing the main form ends Application.Run and with it the process.
            Close();
        }
    }

    // ------------------------------------------------------------------
    // Serve al WebView2 le risorse direttamente dall'eseguibile incorporato
    // ------------------------------------------------------------------
    private void gestiscirichiestarisorsafnz(object? mittente, CoreWebView2WebResourceRequestedEventArgs evento)
    {
        Uri uri = new Uri(evento.Request.Uri);
        string percorsoRichiesto = uri.AbsolutePath.TrimStart('/');
        if (string.IsNullOrEmpty(percorsoRichiesto)) percorsoRichiesto = glopaginainiziale;

        Stream? flusso = apririsorsafnz(percorsoRichiesto);
        if (flusso == null)
        {
            evento.Response = glowebview.CoreWebView2.Environment.CreateWebResourceResponse(
                null, 404, "Not Found", "");
            return;
        }

        // Headers are one string with CRLF between them, the form CreateWebResourceResponse takes.
        string intestazioni = "Content-Type: " + tipocontenutofnz(percorsoRichiesto) +
                              "\r\nAccess-Control-Allow-Origin: *";

        evento.Response = glowebview.CoreWebView2.Environment.CreateWebResourceResponse(
            flusso, 200, "OK", intestazioni);
    }

    private string tipocontenutofnz(string percorso)
    {
        // Example: "Style.CSS" yields ".css" and thus text/css; an unknown or missing extension
        // falls back to application/octet-stream.
        string estensione = Path.GetExtension(percorso).ToLowerInvariant();
        return estensione switch
        {
            ".html" => "text/html; charset=utf-8",
            ".js"   => "text/javascript; charset=utf-8",
            ".json" => "application/json; charset=utf-8",
            ".css"  => "text/css; charset=utf-8",
            ".svg"  => "image/svg+xml",
            ".png"  => "image/png",
            ".webmanifest" => "application/manifest+json",
            ".txt"  => "text/plain; charset=utf-8",
            _       => "application/octet-stream"
        };
    }
}
