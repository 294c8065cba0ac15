// The Game scene's store part: the store managers (inventory, store, item loader, billing), the store
// popup (category tabs, balances, item list, buy-currency buttons, back), the in-app currency store it
// opens, the menu's store button and the starter bundle button. What the core already made is completed,
// not made twice. List rows are instantiated from Resources/Prefabs/StoreItemButton, section headers from
// a template under an inactive holder; the popups, rows and bundle button add their own UIButtonMessages.
using UnityEngine;

public static partial class Scenes
{
	public static StorePopupManager Store;
	public static StorePopupManager InAppStore;

	static partial void BuildStore()
	{
		Made<InventoryManager>("InventoryManager");
		StoreManager manager = Made<VersusStoreManager>("StoreManager");
		Made<StoreItemLoader>("StoreItemLoader");
		Made<InAppPurchaseManager>("InAppPurchaseManager");
		if (Hud == null) return;
		manager.dialog = Hud.dialog;

		GameObject templates = Child(Root, "StoreTemplates");
		templates.SetActive(false);
		HeaderItem header = Child(templates, "StoreHeader").AddComponent<HeaderItem>();
		header.headerText = Label(header.gameObject, "HeaderText");

		Store = Hud.storePopup = StorePopup(Hud.storePopup, "Store", header, StoreManager.CategoryType.InGameCurrency);
		InAppStore = Hud.inAppStorePopup = StorePopup(Hud.inAppStorePopup, "InAppStore", header, StoreManager.CategoryType.InAppCurrency, StoreManager.CategoryType.InAppPremiumCurrency);
		Store.inAppStore = InAppStore.inAppStore = InAppStore;
		// The in-app store's titles: the one of the currency it sells shows.
		UILabel gemTitle = Label(InAppStore.panelParentRoot, "InAppStoreGemTitle"), buckTitle = Label(InAppStore.panelParentRoot, "InAppStoreBuckTitle");
		gemTitle.text = "Gems";
		buckTitle.text = "Bucks";
		InAppStore.gemTitle = InAppStore.gemTitleText = gemTitle.gameObject;
		InAppStore.buckTitle = InAppStore.buckTitleText = buckTitle.gameObject;
		GameObject panel = Store.panelParentRoot;
		Store.allCategoryButton = Tab(panel, "AllTab");
		Store.streakerCategoryButton = Tab(panel, "StreakersTab");
		Store.mountCategoryButton = Tab(panel, "RidesTab");
		Store.pwrUpCategoryButton = Tab(panel, "PowerupsTab");
		Store.gameModeCategoryButton = Tab(panel, "ModesTab");
		Store.funModeCategoryButton = Tab(panel, "FunTab");

		GameObject menu = Menu != null ? Menu : Root;
		if (Hud.mainMenuStoreButton == null) Hud.mainMenuStoreButton = Button(menu, "StoreButton").GetComponent<UIButton>();
		Button(menu, "StarterBundleButton").AddComponent<StarterBundleButton>().inAppStore = InAppStore;
	}

	// A component the core already made, or a new object under the root holding one.
	static T Made<T>(string name) where T : Component
	{
		Component[] found = Root.GetComponentsInChildren(typeof(T), true);
		return found.Length > 0 ? (T)found[0] : Child(Root, name).AddComponent<T>();
	}

	static StorePopupManager StorePopup(StorePopupManager store, string name, HeaderItem header, params StoreManager.CategoryType[] categories)
	{
		if (store == null) store = Child(Root, name + "Popup").AddComponent<StorePopupManager>();
		if (store.panelParentRoot == null) store.panelParentRoot = Child(store.gameObject, name + "Panel");
		GameObject panel = store.panelParentRoot;
		if (panel.GetComponent<UIPanel>() == null) panel.AddComponent<UIPanel>();
		store.categoriesToInclude = categories;
		store.dialog = Hud.dialog;
		store.titleText = Label(panel, name + "Title");
		store.titleText.text = name == "Store" ? "Store" : "Get More";
		store.gemsCountText = Label(panel, name + "Gems");
		store.bucksCountText = Label(panel, name + "Bucks");
		store.buyGemsButton = Button(panel, name + "BuyGemsButton").GetComponent<UIButton>();
		store.buyBucksButton = Button(panel, name + "BuyBucksButton").GetComponent<UIButton>();
		store.backButton = Button(panel, name + "BackButton").GetComponent<UIButton>();

		GameObject scroll = Child(panel, name + "List");
		scroll.AddComponent<UITable>();
		StoreAchievementItemList list = scroll.AddComponent<StoreAchievementItemList>();
		list.list = scroll.AddComponent<UIDraggablePanel>();
		list.itemButtonPrefab = (ItemButton)Resources.Load("Prefabs/StoreItemButton", typeof(ItemButton));
		list.categoryHeaderObj = header;
		list.parentStorePopupManager = store;
		store.scrollListObject = list;
		panel.SetActive(false);
		return store;
	}

	static UICheckbox Tab(GameObject parent, string name)
	{
		GameObject tab = Child(parent, name);
		tab.AddComponent<BoxCollider>();
		return tab.AddComponent<UICheckbox>();
	}
}
