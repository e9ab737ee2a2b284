// Stand-in for Battlehub's tooltip control (Battlehub.UIControls.TooltipControl): a component that keeps its text; nothing is shown.
using UnityEngine;

namespace Battlehub.UIControls.TooltipControl
{
    public partial class Tooltip : MonoBehaviour
    {
        public string Text;
    }
}
