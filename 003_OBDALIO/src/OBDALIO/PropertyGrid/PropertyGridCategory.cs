/*
 * Makes a collapsible section of the property grid, with a title, a toggle button and an arrow
 * icon. Start checks its references and sets the title, and each click or call to Refresh starts a
 * short animation. The animation grows Content to the summed height of its children, or shrinks it
 * to zero, and turns the icon at the same time. On each frame the section resizes itself from its
 * children and asks its parent's layout to rebuild, so the grid around it follows the animation.
 */
using OBDALIO.Unity.SDK;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.PropertyGrid
{
    public class PropertyGridCategory : MonoBehaviour
    {
        /// <summary>
        /// Example: three active children 20 high under a VerticalLayoutGroup with spacing 4 give
        /// 60 + 2 × 4 = 68. Each child must be a RectTransform, because Cast throws otherwise.
        /// </summary>
        private float GetHeightSum(Transform parent)
        {
            if (!parent)
                return 0;

            var rectTransforms = parent.Cast<RectTransform>();
            float height = rectTransforms.Sum(e => e.gameObject.activeInHierarchy ? e.rect.height : 0);
            var layout = parent.GetComponent<VerticalLayoutGroup>();

            if (layout)
            {
                height += layout.spacing * (rectTransforms.Count() - 1);
            }

            return height;
        }

        private IEnumerator ToggleExpandCollapseCoroutine()
        {
            var rectTransform = transform as RectTransform;
            // A filtered category stays open whatever IsExpanded says.
            bool isExpanden = IsExpanded || IsFiltered;
            var srcSizeDelta = Content.sizeDelta;
            var dstSizeDelta = new Vector2(Content.sizeDelta.x, isExpanden ? GetHeightSum(Content) : 0);
            var dstLocalEulerAngles = _collapseExpandIcon.rectTransform.localEulerAngles;
            var srcLocalEulerAngles = _collapseExpandIcon.rectTransform.localEulerAngles;
            dstLocalEulerAngles.z = isExpanden ? 0 : 90;

            var timer = new AnimationTimer(AnimationDuration);

            // On each frame the content height and the icon angle move together toward their
            // targets. The category's own height is then recomputed from its children, so the
            // enclosing layout, marked for rebuild, follows the animation.
            while (timer.IsRunning)
            {
                var f = timer.SmoothFactor;
                Content.sizeDelta = Vector2.Lerp(srcSizeDelta, dstSizeDelta, f);
                _collapseExpandIcon.rectTransform.localEulerAngles = Vector3.Lerp(srcLocalEulerAngles, dstLocalEulerAngles, f);
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, GetHeightSum(rectTransform));
                LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
                yield return null;
            }

            // Setting the targets after the loop makes the end state exact, whatever interpolation
            // factor the last frame used.
            Content.sizeDelta = dstSizeDelta;
            _collapseExpandIcon.rectTransform.localEulerAngles = dstLocalEulerAngles;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, GetHeightSum(rectTransform));
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
        }

        private void Start()
        {
            // If any reference is missing, the component turns itself off, so no animation or
            // click handler runs.
            if (!Content || !_titleText || !_collapseExpandIcon || !_toggleButton)
            {
                Debug.LogError("Cannot start, some of the fields are null.");
                enabled = false;
                return;
            }
            _titleText.text = Title;
            _toggleButton.onClick.AddListener(() =>
            {
                IsExpanded = !IsExpanded;
                Refresh();

            });

            Refresh();

        }

        public void Refresh()
        {
            // Stopping first keeps two animations from fighting over the same sizes when the
            // section is toggled mid-animation. The new animation starts from the current size.
            StopAllCoroutines();
            StartCoroutine(ToggleExpandCollapseCoroutine());
        }

        [SerializeField] private Text _titleText;
        [SerializeField] public RectTransform Content;
        [SerializeField] private Image _collapseExpandIcon;
        [SerializeField] private Button _toggleButton;
        public string Title;
        public float AnimationDuration = 0.2f;
        public bool IsFiltered;
        public bool IsExpanded = true;
    }
}
