/*
 * Flow layout panel with double buffering turned on to reduce flicker, which also repaints itself
 * whenever its background image changes.
 */
using System;
using System.Windows.Forms;

namespace DraleRel.Controls
{
    public class DoubleBufferFlowLayoutPanel : FlowLayoutPanel
    {
        public DoubleBufferFlowLayoutPanel()
        {
            DoubleBuffered = true;
        }
        protected override void OnBackgroundImageChanged(EventArgs e)
        {
            Invalidate(); // tvingar omritning
            base.OnBackgroundImageChanged(e);
        }
    }
}
