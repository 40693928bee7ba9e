/*
 * Pairs a start and end position with one of four text styles.
 */
namespace NuclearWinter.UI
{
    public enum SectionStyle { Normal, Bold, Italics, Underlined };
    public class BlockSection
    {
        public int Start;
        public int End;
        public SectionStyle Style;

    }
}
