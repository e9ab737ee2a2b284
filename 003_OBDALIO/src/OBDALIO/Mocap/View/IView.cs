/*
 * A view that can be enabled or disabled and that raises OnViewChanged.
 */
using System;

namespace OBDALIO.Mocap.View
{
    public interface IView
    {
        event EventHandler OnViewChanged;
        bool Enabled { get; set; }
    }
}
