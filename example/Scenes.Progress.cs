// The Game scene's progress part: the achievements panel, the photo collection screen and its "photo won"
// popup, the social manager with its Facebook connect screen and friends' leaderboard, and the Game Center
// leaderboard objects. The core's achievements and collection managers are completed here. List rows are
// instantiated from templates kept under an inactive holder, as from prefabs.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Builds the achievements, collection and social screens in that order; all three put their
	/// row templates under one shared holder on Root.
	/// </summary>
	static partial void BuildProgress()
	{
		// Without the HUD, none of this part is built. Each step below reads from Hud or writes
		// into it, for example Hud.nextAchievementTitle, Hud.collectionWonPanel and Hud.dialog.
		if (Hud == null) return;
		GameObject templates = Child(Root, "ProgressTemplates");
		// The holder is made inactive before any row script is added to its children, so the
		// templates stay out of the active scene.
		templates.SetActive(false);
		BuildAchievements(templates);
		BuildCollection(templates);
		BuildSocial(templates);
	}

	static void BuildAchievements(GameObject templates)
	{
		// The next-achievement labels hang on the menu, not on the achievements panel.
		Hud.nextAchievementTitle = Label(Menu, "NextAchievementTitle");
		Hud.nextAchievementDesc = Label(Menu, "NextAchievementDesc");
		AchievementsManager manager = Achievements;
		// The core supplies the panel object, which only gets its UIPanel here; every label and
		// button below is a child of it.
		GameObject panel = manager.panelParent;
		panel.AddComponent<UIPanel>();
		UILabel title = Label(panel, "AchievementsTitle"), earned = Label(panel, "EarnedTitle");
		title.text = "Achievements";
		earned.text = "Achievements Earned!";
		// Each chained assignment points two fields at one label object, so the title and the
		// title text for a state are the same object.
		manager.regularTitle = manager.regularTitleText = title.gameObject;
		manager.earnedTitle = manager.earnedTitleText = earned.gameObject;
		manager.backButton = Button(panel, "AchievementsBackButton").GetComponent<UIButton>();
		manager.closeButton = Button(panel, "AchievementsCloseButton").GetComponent<UIButton>();
		manager.gameCircleButton = Button(panel, "GameCircleButton").GetComponent<UIButton>();

		// The row template holds name and description labels, locked and unlocked backgrounds, and
		// an icon sprite; list.listItemObj refers to this object below.
		GameObject row = Child(templates, "AchievementListItem");
		AchievementListItem item = row.AddComponent<AchievementListItem>();
		item.achievementName = Label(row, "Name");
		item.achievementDesc = Label(row, "Description");
		item.lockedBG = Child(row, "Locked");
		item.unlockedBG = Child(row, "Unlocked");
		item.achievementIconToggle = Child(row, "Icon").AddComponent<UISprite>();
		// A header row template, kept beside the item template and handed to the list as
		// bufferPrefab.
		HeaderItem buffer = Child(templates, "Buffer").AddComponent<HeaderItem>();
		buffer.headerText = Label(buffer.gameObject, "Text");

		GameObject scroll = Child(panel, "AchievementScroll");
		// The scroll object carries the table, the list script and the draggable panel together;
		// list.list is that draggable panel.
		scroll.AddComponent<UITable>();
		AchievementItemList list = scroll.AddComponent<AchievementItemList>();
		list.list = scroll.AddComponent<UIDraggablePanel>();
		list.listItemObj = row;
		list.bufferPrefab = buffer;
		manager.scrollListObject = list;
		panel.SetActive(false);
	}

	static void BuildCollection(GameObject templates)
	{
		CollectionManager manager = Collection;
		GameObject panel = manager.panelParent;
		panel.AddComponent<UIPanel>();
		manager.backButton = Button(panel, "CollectionBackButton").GetComponent<UIButton>();
		manager.leftButton = Button(panel, "CollectionLeftButton").GetComponent<UIButton>();
		manager.rightButton = Button(panel, "CollectionRightButton").GetComponent<UIButton>();

		GameObject cell = Child(templates, "CollectionListItem");
		CollectionListItem item = cell.AddComponent<CollectionListItem>();
		// UIDragPanelContents lets a drag that starts on a cell move the draggable panel.
		cell.AddComponent<UIDragPanelContents>();
		item.icon = Child(cell, "Photo").AddComponent<UITexture>();
		item.caption = Label(cell, "Caption");

		GameObject scroll = Child(panel, "CollectionScroll");
		scroll.AddComponent<UIGridOffset>();
		CollectionItemList list = scroll.AddComponent<CollectionItemList>();
		list.list = scroll.AddComponent<UIDraggablePanel>();
		list.listItemObj = cell;
		manager.scrollListObject = list;
		panel.SetActive(false);

		// The photo-won popup is a separate panel on Root, outside the collection panel. The HUD
		// keeps its object and the game-over screen keeps its script, so both references are set.
		GameObject won = Panel(Root, "CollectionWonPanel").gameObject;
		CollectionWonScript popup = won.AddComponent<CollectionWonScript>();
		popup.closeTrophyButton = Button(won, "CloseTrophyButton").GetComponent<UIButton>();
		popup.loadingImage = Child(won, "WonPhoto").AddComponent<UITexture>();
		popup.description = Label(won, "WonCaption");
		Hud.collectionWonPanel = won;
		GameOver.collectionWonPanel = popup;
		won.SetActive(false);
	}

	static void BuildSocial(GameObject templates)
	{
		// The social manager gets the HUD's dialog, the same one the options panel was given.
		SocialManager social = Add<SocialManager>(Root, "Social");
		social.dialog = Hud.dialog;
		GameOver.twitterButton = Button(GameOver.gameObject, "TweetButton").GetComponent<UIButton>();
		// The connect screen is referenced only by the social manager.
		GameObject connect = Panel(Root, "FBConnectScreen").gameObject;
		FBConnectScreen screen = connect.AddComponent<FBConnectScreen>();
		screen.closeButton = Button(connect, "FBConnectCloseButton").GetComponent<UIButton>();
		screen.connectButton = Button(connect, "FBConnectButton").GetComponent<UIButton>();
		screen.shareButton = Button(connect, "FBShareButton").GetComponent<UIButton>();
		screen.inviteButton = Button(connect, "FBInviteButton").GetComponent<UIButton>();
		screen.titleText = Label(connect, "FBConnectTitle");
		screen.rewardsText = Label(connect, "FBConnectMessage");
		social.fbConnectScreen = screen;
		connect.SetActive(false);

		GameObject row = Child(templates, "FBLeaderboardListItem");
		FBLeaderboardListItem item = row.AddComponent<FBLeaderboardListItem>();
		item.nameLabel = Label(row, "FriendName");
		item.scoreLabel = Label(row, "FriendScore");
		// The picture object gets a UITexture first, then the FBProfilePicSprite that
		// item.profilePic holds.
		GameObject picture = Child(row, "FriendPicture");
		picture.AddComponent<UITexture>();
		item.profilePic = picture.AddComponent<FBProfilePicSprite>();

		GameObject board = Panel(Root, "FBLeaderboardPanel").gameObject;
		FBLeaderboard leaderboard = board.AddComponent<FBLeaderboard>();
		leaderboard.closeButton = Button(board, "FBLeaderboardCloseButton").GetComponent<UIButton>();
		leaderboard.inviteButton = Button(board, "FBLeaderboardInviteButton").GetComponent<UIButton>();
		leaderboard.shareButton = Button(board, "FBLeaderboardShareButton").GetComponent<UIButton>();
		leaderboard.likeButton = Button(board, "FBLeaderboardLikeButton").GetComponent<UIButton>();
		leaderboard.connectButton = Button(board, "FBLeaderboardConnectButton").GetComponent<UIButton>();
		leaderboard.statusMessageLabel = Label(board, "FBLeaderboardStatus");
		leaderboard.runScoreLabel = Label(board, "FBLeaderboardRunScore");
		GameObject rows = Child(board, "FBLeaderboardRows");
		rows.AddComponent<UITable>().sorted = true; // FBLeaderboard names its rows by rank for this sort
		// The draggable panel shares the rows object with the sorted table.
		leaderboard.itemList = rows.AddComponent<UIDraggablePanel>();
		leaderboard.listItemPrefab = item;
		// A bare spacer template under the inactive holder, with no script of its own.
		leaderboard.listBuffer = Child(templates, "FBListBuffer");
		Hud.fbLeaderboardPanel = leaderboard;
		board.SetActive(false);

		// LeaderboardManager's distanceLeaderboardID is the board that Program's gcfriend event
		// adds scores to.
		Add<LeaderboardManager>(Root, "Leaderboards");
		Add<InitGameCenter>(Root, "GameCenter");
	}
}
