// The menu scene: the career with its data, the bars, input, car preview, home, popups and the career logbook.
using DRIVE.CarSetups.Core;
using DRIVE.Managers;
using DRIVE.UI.Core;
using DRIVE.UI.Navigation.Glyphs.Core;
using DRIVE.UI.Popups;
using DRIVE.UI.Windows;
using DRIVE.UI.Windows.Career;
using DRIVE.UI.Windows.Career.Logbook;
using DRIVE.UI.Windows.Career.Logbook.Controllers;
using DRIVE.UI.Windows.Career.Logbook.Elements;
using DRIVE.UI.Windows.Career.Logbook.Pages;
using DRIVE.UI.Windows.Career.Logbook.Pages.Controllers;
using DRIVE.Utils.UI;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scene
{
	/// <summary>
	/// Builds the menu scene. It fills a CareerManager from Data, binds the two bars to their input
	/// actions, and adds the event system, glyph manager and car preview. It creates every screen
	/// inactive and assembles the career window from its logbook parts. Each Set call names the
	/// component's serialized field to fill, as with inputAction on BarButton.
	/// </summary>
	static partial void BuildMenu()
	{
		JsonUtility.FromJsonOverwrite(Data, new GameObject("CareerManager").AddComponent<CareerManager>());
		var top = Root("TopBar");
		// The top bar's east button is labelled Back and answers Cancel; the bottom bar's south
		// button below is labelled Drive and answers Submit.
		top.AddComponent<TopBar>().Set("east", Ui<BarButton>("Back", top).Set("inputAction", "Cancel"));
		// The bar is activated only after its button is set, so it wakes with its field already
		// filled.
		top.SetActive(true);
		var bottom = Root("BottomBar");
		bottom.AddComponent<BottomBar>().Set("south", Ui<BarButton>("Drive", bottom).Set("inputAction", "Submit"));
		bottom.SetActive(true);
		var events = new GameObject("EventSystem");
		events.AddComponent<EventSystem>();
		// The input module is added to the EventSystem's object and also handed to the glyph
		// manager, so both use the same module.
		new GameObject("Glyphs").AddComponent<RewiredGlyphManager>().Set("inputModule", events.AddComponent<RewiredStandaloneInputModule>());
		new GameObject("CarPreview").AddComponent<CarPreviewRenderManager>();
		Root("GameLoadingWindow").AddComponent<GameLoadingWindow>();
		Screen<HomeWindow>("HomeWindow");
		Screen<TutorialChampionshipsPopup>("TutorialPopup");
		Screen<ViewPhotoPopup>("PhotoPopup");
		Screen<LeaderboardPopup>("LeaderboardPopup");
		Screen<WishlistNowPopup>("WishlistPopup");
		Screen<RewardPopup>("RewardPopup");

		// A page of the pool: its text and its elements, each shown for the page's state.
		var page = Engine.Prefab("Page");
		page.AddComponent<Text>();
		page.AddComponent<PageController>();
		// Each ElementType value gets one PageElement child, named after the value and given it as
		// its type.
		foreach (var type in System.Enum.GetValues<PageElement.ElementType>()) Ui<PageElement>(type.ToString(), page).Set("type", type);

		var window = Root("CareerRacesWindow");
		window.AddComponent<PageRaycastMapper>();
		var pages = new GameObject("Pages");
		pages.transform.SetParent(window.transform);
		var logbook = new GameObject("Logbook");
		logbook.transform.SetParent(window.transform);
		logbook.SetActive(false);
		window.AddComponent<CareerRacesWindow>()
			.Set("logbook3dContent", logbook.AddComponent<Window3DElementsAnimator>())
			.Set("pagesController", pages.AddComponent<LogbookPagesController>().Set("pagePrefab", page.GetComponent<PageController>()))
			.Set("classSelectors", new System.Collections.Generic.List<PageClassSelector> { Ui<PageClassSelector>("Class1", window), Ui<PageClassSelector>("Class2", window) })
			.Set("leftPageStaticRenderer", Ui<LogbookStaticPageRenderer>("LeftPage", window))
			.Set("rightPageStaticRenderer", Ui<LogbookStaticPageRenderer>("RightPage", window))
			.Set("dynamicPageRenderer", Ui<LogbookDynamicPageRenderer>("PageFlip", window))
			.Set("classBandController", Ui<TrackClassBandController>("ClassBand", window))
			.Set("teamBandController", Ui<TeamBandController>("TeamBand", window))
			.Set("carKeysElement", Ui<CarKeysElement>("CarKeys", window))
			.Set("carKeysBackgroundElement", Ui<CarKeysElement>("CarKeysBackground", window))
			.Set("carHolderElement", Ui<CarHolderElement>("CarHolder", window));
	}

	// Objects are filled before they wake, as when the engine loads a scene; screens stay inactive until shown.
	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Creates an inactive screen object with a Text added before its T, since popups write their
	/// content into that Text when they open.
	/// </summary>
	static void Screen<T>(string name) where T : Component
	{
		var go = Root(name);
		go.AddComponent<Text>();
		go.AddComponent<T>();
	}

	/// <summary>
	/// Creates an active child under parent, with a Text showing its name.
	/// Ui&lt;BarButton&gt;("Back", top) gives a Back object with a Text, a Button and the
	/// BarButton, in that order, because BarButton's Awake looks up both. Under an inactive parent
	/// the child wakes only when the parent is activated.
	/// </summary>
	static T Ui<T>(string name, GameObject parent) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		go.AddComponent<Text>().text = name;
		if (typeof(T) == typeof(BarButton)) go.AddComponent<Button>();
		return go.AddComponent<T>();
	}
}
