/*
 * Wraps the Graphics surface handed to drawing code and exposes it read-only; subclasses can reach
 * the field directly.
 */
using System.Drawing;

namespace Pelravik.Windows.Forms
{
    public class VirtualControlDrawParams
    {
        protected Graphics m_graphics;
        public Graphics Graphics { get { return m_graphics; } }

        public VirtualControlDrawParams(Graphics graphics)
        {
            m_graphics = graphics;
        }
    }
}
