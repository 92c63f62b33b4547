// The stand-in engine's page and its elements (see WebBrowser.cs): one class serves as the
// document and as each element found in the markup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    class Element : IDocument, IElement
    {
        /// <summary>
        /// Only elements closed by a matching end tag are found, so void or unclosed tags such as
        /// &lt;input&gt; or &lt;br&gt; are missed. Because the match is lazy,
        /// &lt;div&gt;&lt;div&gt;x&lt;/div&gt;&lt;/div&gt; yields one div whose inner markup is
        /// &lt;div&gt;x, and the inner div is lost. A browser's DOM holds every parsed element.
        /// </summary>
        private static readonly Regex TagPattern = new Regex(@"<(\w+)([^>]*)>(.*?)</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly Element owner;
        private readonly string url;
        private readonly string tagName;
        private readonly string attributes;
        private readonly string outerHtml;
        private readonly string innerHtml;

        public Element(string url, string page)
        {
            this.url = url;
            owner = this;
            tagName = "HTML";
            attributes = "";
            // The document element's OuterHTML and InnerHTML are both the whole fetched text,
            // doctype and html tag included, while in a browser they are the parsed html element's
            // markup and its content.
            outerHtml = page;
            innerHtml = page;
        }

        private Element(Element owner, Match match)
        {
            this.owner = owner;
            url = owner.url;
            tagName = match.Groups[1].Value.ToUpperInvariant();
            attributes = match.Groups[2].Value;
            outerHtml = match.Value;
            innerHtml = match.Groups[3].Value;
        }

        private IEnumerable<Element> Descendants()
        {
            foreach (Match match in TagPattern.Matches(innerHtml))
            {
                Element child = new Element(owner, match);
                yield return child;
                foreach (Element grandChild in child.Descendants())
                {
                    yield return grandChild;
                }
            }
        }

        public IElement GetElementById(string id)
        {
            foreach (Element element in Descendants())
            {
                if (element.GetAttribute("id") == id)
                {
                    return element;
                }
            }
            return null;
        }

        public IElementCollection GetElementsByTagName(string id)
        {
            Elements found = new Elements();
            foreach (Element element in Descendants())
            {
                if (string.Equals(element.tagName, id, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(element);
                }
            }
            return found;
        }

        public string GetAttribute(string name)
        {
            // The \b before the name also matches after a hyphen, so asking for id can return the
            // value of data-id if that comes first, which a browser's getAttribute never does.
            Match match = Regex.Match(attributes, @"\b" + Regex.Escape(name) + @"\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[2].Value + match.Groups[3].Value + match.Groups[4].Value : "";
        }

        /// <summary>
        /// An attribute that is present but empty counts as absent here, while the DOM's
        /// hasAttribute returns true for it.
        /// </summary>
        public bool HasAttribute(string name) { return GetAttribute(name) != ""; }
        /// <summary>
        /// No script runs: every call gives an empty string, where a browser runs the script and
        /// returns its result.
        /// </summary>
        public string InvokeScript(string script) { return ""; }
        public IElement DocumentElement { get { return this; } }
        public IDocument Owner { get { return owner; } }
        public string Url { get { return url; } }
        public string TagName { get { return tagName; } }
        public string InnerText { get { return WebUtility.HtmlDecode(Regex.Replace(innerHtml, "<[^>]*>", "")); } set { throw new NotImplementedException(); } }
        public string InnerHTML { get { return innerHtml; } set { throw new NotImplementedException(); } }
        public string OuterHTML { get { return outerHtml; } set { throw new NotImplementedException(); } }
        public IElementCollection All
        {
            get
            {
                Elements all = new Elements();
                all.AddRange(new List<Element>(Descendants()));
                return all;
            }
        }

        public IAttribute CreateAttribute(string name) { throw new NotImplementedException(); }
        public IElement CreateElement(string tagName) { throw new NotImplementedException(); }
        public IElement GetElement(int x, int y) { throw new NotImplementedException(); }
        public void Write(string text) { throw new NotImplementedException(); }
        public IElement Active { get { throw new NotImplementedException(); } }
        public string ActiveLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Anchors { get { throw new NotImplementedException(); } }
        public IElementCollection Applets { get { throw new NotImplementedException(); } }
        public string BackColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string Background { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElement Body { get { throw new NotImplementedException(); } }
        public string Charset { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string Cookie { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IDocumentType DocType { get { throw new NotImplementedException(); } }
        public string Domain { get { throw new NotImplementedException(); } }
        public string ForeColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Forms { get { throw new NotImplementedException(); } }
        public IElementCollection Images { get { throw new NotImplementedException(); } }
        public IDOMImplementation Implementation { get { throw new NotImplementedException(); } }
        public string LinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Links { get { throw new NotImplementedException(); } }
        public IStylesheetList Stylesheets { get { throw new NotImplementedException(); } }
        public string Title { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string VisitedLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IWindow Window { get { throw new NotImplementedException(); } }
        public event EventHandler LoadStopped;

        public IElement AppendChild(IElement child) { throw new NotImplementedException(); }
        public void Blur() { throw new NotImplementedException(); }
        public void Focus() { throw new NotImplementedException(); }
        public void ScrollIntoView(bool alignWithTop) { throw new NotImplementedException(); }
        public void SetAttribute(string name, string value) { throw new NotImplementedException(); }
        public IElementCollection Children { get { throw new NotImplementedException(); } }
        public int ClientHeight { get { throw new NotImplementedException(); } }
        public int ClientWidth { get { throw new NotImplementedException(); } }
        public Stream ContentStream { get { throw new NotImplementedException(); } }
        public bool Disabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int OffsetHeight { get { throw new NotImplementedException(); } }
        public int OffsetLeft { get { throw new NotImplementedException(); } }
        public IElement OffsetParent { get { throw new NotImplementedException(); } }
        public int OffsetTop { get { throw new NotImplementedException(); } }
        public int OffsetWidth { get { throw new NotImplementedException(); } }
        public string OuterText { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int ScrollHeight { get { throw new NotImplementedException(); } }
        public int ScrollLeft { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int ScrollTop { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int ScrollWidth { get { throw new NotImplementedException(); } }
        public string Style { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int TabIndex { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public INode AppendChild(INode child) { throw new NotImplementedException(); }
        public void AttachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
        public void AttachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
        public void DetachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
        public void DetachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
        public void FireEvent(string eventName) { throw new NotImplementedException(); }
        public INode InsertBefore(INode newChild, INode refChild) { throw new NotImplementedException(); }
        public INode RemoveChild(INode child) { throw new NotImplementedException(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotImplementedException(); }
        public IntPtr AccessibleObject { get { throw new NotImplementedException(); } }
        public IAttributeCollection Attributes { get { throw new NotImplementedException(); } }
        public INodeList ChildNodes { get { throw new NotImplementedException(); } }
        public INode FirstChild { get { throw new NotImplementedException(); } }
        public INode LastChild { get { throw new NotImplementedException(); } }
        public string LocalName { get { throw new NotImplementedException(); } }
        public INode Next { get { throw new NotImplementedException(); } }
        public INode Parent { get { throw new NotImplementedException(); } }
        public INode Previous { get { throw new NotImplementedException(); } }
        public NodeType Type { get { throw new NotImplementedException(); } }
        public string Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;
        public event NodeEventHandler OnFocus;
    }

    class Elements : ArrayList, IElementCollection
    {
        public new IElement this[int index] { get { return (IElement)base[index]; } set { base[index] = value; } }
        INode INodeList.this[int index] { get { return (INode)base[index]; } set { base[index] = value; } }
    }
}
