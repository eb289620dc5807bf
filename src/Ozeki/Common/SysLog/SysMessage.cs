/*
 * Holds the text part of a syslog line, prefixed as "tag: content" when a tag is given and
 * returned unchanged otherwise.
 */
namespace Ozeki.Common.SysLog
{
    class SysMessage
    {
        private readonly string tag;
        private readonly string content;

        public SysMessage(string content)
        {
            this.content = content;
        }

        public SysMessage(string tag, string content)
            : this(content)
        {
            this.tag = tag;
        }

        public override string ToString()
        {
            if (tag == null) return content;
            return string.Format("{0}: {1}", tag, content);
        }
    }
}
