namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// Data that every registered add-on has.
    /// </summary>
    public class CommonData
    {
        private int id;

        /// <summary>
        /// ID of the extension in SLD
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
    }
}
