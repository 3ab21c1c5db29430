namespace Tool.Model
{
    /// <summary>
    /// A range of client versions that an add-on supports.
    /// </summary>
    public class Validity
    {
        private string from;
        private string to;

        public Validity(string from, string to)
        {
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// First version of the range
        /// </summary>
        public string From
        {
            get { return from; }
        }

        /// <summary>
        /// Last version of the range
        /// </summary>
        public string To
        {
            get { return to; }
        }
    }
}
