/*
 * Draws lists of arcs, lines and labels, and exposes BeginFrame and EndFrame calls that frame that
 * drawing.
 */
using System.Collections.Generic;

namespace OBDALIO.Biomech
{
    public interface IBioMechVisualizer
    {
        void BeginFrame();
        void DrawArcs(List<ArcSpec> arcs);
        void DrawLines(List<LineSpec> lines);
        void DrawLabels(List<LabelSpec> labels);
        void EndFrame();
    }
}
