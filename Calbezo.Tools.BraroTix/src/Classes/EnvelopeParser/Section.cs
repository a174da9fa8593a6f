namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// A byte range of the envelope shown as one unit in the byte viewer; both ends are
    /// inclusive.
    /// </summary>
    public class Section
    {
        public int start;
        public int end;
    }
}
