/*
 * Static helpers for an XNA Framework game: filling grids, parsing delimited strings, wrapping and
 * truncating text measured with a SpriteFont, shuffling and random picking, enum lookups, swaps,
 * and a seeded pseudo-random number. Most methods stand alone, but a few work in chains. Piece
 * relies on DelimPos to find delimiter positions, and WrapText hands words wider than a line to
 * SplitWrapSingleWord. The QuickPick overloads all draw from the shared static Seeder, while the
 * Pick overloads use whatever Random the caller passes in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GameLib
{
    public static class util
    {
        // GENERICS

        public static void FillGrid<A>(ref A[,] arr, int height, int width, A def)
        {
            // The first index runs to width and the second to height, so arr must be at least
            // [width, height] in size.
            for (int x = 0; x < width; x ++)
            {
                for (int y = 0; y < height; y ++)
                {
                    arr[x, y] = def;
                }
            }
        }

        public static void FillGrid<A>(A[,] arr, A def)
        {
            // The array's own dimensions bound the loops, so every cell is overwritten whatever
            // the array's size.
            for (int x = 0; x < arr.GetLength(0); x++)
            {
                for (int y = 0; y < arr.GetLength(1); y++)
                {
                    arr[x, y] = def;
                }
            }
        }

        public static string[] Split(string str, string delim)
        {
            // An empty input gives an empty array, where string.Split would give one empty
            // element.
            if (str == "")
            {
                return new string[0];
            }

            return str.Split(new string[] { delim }, System.StringSplitOptions.None);
        }

        public static string Join(IEnumerable<string> pieces, string delim)
        {
            return string.Join(delim, pieces);
        }

        public static string AppendPiece(string start, string splitter, string append)
        {
            // Skips the splitter when start is empty, so building a list from "" never gives a
            // leading separator.
            if (start == "")
            {
                return append;
            }

            return start + splitter + append;
        }

        public static string RepeatString(string str, int count, string delimiter = "")
        {
            var result = str;
            // A count of 0 or 1 runs the loop zero times and still returns one copy. For example,
            // ("ab", 3, ",") gives "ab,ab,ab".
            for (int x = 0; x < count - 1; x++)
            {
                result += delimiter + str;
            }
            return result;
        }

        public static string BoundedSubstr(string str, int start, int length)
        {
            // A negative start shortens the length by the overhang: ("hello", -2, 4) becomes start
            // 0, length 2, giving "he".
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            // Clips the length to the string's end: ("hello", 3, 10) gives "lo". A start past the
            // end gives a negative length, which returns "".
            if (start + length > str.Length)
            {
                length = str.Length - start;
            }
            if (length <= 0)
            {
                return "";
            }
            return str.Substring(start, length);
        }

        public static string AppendLine(this string start, string append)
        {
            return AppendPiece(start, "\n", append);
        }

        public static string Piece(string str, string delim, int pc, int pcTo = -1)
        {
            if (pcTo < 0)
            {
                pcTo = pc;
            }

            // Pieces are numbered from 1. DelimPos with pc - 1 returns -1 for the first piece, so
            // start + 1 is index 0.
            int start = DelimPos(str, delim, pc - 1);
            // Continues counting from the delimiter already found, up to delimiter pcTo. For
            // ("a,b,c", ",", 2), start is 1 and end is 3, giving "b". For (…, 1, 2), start is -1
            // and end is 3, giving "a,b".
            int end = DelimPos(str, delim, pcTo, start, pc - 1);
            // When there are fewer pieces than pc, both positions equal str.Length, so the result
            // is "". For example, piece 4 of "a,b,c".
            if (start == end)
            {
                return "";
            }
            return str.Substring(start + 1, end - start - 1);
        }

        public static string NextPiece(string str, string delim, ref int start)
        {
            // Math.Min keeps the search index within the string, where IndexOf accepts it. The
            // search begins one character past start.
            var end = str.IndexOf(delim, Math.Min(start + 1, str.Length));
            if (end < 0)
            {
                end = str.Length;
            }
            var result = str.Substring(start, end - start);
            // Moves past the delimiter. After the last piece, start is str.Length + 1, and the
            // caller must stop there because the next Substring would get a negative length.
            start = end + 1;
            return result;
        }

        private static int DelimPos(string str, string delim, int pc, int start = -1, int startPc = 0)
        {
            // Each pass finds the next delimiter and counts it. The start < str.Length guard keeps
            // start + 1 a valid IndexOf index, and running out of delimiters yields str.Length.
            while (startPc < pc && start < str.Length)
            {
                start = str.IndexOf(delim, start + 1);
                if (start < 0)
                {
                    return str.Length;
                }
                startPc ++;
            }
            return start;
        }

        public static void Shuffle<A>(A[] list, Random seed = null)
        {
            if (seed == null)
            {
                seed = new System.Random();
            }
            // Each position in turn is swapped with a random position anywhere in the array,
            // possibly itself.
            for (int i = 0; i < list.Length; i++)
            {
                var value = list[i];
                var swapWith = seed.Next(list.Length);
                list[i] = list[swapWith];
                list[swapWith] = value;
            }
        }
        public static void Shuffle<A>(List<A> list, Random seed = null)
        {
            if (seed == null)
            {
                seed = new System.Random();
            }
            for (int i = 0; i < list.Count; i++)
            {
                var value = list[i];
                var swapWith = seed.Next(list.Count);
                list[i] = list[swapWith];
                list[swapWith] = value;
            }
        }

        // GAMING

        public static Microsoft.Xna.Framework.Color FadeToBlack(Microsoft.Xna.Framework.Color color, float fade)
        {
            // All four channels are scaled, alpha included. A fade of 0.5 halves both the colour
            // and its opacity.
            return new Microsoft.Xna.Framework.Color(color.ToVector4() * fade);
        }

        // text wrapping
        // modified to preserve text under long words
        public static string WrapText(SpriteFont spriteFont, string text, long maxLineWidth)
        {
            // Existing line breaks are kept as hard breaks, and each line is wrapped on its own.
            string[] lines = text.Split('\n');
            var sb = new StringBuilder();

            float spaceWidth = spriteFont.MeasureString(" ").X;

            for (int j = 0; j < lines.Length; j ++)
            {
                var line = lines[j];
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                string[] words = line.Split(' ');

                // Width of the current output row so far. Every word counts with one trailing
                // space.
                float lineWidth = 0f;

                foreach (string word in words)
                {
                    Vector2 size = spriteFont.MeasureString(word);

                    // The word fits on the current row, so it is appended with a space.
                    if (lineWidth + size.X < maxLineWidth)
                    {
                        sb.Append(word + " ");
                        lineWidth += size.X + spaceWidth;
                    }
                    else
                    {
                        // Starts a new row, unless nothing has been placed on this row yet.
                        if (lineWidth > 0)
                        {
                            sb.Append("\n");
                        }
                        if (size.X > maxLineWidth)
                        {
                            // if this one word is so long it pushes us past the maxlinewidth
                            // we need to split it in half
                            // prepend as much as it will allow for, and then recurse on the rest
                            string first;
                            string second;
                            SplitWrapSingleWord(spriteFont, word, maxLineWidth, out first, out second);
                            // The hyphenated head goes on this row and the tail on a new row. The
                            // next row's width is then measured from the tail.
                            sb.Append(first + (second.Length > 0 ? "\n" + second : "") + " ");
                            if (second.Length > 0)
                            {
                                size = spriteFont.MeasureString(second);
                            }
                        }
                        else
                        {
                            sb.Append(word + " ");
                        }
                        lineWidth = size.X + spaceWidth;
                    }
                }
            }
            // Only spaces at the very end are trimmed. The trailing space before each inner
            // newline stays.
            return sb.ToString().TrimEnd(new char[] { ' ' });
        }

        static void SplitWrapSingleWord(SpriteFont spriteFont, string word, long maxLineWidth, out string first, out string second)
        {
            // Words shorter than 4 characters, or a width of zero or less, are returned whole in
            // first.
            if (maxLineWidth <= 0 || word.Length < 4)
            {
                first = word;
                second = "";
            }
            else
            {
                // Tries break points from the right so the longest head that fits wins. Breaks
                // come only before a vowel or one of ()-_, and each side keeps at least two
                // characters.
                for (var x = word.Length - 2; x > 1; x--)
                {
                    if ("aeiou()-_".Contains(Char.ToLower(word[x])))
                    {
                        first = word.Substring(0, x) + "-";
                        second = word.Substring(x);
                        if (spriteFont.MeasureString(first).X < maxLineWidth)
                        {
                            return;
                        }
                    }
                }

                // If no such break point fits, any position is tried, again from the right.
                for (var x = word.Length - 3; x > 1; x--)
                {
                    first = word.Substring(0, x) + "-";
                    second = word.Substring(x + 1);
                    if (spriteFont.MeasureString(first).X < maxLineWidth)
                    {
                        return;
                    }
                }

                // If no head fits, the whole word is returned and the row overflows.
                first = word;
                second = "";
            }
        }

        public static string Elipsize(SpriteFont font, string text, int maxLineWidth)
        {
            var result = "...";
            // Lengthens the prefix until prefix + "..." is wider than maxLineWidth, then returns
            // the last one that fit. If even "..." alone is too wide at x = 0, the result is
            // "...".
            for (var x = 0; x < text.Length; x++)
            {
                var next = text.Substring(0, x) + "...";
                if ((int)font.MeasureString(next).X > maxLineWidth)
                {
                    return result;
                }
                result = next;
            }
            // Every prefix shorter than the full text fit, so the text is returned as is, with no
            // ellipsis.
            return text;
        }

        public static T StringToEnum<T>(string name, T def)
        {
            if (name == "")
            {
                return def;
            }
            // A non-empty name that is not a member of T makes Enum.Parse throw.
            return (T)Enum.Parse(typeof(T), name);
        }

        public static List<T> CopyList<T>(this List<T> list)
        {
            return list.ToList();
        }

        public static void AppendList<T>(List<T> list, List<T> addition)
        {
            list.AddRange(addition.ToArray());
        }
        
        public static IEnumerable<List<T>> ChunkList<T>(IEnumerable<T> list, int chunkSize)
        {
            // Each pass takes up to chunkSize items and skips past them. Five items with chunkSize
            // 2 give [a,b], [c,d], [e].
            while (list.Any())
            {
                yield return list.Take(chunkSize).ToList();
                list = list.Skip(chunkSize);
            }
        }

        // pick a random element
        // contract: list must be nonempty
        internal static System.Random Seeder = new System.Random();
        /// <summary>
        /// Seeder is one generator shared by every QuickPick call.
        /// </summary>
        public static I QuickPick<I>(params I[] arr)
        {
            return arr[Seeder.Next(arr.Length)];
        }
        public static I QuickPick<I>(List<I> list)
        {
            return list[Seeder.Next(list.Count)];
        }
        public static I Pick<I>(System.Random rand, params I[] arr)
        {
            var idx = rand.Next(arr.Length);
            return arr[idx];
        }
        public static I Pick<I>(System.Random rand, List<I> list)
        {
            var idx = rand.Next(list.Count);
            return list[idx];
        }
        public static I Pick<I>(System.Random rand, IEnumerable<I> list)
        {
            return Pick(rand, list.ToList());
        }

        /// <summary>
        /// Given a list of things, a function that returns a number where higher = better
        ///  find the elements with the highest number
        ///  return one selected randomly
        /// </summary>
        public static I PickBest<I>(IEnumerable<I> list, Func<I, int> bigFuncIsBestFunc)
        {
            var best_items = new List<I>();
            // Starts at int.MinValue, so the first item always sets the best value. An item
            // scoring int.MinValue ties with it and is kept.
            int best = int.MinValue;

            foreach (var item in list)
            {
                int value = bigFuncIsBestFunc(item);

                // A strictly higher score discards the earlier ties. For scores 3, 5, 5, 2, the
                // list ends as the two items scoring 5.
                if (value > best)
                {
                    best = value;
                    best_items.Clear();
                }

                if (value == best)
                {
                    best_items.Add(item);
                }
            }

            // Picks one of the tied best items at random. An empty input leaves nothing to pick
            // from.
            return QuickPick(best_items);
        }

        public static I QuickPick<I>(this IEnumerable<I> list)
        {
            return QuickPick(list.ToList());
        }

        public static I QuickPick<I>(Enum enumeration)
        {
            var arr = (I[])Enum.GetValues(enumeration.GetType());
            return QuickPick(arr);
        }

        public static I QuickPickEnum<I>(Type enumeration)
        {
            var arr = (I[])Enum.GetValues(enumeration);
            return QuickPick(arr);
        }

        public static I QuickPickEnum<I>(Random rand, Type enumeration)
        {
            var arr = (I[])Enum.GetValues(enumeration);
            return Pick(rand, arr);
        }

        public static I QuickPickEnum<I>(Random rand)
        {
            return QuickPickEnum<I>(rand, typeof(I));
        }

        public delegate void ForLoopIteratorHandler(int i);

        public static void For(int count, ForLoopIteratorHandler handle)
        {
            // A count of zero or less never calls handle.
            for (var x = 0; x < count; x ++)
            {
                handle(x);
            }
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }
        public static void SwapListElement<T>(List<T> list, int idxA, int idxB)
        {
            T tmp = list[idxA];
            list[idxA] = list[idxB];
            list[idxB] = tmp;
        }
        public static void SwapArrayElement<T>(T[] list, int idxA, int idxB)
        {
            T tmp = list[idxA];
            list[idxA] = list[idxB];
            list[idxB] = tmp;
        }

        public static bool CloserTo(int val1, int val2, int comparison)
        {
            // True only when val2 is strictly closer. CloserTo(3, 7, 6) has d1 = 3 and d2 = 1, so
            // it returns true. Ties return false.
            var d1 = Math.Abs(comparison - val1);
            var d2 = Math.Abs(comparison - val2);
            return d2 < d1;
        }

        public static IEnumerable<T> EnumOptions<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static T[] ToArr<T>(params T[] arr)
        {
            return arr;
        }

        public static void Defer(Task t)
        {
        }

        public static void Defer(Func<Task> t)
        {
            // Calls t, which starts the task, and hands it to the empty overload, so the caller
            // never awaits it.
            Defer(t());
        }

        public static string VariableNameToReadable(string name)
        {
            var r = new StringBuilder();
            for (var x = 0; x < name.Length; x ++)
            {
                var c = name[x];
                // A space goes before each capital after the first character: "maxLineWidth"
                // becomes "max Line Width".
                if (x > 0 && Char.IsUpper(c))
                {
                    r.Append(" ");
                }
                r.Append(c);
            }
            return r.ToString();
        }

        public static int PsuedoRandom(int seed, int min, int max)
        {
            var A = 1140671485;
            var C = 12820163;
            // The result is the Mod value reduced modulo (max - min) and offset by min. If max
            // equals min, the modulus is zero and the call throws.
            return math.Mod(A * seed + C, 16777216) % (max - min) + min;
        }

        public static float PsuedoRandomF(int seed, float min, float max)
        {
            const int PRECISION = 10000;
            // Scales the float bounds by PRECISION to use the integer version, then scales back.
            // For example, 0.5 to 1.5 becomes 5000 to 15000, and the result is divided by 10000.
            return PsuedoRandom(seed, (int)(min * PRECISION), (int)(max * PRECISION)) / (1f * PRECISION);
        }
    }
}
