/*
 * Bar buttons and the two bars that each hold one: the bottom bar's south button and the top bar's
 * east button, reached statically through each bar's singleton.
 */
using DRIVE.Utils;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DRIVE.UI.Core
{
    /// <summary>
    /// A bar button shows its label and calls its action when clicked or when its input action is
    /// pressed. A disabled button does nothing.
    /// </summary>
    public class BarButton : MonoBehaviour
    {
        [SerializeField] private string inputAction;
        private Text label;
        private UnityAction action;

        private void Awake()
        {
            // Text and Button must be on the same object before Awake runs, as the scene builder
            // adds them.
            label = GetComponent<Text>();
            GetComponent<Button>().onClick.AddListener(Press);
        }

        private void Update()
        {
            // Polled every frame, for player 0 only.
            if (ReInput.players.GetPlayer(0).GetButtonDown(inputAction)) Press();
        }

        /// <summary>
        /// Needs Awake to have run, since label is looked up there.
        /// </summary>
        public void Init(UnityAction buttonAction, string labelKey)
        {
            action = buttonAction;
            label.text = labelKey;
        }

        public void Disable()
        {
            action = null;
            label.text = "";
        }

        private void Press()
        {
            action?.Invoke();
        }
    }

    public class BottomBar : MonoBehaviourSingleton<BottomBar>
    {
        [SerializeField] private BarButton south;

        public static BarButton southButton => Get.south;
    }

    public class TopBar : MonoBehaviourSingleton<TopBar>
    {
        [SerializeField] private BarButton east;

        public static BarButton eastButton => Get.east;
    }
}
