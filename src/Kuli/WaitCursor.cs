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
        private Cursor m_oldCursor = Cursors.Arrow;
        
        /// <summary>
        /// Show the busy cursor.
        /// </summary>
        public WaitCursor()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;
        }

        /// <summary>
        /// Set the arrow cursor again.
        /// </summary>
        public void Dispose()
        {
            Mouse.OverrideCursor = this.m_oldCursor;
        }
    }
}
