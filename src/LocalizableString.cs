/*
 * Components that write the translation of Key into a target at Start and on every Translator
 * reload, writing the literal NULL when no table has the key; SpriteTextLocalizer targets a
 * UILabel, defaulting to its own.
 */
using Localization;
using UnityEngine;

public abstract class Localizer : MonoBehaviour {
	public string Key;
	
	protected abstract void ApplyString(string str);
	
	private void Start() {
		RefreshLocalization();
		// Removing before adding keeps a single handler even if Start runs again.
		Translator.DataReloaded -= RefreshLocalization;
		Translator.DataReloaded += RefreshLocalization;
	}
	
	private void OnDestroy() {
		Translator.DataReloaded -= RefreshLocalization;
	}
	
	public void RefreshLocalization() {
		if(Key == null) { return; }
		
		string localized;
		if(Translator.Instance.TryGetString(Key, out localized)) {
			ApplyString(localized);
		} else {
			ApplyString("NULL");
		}
	}
}

[ExecuteInEditMode]
public class SpriteTextLocalizer : Localizer {
	public UILabel Target;
	
	protected override void ApplyString(string str) {
		if(Target == null) {
			Target = gameObject.GetComponent<UILabel>();
		}
		
		if(Target != null) {
			Target.text = str;
		}
	}
}
