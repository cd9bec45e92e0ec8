// Stand-in for the AvalonEdit text editor, which no registry serves: a plain multi-line text box
// with the members the program sets. SyntaxHighlighting is kept as its name, with no colouring.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public bool ShowLineNumbers { get; set; }

        public string SyntaxHighlighting { get; set; }
    }
}
