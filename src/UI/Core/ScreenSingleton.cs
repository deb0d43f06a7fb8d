using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events;
using UnityEngine;

namespace DRIVE.UI.Core
{
    /// <summary>
    /// A screen: Show activates it and calls OnShow, Hide calls OnFinish and deactivates it. Get finds
    /// the screen also while it is not shown yet.
    /// </summary>
    public abstract class ScreenSingleton<T> : MonoBehaviour where T : ScreenSingleton<T>
    {
        private static T instance;

        [InstaBind] protected Controller controller;

        public static T Get => instance ? instance : instance = FindObjectOfType<T>(true);

        public bool Visible => gameObject.activeSelf;

        // Binds the screen's controller; a screen with its own Awake binds it there.
        private void Awake()
        {
            Insta.Init(this);
        }

        public void Show(bool playTransition)
        {
            gameObject.SetActive(true);
            OnShow(playTransition);
        }

        public void Hide(bool playTransition)
        {
            OnFinish(playTransition);
            gameObject.SetActive(false);
        }

        public virtual void OnShow(bool playTransition)
        {
            RefreshBarsVisibility();
        }

        public virtual void OnFinish(bool playTransition)
        {
        }

        protected virtual void InitializeHandlers(EventLoop eventLoop)
        {
            eventLoop.AddHandler<BackEvent>(async e => eventLoop.Exit());
        }

        protected void RefreshBarsVisibility()
        {
            TopBar.eastButton.Init(() => controller.RaiseEvent(new BackEvent()), "button.back");
        }
    }

    public abstract class ScreenSingleton<T, C> : ScreenSingleton<T> where T : ScreenSingleton<T>
    {
    }

    public class VoidC
    {
    }
}
