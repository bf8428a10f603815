/*
 * Splits text into lines that fit a pixel width, using a FontObject's measurements, and then
 * measures or draws the result. Every public wrapping routine runs the same loop: skip leading
 * whitespace, ask CalculateWordWrapping how many characters fit on the next line, then step past
 * those characters plus any newline that ended the line. CalculateNumberOfLines adds up the
 * height, GenerateWordWrappedArray records each line's offset and length, and
 * DrawWordWrappedString draws lines aligned left, center or right until the bounds run out.
 * Newline detection also accepts one extra character set through AddLineBreak.
 */
using System;

using Noodles.Rendering;

using Noodles.Collections;

namespace Noodles.Font
{
    public static class WordWrapping
    {
        /// <summary>
        /// Stores a single extra line-break character; each call replaces the one before.
        /// </summary>
        public static void AddLineBreak(char ch)
        {
            m_lineBreak = ch;
        }

        /// <summary>
        /// Newlines are not counted as whitespace, so SkipWhiteSpace stops at them, and an empty
        /// line between two newlines still yields its own zero-length line.
        /// </summary>
        public static bool IsNewLine(char ch)
        {
            switch (ch)
            {
                case '\n':
                case '\r':
                case '\u0085':
                case '\u2028':
                case '\u2029':
                    {
                        return true;
                    }
                default:
                    {
                        if (ch == m_lineBreak)
                            return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Adds three more separators to the IsSpace set. Only the skip over leading whitespace
        /// uses this wider set, while break points use IsSpace.
        /// </summary>
        public static bool IsWhiteSpace(char ch)
        {
            if ((IsSpace(ch)) ||
                (ch == '\u1680') ||             // ogham space mark    
                (ch == '\u180E') ||             // mongolian vowel separator    
                (ch == '\u205F'))               // medium mathematical space
            {
                return true;
            }
            return false;
        }

        public static bool IsSpace(char ch)
        {
            switch (ch)
            {
                case ' ':
                case '\u00A0':                  // no-break space
                case '\u2000':                  // en quad
                case '\u2001':                  // em quad
                case '\u2002':                  // en space
                case '\u2003':                  // em space
                case '\u2004':                  // three-per-em space
                case '\u2005':                  // four-per-em space
                case '\u2006':                  // six-per-em space
                case '\u2007':                  // figure space
                case '\u2008':                  // punctuation space
                case '\u2009':                  // thin space
                case '\u200A':                  // hair space
                case '\u202F':                  // narrow no-break space
                case '\u3000':                  // ideographic space
                {
                    return true;
                }

                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns how many characters from startIndex fit in width. When a word overflows, it
        /// breaks after the last space. A line with no space splits mid-word, and a first character
        /// wider than the line still takes the line alone, so every line moves on. endSkip is 1
        /// only when a newline ended the line, so callers step over it.
        /// </summary>
        private static int CalculateWordWrapping(FontObject font, string text, int startIndex, int length, float width, out int endSkip)
        {
            bool lineWrapFound = false;
            int charIndex = 0;
            int writtenChars = 0;
            int lastSpace = 0;
            float charWidth = 0.0f;
            bool newLine = false;

            endSkip = 0;
            while (!lineWrapFound && (charIndex < length))
            {
                // Measures the whole prefix from startIndex instead of adding up single-character
                // widths, so the spacing between characters counts toward the width test.
                charWidth = font.GetStringWidth(text, startIndex, charIndex + 1);
                newLine = IsNewLine(text[startIndex + charIndex]);
                if (newLine || (charWidth > width))
                {
                    lineWrapFound = true;
                    if (newLine)
                    {
                        // The newline itself is left out of the line and reported through endSkip.
                        writtenChars = charIndex;
                        endSkip = 1;
                    }
                    else if (lastSpace != 0)
                    {
                        // lastSpace is one past the last space, so the line keeps that space: in
                        // "ab cd" with room for only "ab c", the line is "ab " and the next line
                        // starts at "cd".
                        writtenChars = lastSpace;
                    }
                    else if (charIndex == 0)
                    {
                        // For a longer word with no space, writtenChars already holds the count
                        // that fit, so only a too-wide first character needs this case.
                        writtenChars = 1;
                    }
                }
                else
                {
                    if (IsSpace(text[startIndex + charIndex]))
                    {
                        lastSpace = charIndex + 1;
                    }
                    writtenChars = charIndex + 1;
                    charIndex++;
                }
            }
            return writtenChars;
        }

        public static int CalculateTextWordWrap(FontObject font, string text, int startIndex, int length, float width)
        {
            int endSkip;
            return CalculateWordWrapping(font, text, startIndex, length, width, out endSkip);
        }

        /// <summary>
        /// Returns the summed line height, not a count: three lines in a 20-pixel font give 60.
        /// </summary>
        public static float CalculateNumberOfLines(FontObject font, string text, int startIndex, int length, float wrapWidth)
        {
            int writeStartIndex = startIndex;
            int charsToSkip = 0;
            float numLines = 0.0f;
            int charsWritten;
            int endSkip;

            while (length > 0)
            {
                charsToSkip = SkipWhiteSpace(text, writeStartIndex, length);
                writeStartIndex += charsToSkip;
                length -= charsToSkip;

                charsWritten = CalculateWordWrapping(font, text, writeStartIndex, length, wrapWidth, out endSkip);

                // Stepping past endSkip matters because SkipWhiteSpace does not skip newlines;
                // without it, the loop would find the same newline forever.
                writeStartIndex += charsWritten + endSkip;
                length -= charsWritten + endSkip;

                numLines += font.GetHeight();
            }
            return numLines;
        }

        public static Vector2 CalculateStringSize(FontObject font, string text)
        {
            return CalculateStringSize(font, text, 0, text.Length);
        }

        /// <summary>
        /// Breaks only at newlines, never at a width. Height is one line plus one per newline, and
        /// width is that of the widest line, so "ab\ncd" is two lines tall.
        /// </summary>
        public static Vector2 CalculateStringSize(FontObject font, string text, int startIndex, int length)
        {
            int i = startIndex;
            int lineStart = startIndex;
            float cw = 0.0f;
            float w = 0.0f;
            float h = font.GetHeight();
            for (; i < startIndex + length; i++)
            {
                if (IsNewLine(text[i]))
                {
                    h += font.GetHeight();
                    if (w < cw)
                    {
                        w = cw;
                    }
                    lineStart = i + 1;
                    cw = 0.0f;
                }
                else
                {
                    // cw is the width of the current line so far, measured from lineStart.
                    cw = font.GetStringWidth(text, lineStart, i - lineStart + 1);
                }
            }
            if (w < cw)
            {
                w = cw;
            }
            // When no line had any width, as in an empty range or one made only of newlines, the
            // whole range is measured once instead.
            if (w == 0.0f)
            {
                w = font.GetStringWidth(text, startIndex, length);
            }
            return new Vector2(w, h);

        }

        /// <summary>
        /// Width is that of the widest precomputed line and height is one font height per entry, so
        /// an empty array gives (0, 0).
        /// </summary>
        public static Vector2 CalculateStringSize(FontObject font, string text, WordWrappingLine[] wrapping)
        {
            float width = 0.0f;
            float height = 0.0f;
            for (int i = 0; i < wrapping.Length; i++)
            {
                width = Math.Max(width, font.GetStringWidth(text, wrapping[i].Offset, wrapping[i].Length));
                height += font.GetHeight();
            }
            return new Vector2(width, height);

        }

        /// <summary>
        /// Offsets point past each line's leading whitespace, and lengths leave out the newline
        /// that ended the line, so each entry can go straight to GetStringWidth or DrawString.
        /// </summary>
        public static WordWrappingLine[] GenerateWordWrappedArray(FontObject font, string text, int start, int length, float wrapWidth)
        {
            List<WordWrappingLine> lines = new List<WordWrappingLine>();
            int writeStartIndex = start;
            int charsToSkip = 0;
            while (length > 0)
            {
                WordWrappingLine wrapLine = new WordWrappingLine();
                charsToSkip = SkipWhiteSpace(text, writeStartIndex, length);
                writeStartIndex += charsToSkip;
                length -= charsToSkip;
                int wordsSkip;
                int len = CalculateWordWrapping(font, text, writeStartIndex, length, wrapWidth, out wordsSkip);
                wrapLine.Offset = writeStartIndex;
                wrapLine.Length = len;
                lines.Add(wrapLine);
                writeStartIndex += len + wordsSkip;
                length -= len + wordsSkip;
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Draws lines until the next one would not fit inside bounds, then returns the characters
        /// left undrawn (0 when all fit).
        /// </summary>
        public static int DrawWordWrappedString(Graphics graphics, FontObject font, string text, int startIndex, int length, Rectangle bounds, Color color, JustificationType justification)
        {
            float diff;
            int writeStartIndex = startIndex;
            int charCount = 0;
            float x = bounds.X;
            float y = bounds.Y;
            bool stop = false;
            while (!stop && (length > 0))
            {
                // A line is drawn only if its full font height fits above the bottom of bounds.
                if (y + font.GetHeight() <= (bounds.Y + bounds.Height))
                {
                    charCount = SkipWhiteSpace(text, writeStartIndex, length);
                    writeStartIndex += charCount;
                    length -= charCount;
                    int wordsSkip;
                    charCount = CalculateWordWrapping(font, text, writeStartIndex, length, bounds.Width, out wordsSkip);
                    // A zero-length line from a newline draws nothing but still moves y down one
                    // line.
                    if (charCount != 0)
                    {
                        switch (justification)
                        {
                            case JustificationType.Left:
                                {
                                    x = bounds.X;
                                }
                                break;
                            case JustificationType.Center:
                                {
                                    diff = bounds.Width - font.GetStringWidth(text, writeStartIndex, charCount);
                                    // Half the spare width goes on each side, so text 60 wide in a
                                    // box 100 wide starts at X + 20.
                                    x = bounds.X + (diff / 2);
                                }
                                break;
                            case JustificationType.Right:
                                {
                                    x = bounds.X + bounds.Width - font.GetStringWidth(text, writeStartIndex, charCount);
                                }
                                break;
                        }
                        graphics.DrawString(font, text, writeStartIndex, charCount, x, y, color, 0, 0);
                    }
                    writeStartIndex += charCount + wordsSkip;
                    length -= charCount + wordsSkip;
                    y += font.GetHeight();
                }
                else
                {
                    stop = true;
                }
            }
            // length is what remained when a line no longer fit, and it includes that line's
            // leading whitespace.
            return length;
        }

        /// <summary>
        /// Returns how many leading characters, up to length, pass IsWhiteSpace.
        /// </summary>
        private static int SkipWhiteSpace(string text, int startIndex, int length)
        {
            int i = 0;
            for (; i < length; i++)
            {
                if (!IsWhiteSpace(text[startIndex + i]))
                    break;
            }
            return i;
        }

        private static char m_lineBreak;
    }
}
