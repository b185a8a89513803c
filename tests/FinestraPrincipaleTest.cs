/*
 * Checks the main window's title and size, and the responses its WebView2 gives for app addresses.
 * Each test builds and shows a window, then a helper subscribes after the window's own handler and
 * navigates, capturing the response that handler set.
 */
using System.Drawing;
using System.Linq;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace BustaPaga.Tests;

// ------------------------------------------------------------------
// La finestra e' creata e mostrata come fa Programma; le risposte si
// leggono con un gestore aggiunto dopo quello della finestra, come puo'
// fare qualunque programma che ospita un WebView2.
// ------------------------------------------------------------------
public class FinestraPrincipaleTest
{
    private static CoreWebView2WebResourceResponse? rispostafnz(FinestraPrincipale finestra, string indirizzo)
    {
        // Single throws unless the window has exactly one WebView2 child.
        CoreWebView2 motore = finestra.Controls.OfType<WebView2>().Single().CoreWebView2;
        CoreWebView2WebResourceResponse? risposta = null;
        // Handlers run in subscription order, so this one sees the response the earlier ones set;
        // the body stream is read and closed only after all handlers return.
        motore.WebResourceRequested += (mittente, evento) => risposta = evento.Response;
        motore.Navigate(indirizzo);
        // Null when no filter covers the address or no handler answered.
        return risposta;
    }

    [Fact]
    public void avviomostrapaginainizialefnz()
    {
        using var finestra = new FinestraPrincipale();
        finestra.Show();

        Assert.Equal("BustaPaga 1.0.0", finestra.Text);
        Assert.Equal(new Size(1280, 820), finestra.Size);
        var risposta = rispostafnz(finestra, "https://bustapaga.app/");
        Assert.Equal(200, risposta?.StatusCode);
        Assert.StartsWith("text/html", risposta?.Headers.GetHeader("Content-Type"));
    }

    [Fact]
    public void serviziorisorseincorporatefnz()
    {
        using var finestra = new FinestraPrincipale();
        finestra.Show();

        // Maiuscole e query non contano.
        Assert.Equal(200, rispostafnz(finestra, "https://bustapaga.app/WEB/Index.HTML?v=2")?.StatusCode);
        Assert.StartsWith("application/json",
            rispostafnz(finestra, "https://bustapaga.app/app.json")?.Headers.GetHeader("Content-Type"));
        Assert.Equal(404, rispostafnz(finestra, "https://bustapaga.app/web/manca.js")?.StatusCode);
    }
}
