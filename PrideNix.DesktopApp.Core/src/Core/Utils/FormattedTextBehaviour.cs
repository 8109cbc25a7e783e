using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// Builds the inlines of a TextBlock from the small markup that toasts, tiles and previews
    /// use: a single root element holding text, &lt;b&gt;, &lt;i&gt;, &lt;br/&gt; and
    /// &lt;span size='N'&gt;. Set on a TextBlock, the attached Markup (without the root element)
    /// replaces its inlines.
    /// </summary>
    public static class FormattedTextBehaviour
    {
        public static readonly DependencyProperty MarkupProperty = DependencyProperty.RegisterAttached(
            "Markup", typeof(string), typeof(FormattedTextBehaviour), new PropertyMetadata(null, (d, e) =>
            {
                var textBlock = (TextBlock)d;
                textBlock.Inlines.Clear();
                // The root element lets the markup be plain text or several sibling elements. A
                // null value gives an empty span. Markup that is not well-formed XML, such as a
                // bare '&', makes XElement.Parse throw inside this callback.
                textBlock.Inlines.Add(Process("<root>" + e.NewValue + "</root>"));
            }));

        public static string GetMarkup(DependencyObject element) => (string)element.GetValue(MarkupProperty);

        public static void SetMarkup(DependencyObject element, string value) => element.SetValue(MarkupProperty, value);

        public static Inline Process(string markup)
        {
            // PreserveWhitespace keeps the space in "<b>a</b> <i>b</i>" as its own Run; without it
            // the two words would run together.
            return Build(XElement.Parse(markup, LoadOptions.PreserveWhitespace));
        }

        private static Inline Build(XElement element)
        {
            Span span;
            // Tags compare case-insensitively. Unknown tags, including root and span, become a
            // plain Span. A br returns before its size is read.
            switch (element.Name.LocalName.ToLowerInvariant())
            {
                case "br":
                    return new LineBreak();
                case "b":
                    span = new Bold();
                    break;
                case "i":
                    span = new Italic();
                    break;
                default:
                    span = new Span();
                    break;
            }
            double size;
            var sizeAttribute = element.Attribute("size");
            // Parsing with the invariant culture makes "16.5" mean 16.5 in every locale. A size
            // that does not parse is ignored, and the span keeps the inherited size.
            if (sizeAttribute != null && double.TryParse(sizeAttribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size))
            {
                span.FontSize = size;
            }
            foreach (var node in element.Nodes())
            {
                // Only text and element nodes are kept; comments and processing instructions are
                // dropped.
                if (node is XText text)
                {
                    span.Inlines.Add(new Run(text.Value));
                }
                else if (node is XElement child)
                {
                    span.Inlines.Add(Build(child));
                }
            }
            return span;
        }
    }
}
