using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CpuCores.Steam
{
    /// <summary>
    /// One entry of a Steam KeyValues file: a value, or a section with child entries.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public List<Node> Childeren { get; set; } = new List<Node>();
    }

    /// <summary>
    /// Reads Steam's text KeyValues files (config.vdf, appmanifest_*.acf): quoted keys and values,
    /// nested { } sections, \\ and \" inside strings, and // comments.
    /// </summary>
    public static class SteamConfigSerializer
    {
        /// <summary>
        /// Returns the first top-level entry, for example "appstate" for an .acf file. Names are
        /// lowercased. A missing or malformed file throws.
        /// </summary>
        public static Node SerializeFile(string path)
        {
            string text = File.ReadAllText(path);
            int position = 0;
            List<Node> nodes = ReadSection(text, ref position);
            if (nodes.Count == 0)
            {
                throw new InvalidDataException("No entries in " + path);
            }
            return nodes[0];
        }

        private static List<Node> ReadSection(string text, ref int position)
        {
            List<Node> nodes = new List<Node>();
            bool quoted;
            string name;
            while ((name = ReadToken(text, ref position, out quoted)) != null && (quoted || name != "}"))
            {
                Node node = new Node() { Name = name.ToLower() };
                string value = ReadToken(text, ref position, out quoted);
                if (value == null)
                {
                    throw new InvalidDataException("No value for " + name);
                }
                if (!quoted && value == "{")
                {
                    node.Childeren = ReadSection(text, ref position);
                }
                else
                {
                    node.Value = value;
                }
                nodes.Add(node);
            }
            return nodes;
        }

        /// <summary>
        /// The next string or brace, passing over white space and comments; null at the end.
        /// </summary>
        private static string ReadToken(string text, ref int position, out bool quoted)
        {
            quoted = false;
            while (position < text.Length)
            {
                char c = text[position];
                if (char.IsWhiteSpace(c))
                {
                    position++;
                }
                else if (c == '/' && position + 1 < text.Length && text[position + 1] == '/')
                {
                    while (position < text.Length && text[position] != '\n')
                        position++;
                }
                else if (c == '{' || c == '}')
                {
                    position++;
                    return c.ToString();
                }
                else if (c == '"')
                {
                    quoted = true;
                    StringBuilder builder = new StringBuilder();
                    position++;
                    while (position < text.Length && text[position] != '"')
                    {
                        if (text[position] == '\\' && position + 1 < text.Length)
                            position++;
                        builder.Append(text[position++]);
                    }
                    if (position >= text.Length)
                    {
                        throw new InvalidDataException("Unterminated string");
                    }
                    position++;
                    return builder.ToString();
                }
                else
                {
                    throw new InvalidDataException("Unexpected character '" + c + "'");
                }
            }
            return null;
        }
    }
}
