namespace KuLi
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Shows a busy cursor for as long as an instance exists.
    /// </summary>
    /// <remarks>
    /// Usage:
    /// using( new WaitCursor() )  {   // my busy code   }
    /// </remarks>
    public class WaitCursor : IDisposable
    {
        private Cursor m_oldCursor;
        
        /// <summary>
        /// Show the busy cursor.
        /// </summary>
        public WaitCursor()
        {
            // The previous override, which may be null, is kept and put back in Dispose, so nested
            // instances restore in reverse order.
            this.m_oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.AppStarting;
        }

        /// <summary>
        /// Set the previous cursor again.
        /// </summary>
        public void Dispose()
        {
            Mouse.OverrideCursor = this.m_oldCursor;
        }
    }
}
