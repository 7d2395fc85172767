using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;

/// <summary>
/// In-place, flicker-free SQL syntax color painter.
///
/// The text is never reset or reloaded; only colors and fonts are re-applied, so caret,
/// selection and scroll position are preserved. Matches inside [bracketed] identifiers
/// are skipped by the keyword, function, operator and system-object rules.
/// </summary>
public static class SqlSyntaxHighlighter
{
    /// <summary>
    /// AdjustSize is added to the match length before painting, so a negative value trims the end
    /// of the match.
    /// </summary>
    private sealed class Rule
    {
        public Regex Pattern;
        public Color Color;
        public int AdjustSize;
    }

    private static Rule[] _rules;
    /// <summary>
    /// One flag shared by every box, so a call made while any Apply is running returns without
    /// painting.
    /// </summary>
    private static bool _busy;

    /// <summary>
    /// Rules are built on first use and then reused for every box.
    /// </summary>
    private static Rule[] Rules =>
        _rules ?? (_rules = BuildRules());

    private static Rule NewRule(
        string pattern,
        Color color,
        RegexOptions options = RegexOptions.IgnoreCase,
        int adjustSize = 0)
    {
        return new Rule
        {
            Pattern = new Regex(pattern, options),
            Color = color,
            AdjustSize = adjustSize
        };
    }

    private static Rule[] BuildRules()
    {
        var list = new List<Rule>();

        // 1) SQL metacharacters, escaped for use inside a character class.
        list.Add(NewRule(
            "[" + string.Join("", DSKeyword.SqlMetacharacters.Select(Regex.Escape)) + "]",
            Color.Gray));

        // 2) Keywords starting with $, & or ? cannot use a \b word boundary,
        //    so they get their own rule.
        var symbolPrefixBreakpointKeywords = DSKeyword.ResrvSqlKeyWord.Where(k => k.StartsWith("$") || k.StartsWith("&") || k.StartsWith("?")).ToList();
        // Except also drops duplicate keywords.
        var normalKeywords = DSKeyword.ResrvSqlKeyWord.Except(symbolPrefixBreakpointKeywords).ToList();

        // Keywords
        if (normalKeywords.Count > 0)
            list.Add(NewRule(
                @"\b(?<!\[[^\]]*)(" + string.Join("|", normalKeywords) + @")(?=\s|[\[]|\(|$)(?![^\[]*\])",
                Color.Blue));

        // Symbol-prefixed keywords, preceded by start, whitespace or punctuation
        if (symbolPrefixBreakpointKeywords.Count > 0)
            list.Add(NewRule(
                @"(?<=^|[\s\(\)\[\],;])(" + string.Join("|", symbolPrefixBreakpointKeywords.Select(Regex.Escape)) + @")(?=\s|[\[]|\(|$)(?![^\[]*\])",
                Color.Blue));

        // Functions
        list.Add(NewRule(
            @"\b(?<!\[[^\]]*)(" + string.Join("|", DSKeyword.ResrvSqlFunction) + @")(?=\s|[\[]|\(|$)(?![^\[]*\])",
            Color.Magenta));

        // Operators
        list.Add(NewRule(
            @"\b(?<!\[[^\]]*)(" + string.Join("|", DSKeyword.ResrvSqlOperator.Select(Regex.Escape)) + @")(?=\s|[\[]|\(|$)(?![^\[]*\])",
            Color.Gray));

        // Text 'Abc' / N'Abc'
        list.Add(NewRule(@"(?<!\[\s*)N?'(.*?)(?<!\s\]')'(?!\s*\])", Color.Red));

        // System objects
        list.Add(NewRule(
            @"\b(?<!\[[^\]]*)(" + string.Join("|", DSKeyword.SystemObjectKeyWord) + @")(?=\s|[\[]|\(|$)(?![^\[]*\])",
            Color.YellowGreen));

        // comment
        list.Add(NewRule(@"--.*$", Color.Green, RegexOptions.Multiline));
        // Singleline lets a block comment span lines; comment rules run after the keyword rules,
        // so keywords inside comments end up green.
        list.Add(NewRule(@"/\*.*?\*/", Color.Green, RegexOptions.Singleline));

        // Suspicious punctuation
        list.Add(NewRule(@"\,\s*\bFROM\b", Color.Red, adjustSize: -4));
        // Doubled dots and runs of two or more commas are flagged only outside brackets.
        list.Add(NewRule(@"(?<!\[[^\]]*)\.\.\s*(?![^\[]*\])", Color.Red));
        list.Add(NewRule(@"(?<!\[[^\]]*)\,\,+\s*(?![^\[]*\])", Color.Red));
        // Adjacent bracketed names with nothing between them.
        list.Add(NewRule(@"\]\s*\[", Color.Red));

        return list.ToArray();
    }

    public static void Apply(RichTextBox box)
    {
        if (box == null || box.IsDisposed || _busy)
            return;

        _busy = true;
        try
        {
            // Text is read once; every match index refers to this snapshot, and the body never
            // edits the text.
            var text = box.Text;

            // One batched, non-flickering redraw:
            RichTextBoxHelper.Update(box, () =>
            {
                // 2a) One neutral base style (black, regular), so a previous render color never
                //     bleeds into edited regions; later rules only override color.
                box.SelectAll();
                box.SelectionColor = Color.Black;
                box.SelectionFont = new Font(box.Font, FontStyle.Regular);

                // 2b) Keyword/function/string colors
                foreach (var rule in Rules)
                    Paint(box, text, rule);

                // 2c) Syntax error zones in red, bold and underlined.
                MarkSyntaxErrors(box, text);
            });
        }
        catch
        {
            // Never let formatting break the editor; text is already intact.
        }
        finally
        {
            _busy = false;
        }
    }

    private static void Paint(RichTextBox box, string text, Rule rule)
    {
        foreach (Match match in rule.Pattern.Matches(text))
        {
            int start = match.Index;
            // The ", FROM" rule uses -4, so ", FROM" (6 characters) paints only ", " (2
            // characters).
            int length = match.Length + rule.AdjustSize;
            if (length <= 0 || start < 0 || start + length > text.Length)
                continue;

            box.Select(start, length);
            box.SelectionColor = rule.Color;
        }
    }

    private static void MarkSyntaxErrors(RichTextBox box, string text)
    {
        // The parser gets comment-masked text, but its positions are used against the unmasked
        // text, so they must line up.
        var errors = DSCMapping.ParseSQLServerSyntax(DSCMapping.MaskSqlComments(text));
        if (errors == null || errors.Count == 0)
            return;

        foreach (var error in errors)
        {
            // Item3 is used as an end offset, not a length: Item2 5 and Item3 12 select 7
            // characters.
            int tagPosition = error.Item2, length = error.Item3;
            if (tagPosition < 0 || length <= tagPosition || length > text.Length)
                continue;

            box.Select(tagPosition, length - tagPosition);
            box.SelectionColor = Color.Red;
            // SelectionFont is null when the range mixes fonts, so the box font is the fallback.
            var oldFont = box.SelectionFont ?? box.Font;
            box.SelectionFont = new Font(oldFont, FontStyle.Bold | FontStyle.Underline);
        }
    }
}
