/*
 * Renders logbook page turns as text. The static renderer names the current page. The dynamic
 * renderer shows a turning caption for flipMilliseconds and then clears it. A raycaster gates
 * clicks on the pages.
 */
using Cysharp.Threading.Tasks;
using DRIVE.UI.Windows.Career.Logbook.Pages.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRIVE.UI.Windows.Career.Logbook.Pages
{
    public class LogbookStaticPageRenderer : MonoBehaviour
    {
        /// <summary>
        /// The right page takes precedence, so left must be non-null whenever right is null.
        /// </summary>
        public void UpdateRenderer(PageController right, PageController left) => GetComponent<Text>().text = right != null ? right.name : left.name;
    }

    public class LogbookDynamicPageRenderer : MonoBehaviour
    {
        [SerializeField] private int flipMilliseconds = 400;

        public UniTask FlipPageRightToLeft(PageController right, PageController left) => Flip(right, left, "right to left");

        public UniTask FlipPageLeftToRight(PageController right, PageController left) => Flip(right, left, "left to right");

        private async UniTask Flip(PageController right, PageController left, string direction)
        {
            var text = GetComponent<Text>();
            text.text = $"{left.name} | {right.name} turning {direction}";
            // Callers awaiting a flip resume only after the caption has been cleared.
            await UniTask.Delay(flipMilliseconds);
            text.text = "";
        }
    }

    // Clicks reach the pages, children of the window, only while this is enabled.
    public class PageRaycastMapper : BaseRaycaster
    {
        public bool isEnabled
        {
            get => enabled;
            set => enabled = value;
        }
    }
}
