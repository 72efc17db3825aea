/*
 * Words are stored in a character trie that is created once, on first use of Instance. AddKey
 * walks down from the root, adding a node for each missing character, and marks the node where the
 * word ends. Replace tries every start position in turn and follows the trie as far as the text
 * matches. It masks the longest word found from that position and then continues after it.
 */
using System.Collections.Generic;
using System.Text;

namespace BralaDor
{
    /// <summary>
    /// The filtered words, kept as a trie; Replace masks them in a text.
    /// </summary>
    public class TrieTree
    {
        /// <summary>
        /// Children are keyed by the next character. isEnd can be set on a node that also has
        /// children, so one word can be a prefix of another.
        /// </summary>
        private class Node
        {
            public readonly Dictionary<char, Node> children = new Dictionary<char, Node>();
            public bool isEnd;
        }

        private static TrieTree instance;
        private readonly Node root = new Node();

        public static TrieTree Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TrieTree();
                }
                return instance;
            }
        }

        /// <summary>
        /// Adds a word to filter; an empty one is ignored.
        /// </summary>
        public void AddKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            Node node = root;
            foreach (char c in key)
            {
                Node next;
                if (!node.children.TryGetValue(c, out next))
                {
                    next = new Node();
                    node.children.Add(c, next);
                }
                node = next;
            }
            // Adding the same word twice only sets this flag again, so duplicates do no harm.
            node.isEnd = true;
        }

        /// <summary>
        /// Replaces each filtered word in text, longest match first, with as many '*' as it has
        /// characters.
        /// </summary>
        public void Replace(ref string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var result = new StringBuilder(text);
            int i = 0;
            while (i < text.Length)
            {
                int length = 0;
                Node node = root;
                // The loop stops at the first character with no child. For the words "ab" and
                // "abcd" and the text "abcx", 'b' sets length to 2 and 'x' ends the loop, so the
                // result is "**cx".
                for (int j = i; j < text.Length && node.children.TryGetValue(text[j], out node); j++)
                {
                    if (node.isEnd)
                    {
                        length = j - i + 1;
                    }
                }
                if (length > 0)
                {
                    for (int k = i; k < i + length; k++)
                    {
                        result[k] = '*';
                    }
                    // Scanning resumes after the masked span, so matches never overlap and no word
                    // starting inside it is checked.
                    i += length;
                }
                else
                {
                    // No word starts here, so try the next position.
                    i++;
                }
            }
            text = result.ToString();
        }
    }
}
