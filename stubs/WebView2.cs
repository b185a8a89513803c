// ------------------------------------------------------------------
// Sostituto del runtime Microsoft Edge WebView2 per Mono
//
// Il motore di browser vero esiste solo su Windows. Questo sostituto
// non disegna HTML e non va in rete: passa ogni richiesta coperta da un
// filtro ai gestori WebResourceRequested e mostra nel controllo la riga
// di stato e il testo della risposta. Su Windows si usa il pacchetto
// Microsoft.Web.WebView2.
// ------------------------------------------------------------------
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string userDataFolder = null)
            => Task.FromResult(new CoreWebView2Environment());

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(
            Stream content, int statusCode, string reasonPhrase, string headers)
            => new CoreWebView2WebResourceResponse
            {
                Content = content, StatusCode = statusCode, ReasonPhrase = reasonPhrase,
                Headers = new CoreWebView2HttpResponseHeaders(headers)
            };
    }

    public class CoreWebView2WebResourceResponse
    {
        public Stream Content { get; internal set; }
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
        public CoreWebView2HttpResponseHeaders Headers { get; internal set; }
    }

    public class CoreWebView2HttpResponseHeaders
    {
        private readonly string glotesto;

        internal CoreWebView2HttpResponseHeaders(string testo) { glotesto = testo; }

        // Le intestazioni arrivano come righe "Nome: valore" separate da CRLF.
        public string GetHeader(string name)
        {
            foreach (string riga in glotesto.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                int separatore = riga.IndexOf(':');
                if (separatore > 0 && string.Equals(riga.Substring(0, separatore).Trim(), name,
                                                    StringComparison.OrdinalIgnoreCase))
                    return riga.Substring(separatore + 1).Trim();
            }
            return null;
        }
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2
    {
        private readonly List<Regex> glofiltri = new List<Regex>();
        private readonly Action<string> glomostra;

        internal CoreWebView2(CoreWebView2Environment ambiente, Action<string> mostra)
        {
            Environment = ambiente;
            glomostra = mostra;
        }

        public CoreWebView2Environment Environment { get; }

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        // "*" nel filtro vale qualunque sequenza di caratteri.
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context)
            => glofiltri.Add(new Regex("^" + Regex.Escape(uri).Replace(@"\*", ".*") + "$"));

        // Senza rete, solo le richieste coperte da un filtro ricevono una risposta.
        public void Navigate(string uri)
        {
            if (!glofiltri.Exists(filtro => filtro.IsMatch(uri))) return;

            var evento = new CoreWebView2WebResourceRequestedEventArgs
            {
                Request = new CoreWebView2WebResourceRequest { Uri = uri }
            };
            WebResourceRequested?.Invoke(this, evento);
            var risposta = evento.Response;
            if (risposta == null) return;

            // Come il motore vero, legge il flusso dopo il gestore e poi lo chiude.
            string corpo = "";
            if (risposta.Content != null)
                using (var lettore = new StreamReader(risposta.Content)) corpo = lettore.ReadToEnd();
            glomostra(risposta.StatusCode + " " + risposta.ReasonPhrase + "\r\n\r\n" + corpo);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly Label glopagina = new Label { Dock = DockStyle.Fill };

        public WebView2() { Controls.Add(glopagina); }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(environment, testo => glopagina.Text = testo);
            return Task.CompletedTask;
        }
    }
}
