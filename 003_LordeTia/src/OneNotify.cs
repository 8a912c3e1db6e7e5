/*
 * Pairs a start time with a piece of text, both in public fields.
 */
namespace LordeTia
{
    public class OneNotify
    {
        public int starttime;
        public string text;
    }

    
}
