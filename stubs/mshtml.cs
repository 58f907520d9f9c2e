// Stand-in: declarations of the Internet Explorer DOM interfaces (mshtml) that the code casts
// HtmlElement.DomElement and HtmlDocument.DomDocument to. No package serves them; only the
// members the code calls are declared. Under Mono's WebBrowser no DOM object is ever handed out.
namespace mshtml
{
    public interface IHTMLElement
    {
        string className { get; set; }
    }

    public interface IHTMLAnchorElement
    {
        string href { get; set; }
        string nameProp { get; }
    }

    public interface IHTMLInputElement
    {
        string value { get; set; }
    }

    public interface IHTMLDocument2
    {
        IHTMLSelectionObject selection { get; }
    }

    public interface IHTMLSelectionObject
    {
        object createRange();
    }

    public interface IHTMLTxtRange
    {
        string text { get; set; }
    }
}
