/*
 * Renders a subset of Discord-style markdown into a WPF TextBlock's inlines. Render walks the text
 * line by line, toggling fenced code blocks and stripping quote, heading and list prefixes. It
 * then hands each remaining line to ParseInline with flags for its block style. ParseInline splits
 * the line into plain and marked-up segments with one regex and sends each to AddRun, which builds
 * a styled Run; absolute link targets become a Hyperlink instead.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Galretor
{
    public static class DiscordMarkdownParser
    {
        /// <summary>
        /// Replaces any existing content; null or whitespace-only input leaves the TextBlock empty.
        /// </summary>
        public static void Render(TextBlock textBlock, string? markdown)
        {
            textBlock.Inlines.Clear();
            if (string.IsNullOrWhiteSpace(markdown)) return;

            // "\r\n" is listed first so a Windows line ending splits once, instead of leaving an
            // empty line between "\r" and "\n".
            var lines = markdown.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            bool inCodeBlock = false;

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                var trimmedLine = line.Trim();

                // A fence line, trimmed so it may be indented, only flips the code state and is
                // not shown; an unclosed fence renders every later line as code.
                if (trimmedLine.StartsWith("```"))
                {
                    inCodeBlock = !inCodeBlock;
                    continue;
                }

                if (inCodeBlock)
                {
                    // Code lines carry their own newline, so no LineBreak is added after them.
                    var codeRun = new Run(line + "\n")
                    {
                        FontFamily = new FontFamily("Consolas"),
                        Foreground = new SolidColorBrush(Color.FromRgb(200, 200, 200)),
                        Background = new SolidColorBrush(Color.FromArgb(40, 128, 128, 128))
                    };
                    textBlock.Inlines.Add(codeRun);
                    continue;
                }

                // The check runs on the untrimmed line, so "> " must start in the first column; a
                // quoted line may still carry a heading or list marker after it.
                bool isQuote = line.StartsWith("> ");
                if (isQuote) line = line.Substring(2);

                // The flags are exclusive: "## x" does not start with "# " because its second
                // character is "#".
                bool isH1 = line.StartsWith("# ");
                bool isH2 = line.StartsWith("## ");
                bool isH3 = line.StartsWith("### ");

                if (isH1) line = line.Substring(2);
                else if (isH2) line = line.Substring(3);
                else if (isH3) line = line.Substring(4);

                // Example: "- item" becomes " • item", with the marker replaced.
                if (line.StartsWith("- ") || line.StartsWith("* "))
                {
                    line = " • " + line.Substring(2);
                }

                ParseInline(textBlock, line, isQuote, isH1, isH2, isH3);

                // Breaks go between lines, not after the last one, so a trailing newline in the
                // input gives one final break followed by an empty line.
                if (i < lines.Length - 1)
                    textBlock.Inlines.Add(new LineBreak());
            }
        }

        private static void ParseInline(TextBlock tb, string text, bool isQuote, bool isH1, bool isH2, bool isH3)
        {
            // Alternatives are tried left to right at each position, so the double markers ** and
            // __ win over single * and _; a link target may not contain ")".
            var pattern = @"(\*\*.+?\*\*)|(__.+?__)|(\*[^\*]+\*)|(_[^_]+_)|(~~.+?~~)|(`[^`]+`)|(\[.+?\]\([^)]+\))";
            var regex = new Regex(pattern);
            var matches = regex.Matches(text);

            int currentIndex = 0;

            // Matches come left to right without overlap, and the gap before each is added as
            // plain text; for example, "a **b** c" gives the runs "a ", bold "b" and " c".
            foreach (Match match in matches)
            {
                if (match.Index > currentIndex)
                {
                    AddRun(tb, text.Substring(currentIndex, match.Index - currentIndex), isQuote, isH1, isH2, isH3);
                }

                string matchValue = match.Value;

                // The prefix checks follow the pattern order: "**" must be tested before "*" and
                // "__" before "_", or double markers would be cut as single ones.
                if (matchValue.StartsWith("**"))
                {
                    // Strips two characters from each end, so "**bold**" gives "bold".
                    string content = matchValue.Substring(2, matchValue.Length - 4);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, bold: true);
                }
                else if (matchValue.StartsWith("__"))
                {
                    string content = matchValue.Substring(2, matchValue.Length - 4);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, underline: true);
                }
                else if (matchValue.StartsWith("*"))
                {
                    string content = matchValue.Substring(1, matchValue.Length - 2);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, italic: true);
                }
                else if (matchValue.StartsWith("_"))
                {
                    string content = matchValue.Substring(1, matchValue.Length - 2);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, italic: true);
                }
                else if (matchValue.StartsWith("~~"))
                {
                    string content = matchValue.Substring(2, matchValue.Length - 4);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, strike: true);
                }
                else if (matchValue.StartsWith("`"))
                {
                    string content = matchValue.Substring(1, matchValue.Length - 2);
                    AddRun(tb, content, isQuote, isH1, isH2, isH3, code: true);
                }
                else if (matchValue.StartsWith("["))
                {
                    // Matches again to get the link text in group 1 and the target in group 2.
                    var linkMatch = Regex.Match(matchValue, @"\[(.+?)\]\((.+?)\)");
                    if (linkMatch.Success && Uri.TryCreate(linkMatch.Groups[2].Value, UriKind.Absolute, out var linkUri))
                    {
                        // The hyperlink is styled on its own and does not take the line's heading
                        // or quote formatting.
                        var hyperlink = new Hyperlink(new Run(linkMatch.Groups[1].Value))
                        {
                            NavigateUri = linkUri,
                            TextDecorations = System.Windows.TextDecorations.Underline,
                            Foreground = new SolidColorBrush(Color.FromRgb(88, 101, 242))
                        };
                        // The handler opens the address through the shell and marks the event
                        // handled, because a Hyperlink in a plain TextBlock has no navigation host
                        // to follow it.
                        hyperlink.RequestNavigate += (s, e) =>
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
                            {
                                UseShellExecute = true
                            });
                            e.Handled = true;
                        };
                        tb.Inlines.Add(hyperlink);
                    }
                    else if (linkMatch.Success)
                    {
                        // A target that is no absolute address leaves the link's text as plain text
                        AddRun(tb, linkMatch.Groups[1].Value, isQuote, isH1, isH2, isH3);
                    }
                }

                // Moves past the match so the next gap, or the tail after the loop, starts right
                // after it.
                currentIndex = match.Index + match.Length;
            }

            if (currentIndex < text.Length)
            {
                AddRun(tb, text.Substring(currentIndex), isQuote, isH1, isH2, isH3);
            }
        }

        /// <summary>
        /// ParseInline passes at most one of the style flags per call, so the underline and
        /// strikethrough assignments never compete.
        /// </summary>
        private static void AddRun(TextBlock tb, string text, bool isQuote, bool isH1, bool isH2, bool isH3,
            bool bold = false, bool italic = false, bool underline = false, bool strike = false, bool code = false)
        {
            var run = new Run(text);

            if (bold || isH1 || isH2 || isH3) run.FontWeight = System.Windows.FontWeights.Bold;
            if (italic) run.FontStyle = System.Windows.FontStyles.Italic;
            if (underline) run.TextDecorations = System.Windows.TextDecorations.Underline;
            if (strike) run.TextDecorations = System.Windows.TextDecorations.Strikethrough;

            // Without a heading, the run keeps the TextBlock's own font size.
            if (isH1) run.FontSize = 22;
            else if (isH2) run.FontSize = 18;
            else if (isH3) run.FontSize = 15;

            if (code)
            {
                run.FontFamily = new FontFamily("Consolas");
                run.Background = new SolidColorBrush(Color.FromArgb(40, 128, 128, 128));
            }

            // Quote styling comes last, so on a quoted line it overrides the foreground and makes
            // every run italic.
            if (isQuote)
            {
                run.Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 150));
                run.FontStyle = System.Windows.FontStyles.Italic;
            }

            tb.Inlines.Add(run);
        }
    }
}
