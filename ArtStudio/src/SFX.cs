/*
 * Declares a callback reporting progress as current and total frame counts.
 */
using System.Windows.Forms;
using AviFile;

namespace ArtStudio
{
    delegate void RenderingProgressHandler(int currentFrame, int totalFrames);
}
