/*
 * Renders an RSS feed as HTML inside the page. On load, the page takes the feed address from an
 * environment variable, or a fixed feed when it is unset, and passes it with the mapped stylesheet
 * path to FetchRSSFeedAsHTML. That method downloads the XML and escapes angle brackets inside
 * title and description elements so markup there does not break parsing. It then runs an XSLT
 * stylesheet over the result and puts the HTML into a literal control. Failures during download,
 * parsing or transformation become an HTML-encoded error message shown where the feed would be.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace RSSEmbedServerSide
{
    public class _default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Literal litRSSFeed;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The returned string is assigned directly to the literal, so the stylesheet output
            // reaches the page as markup.
            litRSSFeed.Text = FetchRSSFeedAsHTML(new Uri(Environment.GetEnvironmentVariable("RSS_FEED_URL") ?? "https://www.w3.org/blog/news/feed"), Server.MapPath("~/xsl/rss-to-html.xsl"));
        }

        /// <summary>
        /// Returns an empty string for a null url, a short notice when the download is empty, the
        /// transformed HTML on success, or an error message whose exception text is HTML-encoded.
        /// </summary>
        protected string FetchRSSFeedAsHTML(Uri url, string xsltFile)
        {
            if (url == null)    return "";

            try
            {
                string rssText = "";

                using (WebClient request = new WebClient())
                {
                    using (Stream stream = request.OpenRead(url))
                    {
                        StreamReader reader = new StreamReader(stream);
                        rssText = reader.ReadToEnd();
                        reader.Close();
                    }

                    // Escaping runs on the raw text before any XML parsing, because the reader
                    // would reject unescaped tags nested inside these elements.
                    rssText = EncodeTitleAndDescription(rssText);
                }

                if (rssText.Length == 0)
                    return "RSS Feed is empty.";
                
                // DtdProcessing.Ignore lets feeds with a DOCTYPE load without throwing. CloseInput
                // closes the StringReader when the XmlReader closes. Comments and processing
                // instructions never reach the stylesheet.
                XmlReaderSettings settings = new XmlReaderSettings 
                { 
                    IgnoreWhitespace = true, 
                    CheckCharacters = true, 
                    CloseInput = true,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    DtdProcessing = DtdProcessing.Ignore
                };

                using (StringReader textStringReader = new StringReader(rssText))
                {
                    using (XmlReader reader = XmlReader.Create(textStringReader, settings))
                    {
                        StringBuilder sb = new StringBuilder();
                        using (StringWriter htmlWriter = new StringWriter(sb))
                        {
                            XslCompiledTransform htmlTransform = new XslCompiledTransform();
                            // The stylesheet is loaded and compiled again on every call, and the
                            // empty argument list passes it no parameters.
                            htmlTransform.Load(xsltFile);
                            htmlTransform.Transform(reader, new XsltArgumentList(), htmlWriter);
                            htmlWriter.Close();
                        }

                        // Return results.
                        return sb.ToString();
                    }
                }

            }
            catch (Exception x)
            {
                // Return error.
                return string.Format("Could not retrieve RSS Feed. Error details:<br/>{0}", HttpUtility.HtmlEncode(x.Message));
            }
        }

        protected string EncodeTitleAndDescription(string xmlText)
        {
            // 
            // Encode contents of <title> and <description> element, since they should not necessarily contain markup.
            // <title> and <description> are not CDATA elements, so if they contain markup tags, the XML parsing will fail.
            // The following solution is one possible way to deal with that. It will escape all tags within the <title> and <description> 
            // elements as &lt; and &gt; so that the XmlReader will be happy with it.
            //
            Regex regex = new Regex("(?<startTag>\\<\\s*(?<tagName>title|description)[^>]*\\>)(?<elementContent>(?!\\s*\\<\\!\\[CDATA\\[).*?)(?<endTag>\\<\\s*/\\s*\\k<tagName>[^>]*\\>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // The regex matches a title or description start tag, then the shortest content up to
            // a closing tag of the same name, ignoring case and spanning newlines. Content that
            // begins with CDATA is not matched at that position.
            StringBuilder sb = new StringBuilder(xmlText.Length);
            int pos = 0;
            while (pos < xmlText.Length)
            {
                Match match = regex.Match(xmlText, pos);
                if (match.Success)
                {
                    // Copies the untouched text that precedes the matched element.
                    if (match.Index > pos)
                        sb.Append(xmlText.Substring(pos, (match.Index - pos)));

                    sb.Append(match.Groups["startTag"].Value);
                    // Only angle brackets are escaped; ampersands pass through. For example
                    // "a<b>c" becomes "a&lt;b&gt;c".
                    sb.Append(match.Groups["elementContent"].Value.Replace("<", "&lt;").Replace(">", "&gt;"));
                    sb.Append(match.Groups["endTag"].Value);
                    // Moving past the end tag means each element is escaped once. For
                    // "<title>a<b>c</title>", the match has Index 0 and Length 20, so pos becomes
                    // 20, the text length, and the loop ends.
                    pos = match.Index + match.Length;
                }
                else
                {
                    // With no further match, the remainder is copied unchanged and pos jumps to
                    // the end to stop the loop.
                    sb.Append(xmlText.Substring(pos));
                    pos = xmlText.Length;
                }
            }

            return sb.ToString();
        }
    }
}
