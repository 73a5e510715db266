// Stand-in for IE's HTML engine interop (the mshtml COM types), which does not exist under Mono.
// It holds only the interfaces and members that readmsg.cs and sendmail.cs call. Nothing here
// implements them: under Mono the WebBrowser control has no HTML engine, so its DomDocument is never
// one of these and the code paths that use them do not run.
namespace mshtml
{
    public interface IHTMLElement
    {
        string id { get; set; }
        string tagName { get; }
        string innerHTML { get; set; }
        string outerHTML { get; set; }
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface IHTMLTxtRange
    {
        string htmlText { get; }
        string text { get; set; }
        void pasteHTML(string html);
        void moveToElementText(IHTMLElement element);
        void select();
        bool findText(string String, int count, int Flags);
    }

    public interface IHTMLSelectionObject
    {
        object createRange();
        void clear();
    }

    public interface IHTMLDocument2
    {
        IHTMLSelectionObject selection { get; }
        IHTMLElement body { get; }
        System.Collections.IEnumerable all { get; }
        string charset { get; set; }
        string designMode { get; set; }
        object onkeydown { get; set; }
        object onkeypress { get; set; }
        object onclick { get; set; }
        IHTMLElement createElement(string eTag);
        void write(params object[] psarray);
        void clear();
        void close();
    }
}
