/*
 * Checks the translation layer: Translator.Instance.Reload loads the tables for
 * EngineHost.Language, and a SpriteTextLocalizer writes the text into its UILabel. Every test sets
 * English back in a finally block, so a failed assertion does not leave the next test in another
 * language.
 */
using System.IO;
using Localization;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
	// A label carrying a localizer, as the scene's localized labels do, on a device in the given language.
	static UILabel LocalizedLabel(SystemLanguage language, string key)
	{
		// A new world, the language and a reload all come before the label is added, so the
		// localizer reads the new tables; one frame step lets it write the text.
		GameHost.NewWorld();
		EngineHost.Language = language;
		Translator.Instance.Reload();
		GameObject go = new GameObject("Localized");
		UILabel label = go.AddComponent<UILabel>();
		go.AddComponent<SpriteTextLocalizer>().Key = key;
		EngineHost.Step(GameHost.Frame);
		return label;
	}

	[Fact]
	public void OptionsShowTheFacebookLogoutInTheDeviceLanguage()
	{
		try
		{
			GameHost.NewWorld();
			EngineHost.Language = SystemLanguage.French;
			Translator.Instance.Reload();
			KeychainPrefs.SetInt("StartupCount", 1);
			GameHost.Boot();
			EngineHost.Run(3f, GameHost.Frame);
			// Logs in to Facebook before options are opened, since the logout label is the one
			// checked.
			SocialManager.instance.DoFacebookLogin();
			EngineHost.Run(0.5f, GameHost.Frame);
			GameHost.Click("OptionsButton");
			Assert.Equal("Se déconnecter", EngineHost.Find("FbLogoutLabel").GetComponent<UILabel>().text);
			GameHost.Click("FbLogoutButton");
			Assert.Null(EngineHost.Find("FbLogoutLabel"));
			Assert.Empty(EngineHost.Exceptions);
		}
		finally { EngineHost.Language = SystemLanguage.English; }
	}

	[Fact]
	public void LabelShowsTheDeviceLanguageThenEnglishThenTheMissingKeyMarker()
	{
		try
		{
			// Trace: French has options_fblogout; new_high_score falls back to English; German
			// falls back to English; an unknown key shows NULL.
			Assert.Equal("Se déconnecter", LocalizedLabel(SystemLanguage.French, "options_fblogout").text);
			Assert.Equal("New High Score!", LocalizedLabel(SystemLanguage.French, "new_high_score").text);
			Assert.Equal("Log out", LocalizedLabel(SystemLanguage.German, "options_fblogout").text);
			Assert.Equal("NULL", LocalizedLabel(SystemLanguage.French, "no_such_key").text);
		}
		finally { EngineHost.Language = SystemLanguage.English; }
	}

	[Fact]
	public void DownloadedTablesReplaceTheBundledOnesOnReloadAndABrokenOneLeavesThem()
	{
		try
		{
			UILabel label = LocalizedLabel(SystemLanguage.French, "options_fblogout");
			Directory.CreateDirectory(Translator.DownloadedPath());
			string file = Translator.DownloadedPath() + "French.txt";
			File.WriteAllText(file, "{\"options_fblogout\": {\"text\": \"Déconnexion\"}}");
			// Writing the downloaded file alone changes nothing until Reload.
			Assert.Equal("Se déconnecter", label.text);
			Translator.Instance.Reload();
			Assert.Equal("Déconnexion", label.text);
			// An XML error body in place of the JSON leaves the bundled text in force after the
			// next Reload.
			File.WriteAllText(file, "<Error><Code>NoSuchKey</Code></Error>");
			Translator.Instance.Reload();
			Assert.Equal("Se déconnecter", label.text);
		}
		finally { EngineHost.Language = SystemLanguage.English; }
	}
}
