// The Game scene's pickups part: the pickup prefabs the powerup manager hands out on the track, the
// materials the ghost and the pelican put on the runner, and the mount chooser that Play shows when a
// mount is owned (its buttons are instantiated from Resources/Prefabs/ChooseMountButton).
using UnityEngine;

public static partial class Scenes
{
	public static ChooseMountsPanel MountChooser;

	static partial void BuildPickups()
	{
		PowerupManager manager = Root.transform.Find("PowerupManager").GetComponent<PowerupManager>();
		foreach (string name in new[] { "Pelican", "Shadow", "Vacuum", "Resurrect", "WadOCash", "BucketOCash", "FreeSpin" })
			manager.powerupPrefabs.Add((GameObject)Resources.Load("Powerups/" + name, typeof(GameObject)));
		GameObject powerups = Root.transform.Find("Powerups").gameObject;
		powerups.GetComponent<ShadowManager>().alphaMaterial = new Material(Shader.Find("Transparent/Diffuse"));
		powerups.GetComponent<PelicanManager>().invisibleMaterial = new Material(Shader.Find("Transparent/Diffuse"));

		MountChooser = Hud.chooseMountPanel.gameObject.AddComponent<ChooseMountsPanel>();
		MountChooser.chooseMountButtonPrefab = (GameObject)Resources.Load("Prefabs/ChooseMountButton", typeof(GameObject));
		MountChooser.dismissButton = Button(MountChooser.gameObject, "ChooseMountBackButton").GetComponent<UIButton>();
	}
}
