/*
 * Reveals rich text a fraction of a character at a time. Parse splits TargetText into plain text
 * and tags keyed by the count of visible characters before each one. Each Update advances
 * Position, cuts the plain text at its floor, re-inserts the tags that lie before that point, and
 * closes tags left open so the markup stays balanced. In Hidden mode it also appends the rest of
 * the text invisibly, and Complete jumps straight to the full original text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace JalneNix.UI
{
    public class RichTextScroller
    {
        public TextScrollerLayoutingType TextScrollerLayoutingType { get; private set; }
        
        public string TargetText { get; }
        public bool IsCompleted { get; private set; }

        public string Scrolled { get; private set; }

        /// <summary>
        /// RichTextTag has no equality override, so identical tags at different places are separate
        /// keys.
        /// </summary>
        Dictionary<RichTextTag, int> tags = new Dictionary<RichTextTag, int>();

        private float position;
        /// <summary>
        /// Reads clamp to 0..plainText.Length but writes store raw values, so with length 10 and
        /// Position 9.5, Update(2) stores 11.5 yet reads back 10.
        /// </summary>
        public float Position
        {
            get { return Mathf.Clamp(position, 0.0f, plainText.Length); }
            private set { position = value; }
        }
        
        private IOrderedEnumerable<KeyValuePair<RichTextTag, int>> sortedTags;

        private string plainText;

        public RichTextScroller(string text, TextScrollerLayoutingType textScrollerLayoutingType)
        {
            TextScrollerLayoutingType = textScrollerLayoutingType;
            TargetText = text;
            Parse();
        }

        /// <summary>
        /// Single-pass state machine. Outside a tag, '&lt;' starts one and every other character
        /// goes to the plain text and advances cursor. Inside a tag, '/' marks it closing, '='
        /// switches from name to property, '&gt;' stores the tag at cursor, and other characters
        /// build the name or property. For "a&lt;b&gt;c&lt;/b&gt;" the plain text is "ac", with
        /// &lt;b&gt; at 1 and &lt;/b&gt; at 2; a tag never ended by '&gt;' is dropped.
        /// </summary>
        private void Parse()
        {
            bool tag = false;
            bool isPropertyName = true;
            bool isOpenTag = true;
            string propertyName = "";
            string property = "";

            var plain = new StringBuilder();

            int cursor = 0;
            for (int i = 0; i < TargetText.Length; i++)
            {
                var c = TargetText[i];
                if (tag)
                {
                    switch (c)
                    {
                        case '/':
                            isOpenTag = false;
                            break;
                        case '>':
                            tag = false;
                            tags.Add(new RichTextTag(propertyName, isOpenTag, property), cursor);
                            break;
                        case '=':
                            isPropertyName = false;
                            break;
                        default:
                            if (isPropertyName)
                            {
                                propertyName += c.ToString();
                            }
                            else
                            {
                                property += c.ToString();
                            }
                            break;
                    }
                }
                else
                {
                    switch (c)
                    {
                        case '<':
                            tag = true;
                            isPropertyName = true;
                            isOpenTag = true;
                            propertyName = "";
                            property = "";
                            break;
                        default:
                            plain.Append(c);
                            cursor++;
                        break;
                    }
                }
            }

            sortedTags = from tag_ in tags orderby tag_.Value select tag_;
            
            OpenTags = new List<RichTextTag>();

            plainText = plain.ToString();
        }

        /// <summary>
        /// Position is pushed past the end and read back clamped to the length; Scrolled becomes
        /// the original marked-up text rather than a rebuilt one.
        /// </summary>
        public void Complete()
        {
            Position += plainText.Length;
            Scrolled = TargetText;
            IsCompleted = true;
        }

        private List<RichTextTag> OpenTags;

        /// <summary>
        /// Example: plain "ac" with &lt;b&gt; at 1 and &lt;/b&gt; at 2, Position 1.5 gives "a",
        /// then &lt;b&gt; is inserted at 1, &lt;/b&gt; is skipped since 2 is not below 1.5, and the
        /// still-open &lt;b&gt; gets "&lt;/b&gt;" appended: "a&lt;b&gt;&lt;/b&gt;".
        /// </summary>
        public string Update(float scroll)
        {
            Position += scroll;

            float position = Position;

            if (position >= plainText.Length)
            {
                IsCompleted = true;
            }

            var scrolled = new StringBuilder();

            scrolled.Append(plainText.Substring(0, Mathf.FloorToInt(position)));

            OpenTags.Clear();

            int insertedCount = 0;
            foreach (var tag in sortedTags)
            {
                // A tag at exactly the plain-text length is never inserted, since position is
                // clamped to that length; its opener is then closed by the appended closers
                // instead.
                if (!(tag.Value < position)) break;

                string tagText = tag.Key.ToString();
                // insertedCount shifts a plain-text index past the tag text already inserted
                // before it.
                scrolled = scrolled.Insert(tag.Value + insertedCount, tagText);
                insertedCount += tagText.Length;

                //すべての開タグと同種類の閉じタグを取得しておく
                if (tag.Key.IsOpenTag)
                {
                    OpenTags.Add(tag.Key);
                }
                else
                {
                    // A closer cancels the latest open tag of the same name; an unmatched closer
                    // is still written but removes nothing.
                    for (int i = OpenTags.Count - 1; i >= 0; i--)
                    {
                        if (OpenTags[i].Name == tag.Key.Name)
                        {
                            OpenTags.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            //スクロール中に不完全に残っているタグを補う
            for (int i = OpenTags.Count - 1; i >= 0; i--)
            {
                // Reverse order keeps nesting valid: <b><i> gets </i></b>.
                scrolled.Append("</" + OpenTags[i].Name + ">");
            }

            //テキストの表示上限を超えた場合
            if (this.TextScrollerLayoutingType == TextScrollerLayoutingType.Hidden)
            {
                // The unrevealed rest is written fully transparent, so it keeps its place in the
                // layout.
                scrolled.Append("<color=#00000000>" + plainText.Substring(Mathf.FloorToInt(position)) + "</color>");
            }

            Scrolled = scrolled.ToString();

            return Scrolled;
        }

        /// <summary>
        /// Text rebuilds the markup and writes the property only on opening tags: name color with
        /// property red gives &lt;color=red&gt;.
        /// </summary>
        private class RichTextTag
        {
            public RichTextTag(string name, bool isOpenTag, string property)
            {
                Name = name;
                IsOpenTag = isOpenTag;
                Property = property;
                Text = ("<" + (IsOpenTag ? "" : "/") + Name + (IsOpenTag && !string.IsNullOrEmpty(Property) ? "=" + Property : "") + ">");
            }

            public string Name { get; private set; }

            public bool IsOpenTag { get; private set; }

            public string Property { get; private set; }

            string Text { get; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
