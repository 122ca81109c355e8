/*
 * Splits Lua source text into tokens, returning one per call to Next, which is the only public
 * call that advances the scan. A single cursor, m_Offset, walks m_Content: Get consumes a
 * character, Peek looks ahead without moving, and Discard skips characters already inspected. Each
 * Read helper starts with the token's first character already consumed and leaves the cursor just
 * past the token. The payload of the latest token stays in shared fields until the next call
 * overwrites it: text for names and strings, a value for numerals. Errors are logged through
 * Unity's Debug and scanning continues.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal class LuaLexer
{
    private string m_Content;
    /// <summary>
    /// Index of the next character Get will return.
    /// </summary>
    private int m_Offset;
    private int m_Length;
    /// <summary>
    /// 1-based line counter, raised on each '\n' passed by NextInternal, comments and long strings.
    /// </summary>
    private int m_LineNo;
    private LuaToken m_LastToken;
    /// <summary>
    /// Text of the last name or string. ReadNumber also uses it as a buffer and then clears it, so
    /// it reads empty after a number.
    /// </summary>
    private StringBuilder m_LastString;
    private double m_LastNumber;
    /// <summary>
    /// Keyword spellings mapped to their tokens; the lookup is case-sensitive, so "End" stays a
    /// TK_NAME.
    /// </summary>
    private static Dictionary<string, LuaToken> s_ReservedKeywords = new Dictionary<string, LuaToken>
    {
        { "and", LuaToken.TK_AND },
        { "break", LuaToken.TK_BREAK },
        { "do", LuaToken.TK_DO },
        { "else", LuaToken.TK_ELSE },
        { "elseif", LuaToken.TK_ELSEIF },
        { "end", LuaToken.TK_END },
        { "false", LuaToken.TK_FALSE },
        { "for", LuaToken.TK_FOR },
        { "function", LuaToken.TK_FUNCTION },
        { "if", LuaToken.TK_IF },
        { "in", LuaToken.TK_IN },
        { "local", LuaToken.TK_LOCAL },
        { "nil", LuaToken.TK_NIL },
        { "not", LuaToken.TK_NOT },
        { "or", LuaToken.TK_OR },
        { "repeat", LuaToken.TK_REPEAT },
        { "return", LuaToken.TK_RETURN },
        { "then", LuaToken.TK_THEN },
        { "true", LuaToken.TK_TRUE },
        { "until", LuaToken.TK_UNTIL },
        { "while", LuaToken.TK_WHILE },
    };

    public LuaLexer(string content)
    {
        m_Content = content;
        m_Offset = 0;
        m_Length = content.Length;
        m_LineNo = 1;
        m_LastToken = LuaToken.TK_EOF;
        m_LastString = new StringBuilder();
        m_LastNumber = 0.0;
    }

    public int GetCurrentLine()
    {
        return m_LineNo;
    }

    /// <summary>
    /// Meaningful after TK_NAME or TK_STRING; after symbol tokens it still holds text from an
    /// earlier token.
    /// </summary>
    public string GetLastString()
    {
        return m_LastString.ToString();
    }

    public double GetLastNumber()
    {
        return m_LastNumber;
    }

    public LuaToken GetLastToken()
    {
        return m_LastToken;
    }

    /// <summary>
    /// Scans and records the next token; once the content is used up it returns TK_EOF, and it
    /// keeps doing so on later calls.
    /// </summary>
    public LuaToken Next()
    {
        m_LastToken = NextInternal();
        return m_LastToken;
    }

    /// <summary>
    /// Loops over characters, skipping line breaks, comments and any character no case recognises
    /// (spaces and tabs, for instance), until one starts a token.
    /// </summary>
    private LuaToken NextInternal()
    {
        char ch;
        while (Get(out ch))
        {
            switch (ch)
            {
                case '\n':
                    ++m_LineNo;
                    break;

                case '\r':
                    break;

                // Reserved Symbols
                case '+':
                    return LuaToken.TK_ADD;

                // "--" starts a comment; a '-' followed by any other character is scanned as the
                // sign of a numeral, so "-5" yields TK_NUMBER with value -5.
                case '-':
                    if (Peek(out ch) && ch != '-')
                    {
                        return ReadNumber();
                    }
                    ReadComment();
                    break;

                case '*':
                    return LuaToken.TK_MUL;

                case '/':
                    return LuaToken.TK_DIV;

                case '%':
                    return LuaToken.TK_MOD;

                case '^':
                    return LuaToken.TK_POW;

                case '#':
                    return LuaToken.TK_POUND;

                case '(':
                    return LuaToken.TK_BRACKET_LEFT;

                case ')':
                    return LuaToken.TK_BRACKET_RIGHT;

                case '{':
                    return LuaToken.TK_BRACE_OPEN;

                case '}':
                    return LuaToken.TK_BRACE_CLOSE;

                // "[[" or "[=" opens a long string; a '[' followed by anything else is an index
                // bracket.
                case '[':
                    if (Peek(out ch))
                    {
                        if (ch == '=' || ch == '[')
                        {
                            return ReadLongString();
                        }
                    }
                    return LuaToken.TK_SQUARE_BRACKET_LEFT;

                case ']':
                    return LuaToken.TK_SQUARE_BRACKET_RIGHT;

                case ';':
                    return LuaToken.TK_SEMICOLON;

                case ':':
                    return LuaToken.TK_COLON;

                case ',':
                    return LuaToken.TK_COMMA;

                // Two-character operators consume their second character only when it matches, so
                // "==" is one TK_EQ and "=x" is TK_ASSIGN followed by x.
                case '=':
                    if (Peek(out ch) && ch == '=')
                    {
                        Discard(1);
                        return LuaToken.TK_EQ;
                    }
                    return LuaToken.TK_ASSIGN;

                case '<':
                    if (Peek(out ch) && ch == '=')
                    {
                        Discard(1);
                        return LuaToken.TK_LE;
                    }
                    return LuaToken.TK_LT;

                case '>':
                    if (Peek(out ch) && ch == '=')
                    {
                        Discard(1);
                        return LuaToken.TK_GE;
                    }
                    return LuaToken.TK_GT;

                // '~' yields TK_NE whether or not a '=' follows; the '=' is consumed when present.
                case '~':
                    if (Peek(out ch) && ch == '=')
                    {
                        Discard(1);
                    }
                    return LuaToken.TK_NE;

                case '"':
                case '\'':
                    return ReadString();

                // Three dots give TK_DOTS, two give TK_CONCAT, a dot before a digit begins a
                // numeral such as ".5", and any other dot is TK_DOT.
                case '.':
                    if (Peek(out ch))
                    {
                        if (ch == '.')
                        {
                            Discard(1);
                            if (Peek(out ch) && ch == '.')
                            {
                                Discard(1);
                                return LuaToken.TK_DOTS;
                            }
                            return LuaToken.TK_CONCAT;
                        }
                        else if (Char.IsDigit(ch))
                        {
                            return ReadNumber();
                        }
                    }
                    return LuaToken.TK_DOT;

                default:
                    // Numerals and names begin with the character just consumed, which the Read
                    // helpers fetch back from m_Offset - 1.
                    if (Char.IsDigit(ch))
                    {
                        return ReadNumber();
                    }

                    if (Char.IsLetter(ch) || ch == '_')
                    {
                        return ReadName();
                    }
                    break;
            }
        }
        return LuaToken.TK_EOF;
    }

    /// <summary>
    /// Returns the character at the cursor and advances. At either end it returns false with a
    /// placeholder character and does not move.
    /// </summary>
    private bool Get(out char ch)
    {
        if (m_Offset < 0 || m_Offset >= m_Length)
        {
            ch = '0';
            return false;
        }
        ch = m_Content[m_Offset++];
        return true;
    }

    /// <summary>
    /// Reads the character position places past the cursor without consuming it; position 0 is the
    /// one Get would return next.
    /// </summary>
    private bool Peek(out char ch, int position = 0)
    {
        int ch_loc = m_Offset + position;
        if (ch_loc < 0 || ch_loc >= m_Length)
        {
            ch = '0';
            return false;
        }
        ch = m_Content[ch_loc];
        return true;
    }

    private void Discard(int n)
    {
        m_Offset += n;
    }

    private void ReadComment()
    {
        char ch = '0';

        // Entered with the first '-' already consumed; this skips the second. As with long
        // strings, "[[" or "[=" opens a block comment and a single '[' is line comment text.
        Discard(1);
        char next;
        // Block form is "--[[" or "--[=". Level counts the '=' signs, and the loop that counts
        // them also consumes the second '['; for example "--[==[" gives level 2.
        if (Peek(out ch) && ch == '[' && Peek(out next, 1) && (next == '[' || next == '='))
        {
            Discard(1);
            int level = 0;
            while (Get(out ch) && ch == '=')
            {
                ++level;
            }

            while (Get(out ch))
            {
                if (ch == '\n')
                {
                    ++m_LineNo;
                }

                // A close needs ']', exactly level '=' signs, ']' and then "--". The first ']' is
                // already consumed, so Discard(size + 3) skips the '=' signs, the second ']' and
                // both dashes.
                if (ch == ']')
                {
                    int size = 0;
                    for (size = 0; size < level && Peek(out ch, size) && ch == '='; ++size)
                    {
                    }

                    if (size == level && Peek(out ch, size) && ch == ']' && Peek(out ch, size + 1) && ch == '-' && Peek(out ch, size + 2) && ch == '-')
                    {
                        Discard(size + 3);
                        return;
                    }
                }
            }
            // Without a close, the cursor is left at the end of the content, so the next call
            // returns TK_EOF.
            Debug.LogErrorFormat("Unfinished block comment in line {0}", m_LineNo);
            return;
        }

        // Line comment: skips through the next '\n', counting it, or to the end of the content.
        while (Get(out ch))
        {
            if (ch == '\n')
            {
                ++m_LineNo;
                return;
            }
        }
    }

    /// <summary>
    /// Collects letters, digits and underscores, starting from the consumed first character.
    /// Peek(out ch, size++) looks one further on each pass, so size ends one past the number of
    /// remaining characters and Discard(size - 1) consumes exactly those. Example: for "ab " with
    /// the cursor on 'b', size ends at 2 and one character is discarded.
    /// </summary>
    private LuaToken ReadName()
    {
        char ch = m_Content[m_Offset - 1];
         
        m_LastString.Length = 0;
        int size = 0;
        do
        {
            m_LastString.Append(ch);
        }
        while (Peek(out ch, size++) && (Char.IsLetterOrDigit(ch) || ch == '_'));
        Discard(size - 1);

        LuaToken token;
        if (s_ReservedKeywords.TryGetValue(m_LastString.ToString(), out token))
        {
            return token;
        }
        return LuaToken.TK_NAME;
    }

    /// <summary>
    /// The closing quote must match the opening one, so in 'a"b' the double quote is kept as text.
    /// A raw line break is logged but still appended, and the scan goes on.
    /// </summary>
    private LuaToken ReadString()
    {
        char ch = '0';
        char quote = m_Content[m_Offset - 1];
        m_LastString.Length = 0;
        while (Get(out ch))
        {
            if (ch == quote)
            {
                return LuaToken.TK_STRING;
            }

            switch (ch)
            {
                case '\n':
                case '\r':
                    Debug.LogErrorFormat("Unfinished string, got unexpected char '{0}' in line {1}", ch, m_LineNo);
                    break;

                case '\\':
                    // After a backslash the letters a, b, f, n, r, t and v map to control
                    // characters; any other character, such as a quote or a backslash, is kept as
                    // itself.
                    Get(out ch);
                    switch (ch)
                    {
                        case 'a':
                            ch = '\a';
                            break;

                        case 'b':
                            ch = '\b';
                            break;

                        case 'f':
                            ch = '\f';
                            break;

                        case 'n':
                            ch = '\n';
                            break;

                        case 'r':
                            ch = '\r';
                            break;

                        case 't':
                            ch = '\t';
                            break;

                        case 'v':
                            ch = '\v';
                            break;
                    }

                    // Decimal escapes take up to three digits in all: "\65" gives char code 65,
                    // while "\1234" gives code 123 followed by a literal '4'.
                    if (Char.IsDigit(ch))
                    {
                        int value = ch - '0';
                        char next;
                        for (int i = 0; i < 2 && Peek(out next) && Char.IsDigit(next); ++i)
                        {
                            Discard(1);
                            value = value * 10 + (next - '0');
                        }
                        ch = (char)value;
                    }
                    break;
            }

            m_LastString.Append(ch);
        }
        // An unterminated string still returns TK_STRING, carrying the text collected so far.
        Debug.LogErrorFormat("Unfinished string in line {0}", m_LineNo);
        return LuaToken.TK_STRING;
    }

    /// <summary>
    /// Entered after '[' with the cursor on '=' or '['. Counting the '=' signs also consumes the
    /// second '['. Example: "[==[abc]==]" gives level 2 and the text "abc".
    /// </summary>
    private LuaToken ReadLongString()
    {
        char ch = '0';
        int level = 0;
        while (Get(out ch) && ch == '=')
        {
            ++level;
        }

        m_LastString.Length = 0;
        while (Get(out ch))
        {
            if (ch == '\n')
            {
                ++m_LineNo;
            }

            if (ch == ']')
            {
                int size = 0;
                char next;
                for (size = 0; size < level && Peek(out next, size) && next == '='; ++size)
                {
                }

                // The first ']' was consumed by Get, so Discard(size + 1) skips the '=' signs and
                // the second ']'.
                if (size == level && Peek(out next, size) && next == ']')
                {
                    Discard(size + 1);
                    return LuaToken.TK_STRING;
                }
            }

            m_LastString.Append(ch);
        }
        // Unlike ReadString, an unterminated long string returns TK_EOF.
        Debug.LogErrorFormat("Unfinished long string in line {0}", m_LineNo);
        return LuaToken.TK_EOF;
    }

    /// <summary>
    /// Greedily collects characters that may belong to a numeral (digits, a to f, A to F, '.', '+',
    /// '-', x, X), starting from the consumed first character, which may be a '-' sign or a leading
    /// '.'. The first other character ends it, and the cursor advances by the same size counting as
    /// in ReadName.
    /// </summary>
    private LuaToken ReadNumber()
    {
        char ch = m_Content[m_Offset - 1];
        bool isInteger = true;
        bool isHex = false;
        m_LastString.Length = 0;
        int size = 0;
        do
        {
            if ((ch < '0' || ch > '9') &&
                (ch < 'a' || ch > 'f') &&
                (ch < 'A' || ch > 'F') &&
                ch != '.' &&
                ch != '+' &&
                ch != '-' &&
                ch != 'x' &&
                ch != 'X')
            {
                break;
            }

            if (ch == 'x' || ch == 'X')
            {
                isHex = true;
            }
            // In hex, e and E are digits rather than an exponent.
            if (isInteger && (ch == '.' || (!isHex && (ch == 'e' || ch == 'E'))))
            {
                isInteger = false;
            }
            m_LastString.Append(ch);
        }
        while (Peek(out ch, size++));
        Discard(size - 1);

        string numberString = m_LastString.ToString();
        try
        {
            // A '.', or an 'e' or 'E' outside hex, makes a double parsed with the invariant
            // culture, so "1.5e3" gives 1500 in any locale. Otherwise the text is read as a long:
            // "0x1F" gives 31 and "-5" gives -5.
            if (isInteger)
            {
                if (numberString.StartsWith("0x") || numberString.StartsWith("0X"))
                {
                    // Hex needs a "0x" or "0X" prefix; values outside the long range throw and are
                    // caught below.
                    m_LastNumber = long.Parse(numberString.Substring(2), System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    m_LastNumber = long.Parse(numberString);
                }
            }
            else
            {
                m_LastNumber = double.Parse(numberString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        catch
        {
            // A malformed numeral only logs an error; the token is still TK_NUMBER and
            // m_LastNumber keeps its previous value.
            Debug.LogErrorFormat("Invalid number format in line {0}, buf=\"{1}\"", m_LineNo, m_LastString);
        }
        // Cleared so that GetLastString returns an empty string after a number.
        m_LastString.Length = 0;
        return LuaToken.TK_NUMBER;
    }
}
