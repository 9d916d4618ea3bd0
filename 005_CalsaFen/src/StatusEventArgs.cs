namespace CalsaFen
{
    /// <summary>
    /// Carries the status text handed to status event handlers.
    /// </summary>
    sealed class StatusEventArgs
    {
        private string m_status;

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        public string Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }
    }
}
