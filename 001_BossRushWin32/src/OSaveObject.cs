/*
 * Converts objects to and from a brace-delimited text form by reflecting over their public
 * instance fields, writing each one as name=value. Writing dispatches on the field type: strings,
 * ints, enums, floats, bools, Colors, int?, lists of these, enum lists and nested OSaveObjects,
 * with _SerializeCustom as the fallback. A null result leaves that field out. Reading walks a
 * StringReader with small token readers that peek before they consume. It sets fields whose names
 * match and skips unknown ones, so fields absent from the text keep their current values.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace BossRushWin32
{
    public class OSaveObject
    {
        protected string SerializeObject(object obj)
        {
            StringBuilder sb = new StringBuilder();
            SerializeObject(obj, sb);
            return sb.ToString();
        }
        /// <summary>
        /// For public fields int hp = 3 and string name = "Bo", the text is {hp=3,\nname="Bo"}, in
        /// the order GetFields returns.
        /// </summary>
        protected void SerializeObject(object obj, StringBuilder sb)
        {
            Type type = obj.GetType();

            sb.Append("{");
            bool first = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                string key = field.Name;
                string value = SerializeElement(obj, field);
                if (value != null)
                {
                    if (!first)
                    {
                        // Fields are separated by a comma and newline; the reader accepts the
                        // comma, and the loader drops the newline when it joins the lines.
                        sb.Append(",\n");
                    }
                    sb.Append(key);
                    sb.Append("=");
                    sb.Append(value);
                    first = false;
                }
            }
            sb.Append("}");
        }

        private string SerializeElement(object obj, FieldInfo prop)
        {
            object value = prop.GetValue(obj);
            string serialized = SerializeByType(obj, value, prop.FieldType);

            // A null from the type switch covers both an unhandled type and a null value, such as
            // a null string or an empty int?. Both reach _SerializeCustom, which in this class
            // also returns null and drops the field.
            if (serialized == null)
                return _SerializeCustom(obj, prop);
            else
                return serialized;
        }

        private string SerializeByType(object obj, object val, Type type)
        {
            if (type == typeof(string)) return SerializeString(val as string);
            // An enum is written as its int value; the unboxing cast needs an enum whose
            // underlying type is int.
            if (type == typeof(int) || type.IsEnum) return ((int)val).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(float)) return ((float)val).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return ((bool)val).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(Color))
            {
                Color c = (Color)val;
                // Channels are written in R,G,B,A order, for example [255,0,0,255], which is the
                // form ReadColor expects.
                return "[" + c.R + "," + c.G + "," + c.B + "," + c.A + "]";
            }

            if (type == typeof(int?)) return SerializeNullable(obj, val, typeof(int));

            if (type == typeof(List<string>)) return SerializeList<string>(obj, val);
            if (type == typeof(List<int>)) return SerializeList<int>(obj, val);
            if (type == typeof(List<float>)) return SerializeList<float>(obj, val);
            // A nested save object becomes its own braced block, written inline in the parent's
            // text.
            if (typeof(OSaveObject).IsAssignableFrom(type))
            {
                OSaveObject o = (OSaveObject)val;
                return o.SerializeObject(o);
            }

            // Other generic lists are written only when their element type is an enum; the rest
            // return null and fall through to the custom hook.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type subType = type.GetGenericArguments()[0];
                if (subType.IsEnum)
                {
                    return SerializeList(obj, val, subType);
                }
            }

            return null;
        }

        private string SerializeString(string val)
        {
            if (val == null) return null;
            return "\"" + Encode(val) + "\"";
        }

        private string SerializeNullable(object obj, object val, Type type)
        {
            if (val == null) return null;
            return SerializeByType(obj, val, type);
        }

        private string SerializeList<T>(object obj, object value)
        {
            List<T> list = (List<T>)value;
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            // The flag is true only before the first item, so no comma comes before it; items 1,
            // 2, 3 give [1,2,3].
            bool comma = true;
            foreach (T v in list)
            {
                if (!comma)
                {
                    sb.Append(",");
                }
                sb.Append(SerializeByType(obj, v, typeof(T)));
                comma = false;
            }
            sb.Append("]");

            return sb.ToString();
        }
        /// <summary>
        /// Used for enum element types that are known only at run time; each item is written as its
        /// int value.
        /// </summary>
        private string SerializeList(object obj, object value, Type subType)
        {
            System.Collections.ICollection list = value as System.Collections.ICollection;
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            bool comma = true;
            foreach (object v in list)
            {
                if (!comma)
                {
                    sb.Append(",");
                }
                sb.Append(SerializeByType(obj, v, subType));
                comma = false;
            }
            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Override point for field types the switch does not handle. Returned text is written as
        /// the value, and a null return omits the field.
        /// </summary>
        protected virtual string _SerializeCustom(object obj, FieldInfo prop)
        {
            return null;
        }

        /// <summary>
        /// Expects the reader to be at a block's opening brace and returns just past that block's
        /// closing brace. Because of this, nested calls leave the parent positioned at the next
        /// entry.
        /// </summary>
        protected void UnSerializeObject(StringReader stream, object obj)
        {
            Type type = obj.GetType();
            ReadWhitespace(stream);
            ReadExactChar(stream, '{');

            // build a dictionary so we can match saved fields back into the object
            Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                fields.Add(field.Name, field);
            }

            while (true)
            {
                ReadWhitespace(stream);
                if (TryReadExactChar(stream, '}'))
                    break;
                string name = ReadName(stream);
                ReadWhitespace(stream);
                ReadExactChar(stream, '=');
                ReadWhitespace(stream);

                // A known name has its value read into the field; an unknown name has its value
                // read past so the next ReadName sees the following name.
                if (fields.ContainsKey(name))
                {
                    UnserializeElement(stream, obj, fields[name]);
                }
                else
                {
                    SkipValue(stream);
                }
                // The comma is consumed if present but is not required, so a trailing comma before
                // the closing brace also parses.
                TryReadExactChar(stream, ',');
            }
        }

        private void SkipValue(StringReader stream)
        {
            // Consumes one value of any written shape without storing it: a string, a nested
            // block, a bracketed list or a bare token.
            int c = stream.Peek();
            // A nested block is parsed into a throwaway OSaveObject that has no public fields, so
            // every name inside it is skipped in turn.
            if (c == '\"') ReadString(stream);
            else if (c == '{') UnSerializeObject(stream, new OSaveObject());
            else if (c == '[')
            {
                stream.Read();
                while (true)
                {
                    ReadWhitespace(stream);
                    if (TryReadExactChar(stream, ']')) break;
                    SkipValue(stream);
                    ReadWhitespace(stream);
                    TryReadExactChar(stream, ',');
                }
            }
            else
            {
                // A bare token such as 12, -1.5E-05 or True ends at the first character that is
                // not a letter, digit, minus, dot or plus.
                while (stream.Peek() != -1 && (char.IsLetterOrDigit((char)stream.Peek()) || "-.+".IndexOf((char)stream.Peek()) >= 0))
                    stream.Read();
            }
        }

        private void UnserializeElement(StringReader stream, object obj, FieldInfo prop)
        {
            Type propType = prop.FieldType;


            // A nested save object is filled in place, so the field must already hold an instance;
            // this code reads into it and does not create one.
            if (typeof(OSaveObject).IsAssignableFrom(propType))
            {
                object val = prop.GetValue(obj);
                UnSerializeObject(stream, val as OSaveObject);
                return;
            }

            // A non-null result means the type was handled and the value is stored.
            object property = UnserializeByType(stream, obj, propType);
            if (property != null)
            {
                prop.SetValue(obj, property);
                return;
            }

            if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // An enum list is appended into the list the field already holds, so that list
                // must exist, and any items already in it remain.
                property = prop.GetValue(obj);
                Type subType = propType.GetGenericArguments()[0];
                if (subType.IsEnum)
                {
                    UnserializeList(stream, obj, property, subType);
                    return;
                }
            }
            else
            {
                // In this class _UnserializeCustom throws NotSupportedException.
                _UnserializeCustom(stream, obj, prop);
            }


        }

        private object UnserializeByType(StringReader stream, object obj, Type type)
        {
            // primitives
            if (type == typeof(string)) return Unencode(ReadString(stream));
            // An int? field receives a value only when one was written, because null ones are left
            // out of the text.
            if (type == typeof(int) || type.IsEnum || type == typeof(int?)) return ReadInt(stream);
            // float.Parse with the invariant culture accepts the exponent forms that ReadNumber
            // lets through, such as 1E-05.
            if (type == typeof(float) || type == typeof(float?)) return float.Parse(ReadNumber(stream), CultureInfo.InvariantCulture);
            if (type == typeof(bool) || type == typeof(bool?)) return ReadBool(stream);
            if (type == typeof(Color) || type == typeof(Color?)) return ReadColor(stream);

            // lists
            if (type == typeof(List<string>)) return UnserializeList<string>(stream, obj);
            if (type == typeof(List<int>)) return UnserializeList<int>(stream, obj);
            if (type == typeof(List<float>)) return UnserializeList<float>(stream, obj);

            return null;
        }

        /// <summary>
        /// Reads [a,b,c] into a new list that then replaces the field's list. Whitespace around
        /// items and a trailing comma are allowed.
        /// </summary>
        private object UnserializeList<T>(StringReader stream, object obj)
        {
            ReadExactChar(stream, '[');
            List<T> ret = new List<T>();
            while (true)
            {
                ReadWhitespace(stream);
                if (TryReadExactChar(stream, ']')) break;
                var val = (T)UnserializeByType(stream, obj, typeof(T));
                ret.Add(val);
                ReadWhitespace(stream);
                TryReadExactChar(stream, ',');
            }
            return ret;
        }

        private object UnserializeList(StringReader stream, object owner, object list, Type subType)
        {
            ReadExactChar(stream, '[');
            var ilist = list as System.Collections.IList;
            while (true)
            {
                ReadWhitespace(stream);
                if (TryReadExactChar(stream, ']')) break;
                var val = UnserializeByType(stream, owner, subType);
                ilist.Add(val);
                ReadWhitespace(stream);
                TryReadExactChar(stream, ',');
            }
            return list;
        }

        protected object _UnserializeCustom(StringReader stream, object obj, FieldInfo field)
        {
            throw new NotSupportedException();
        }

        private int ReadInt(StringReader stream)
        {
            return Int32.Parse(ReadNumber(stream), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collects characters until one cannot belong to a number. For -1.5E-05 every character is
        /// kept, and the comma or brace after it stops the loop. At end of input it returns what it
        /// has collected, possibly an empty string, which the Parse calls then reject.
        /// </summary>
        private string ReadNumber(StringReader stream)
        {
            string str = "";
            while (true)
            {
                int c = stream.Peek();
                if (c == -1) return str;
                char chr = (char)c;
                // Accepts digits, dots, a leading minus and exponent forms such as 1E-05.
                if (!char.IsNumber(chr) && chr != '.' && chr != 'E' && chr != 'e' && chr != '+' && !(chr == '-' && (str.Length == 0 || str.EndsWith("E") || str.EndsWith("e")))) return str;
                str += chr;
                stream.Read();
            }
        }

        /// <summary>
        /// A name is a run of letters and digits. It stops before = or whitespace without consuming
        /// it, and it is empty when the first character is neither a letter nor a digit.
        /// </summary>
        private string ReadName(StringReader stream)
        {
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                int c = stream.Peek();
                if (c == -1) return sb.ToString();
                char chr = (char)c;
                if (char.IsLetterOrDigit(chr))
                    sb.Append(chr);
                else
                    return sb.ToString();
                stream.Read();
            }
        }

        private bool ReadBool(StringReader stream)
        {
            // bool.Parse ignores case, so the True and False written by the serializer read back.
            return bool.Parse(ReadName(stream));
        }

        /// <summary>
        /// Returns the text between the quotes with escapes still in place: a backslash and the
        /// character after it are both kept, so an escaped quote does not end the string. For
        /// "a\"b" it returns a\"b, which Unencode then turns into a"b.
        /// </summary>
        private string ReadString(StringReader stream)
        {
            StringBuilder sb = new StringBuilder();
            int c = stream.Read();
            if (c == -1 || c != '\"')
            {
                throw new Exception("unexpected eof");
            }
            bool escape = false;
            while (true)
            {
                c = stream.Read();
                if (c == -1)
                {
                    throw new Exception("unexpected character " + c);
                }
                char chr = (char)c;
                if (escape) escape = false;
                else if (chr == '\\') escape = true;
                else if (chr == '\"')
                {
                    return sb.ToString();
                }
                sb.Append(chr);
            }
        }

        private void ReadExactChar(StringReader stream, char expected)
        {
            int c = stream.Read();
            if (c == -1 || c != expected)
            {
                throw new Exception("unexpected character " + c);
            }
        }

        /// <summary>
        /// Peeks first and consumes only on a match, so callers can test for optional commas and
        /// closers without losing a character.
        /// </summary>
        private bool TryReadExactChar(StringReader stream, char expected)
        {
            int c = stream.Peek();
            if (c == -1 || c != expected)
            {
                return false;
            }
            stream.Read();
            return true;
        }

        /// <summary>
        /// Skips whitespace other than \n and \r, so a line break left in the text is not stepped
        /// over.
        /// </summary>
        private void ReadWhitespace(StringReader stream)
        {
            while (true)
            {
                int c = stream.Peek();
                if (c == -1) return;
                char chr = (char)c;
                if (!char.IsWhiteSpace(chr) || chr == '\n' || chr == '\r') return;
                stream.Read();
            }
        }

        /// <summary>
        /// Requires the exact [r,g,b,a] form with no spaces, as SerializeByType writes it.
        /// </summary>
        private Color ReadColor(StringReader stream)
        {
            ReadExactChar(stream, '[');
            int r = ReadInt(stream);
            ReadExactChar(stream, ',');
            int g = ReadInt(stream);
            ReadExactChar(stream, ',');
            int b = ReadInt(stream);
            ReadExactChar(stream, ',');
            int a = ReadInt(stream);
            ReadExactChar(stream, ']');

            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Escapes a quote as backslash-quote and a newline as backslash-newline; Unencode reverses
        /// both replacements.
        /// </summary>
        protected static string Encode(string str)
        {
            return str.Replace("\"", "\\\"").Replace("\n", "\\\n");
        }
        protected static string Unencode(string str)
        {
            return str.Replace("\\\"", "\"").Replace("\\\n", "\n");
        }
    }
}
