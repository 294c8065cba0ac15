// The run's part of the Game scene: the runner's model, joints and effects, the chaser, the powerup
// managers and the ring destination, wired as the scene has them. The model's art (joints, renderers,
// particle effects, materials) is blank: each such field of the runner and chaser gets a child of its name.
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	public static Chaser Chaser;

	static partial void BuildRun()
	{
		GameObject player = Player.gameObject;
		player.tag = PlayerController.PLAYER_TAG;
		player.AddComponent<Rigidbody>().isKinematic = true;
		Player.playerModel = Child(player, "Model").transform;
		Player.modelOffset = Child(Player.playerModel.gameObject, "ModelOffset").transform;
		Player.modelOffset.gameObject.AddComponent<Animation>();
		Player.modelOffset.gameObject.AddComponent<PlayerAnimationEvents>();
		Player.highScoreText = Label(player, "HighScoreText");
		Player.highScoreText.gameObject.AddComponent<SpriteTextLocalizer>();
		Player.headJoint = Child(Player.playerModel.gameObject, "Head").transform;
		Art(Player);
		// The props a hazard leaves on the runner fall off under gravity when it shakes them off.
		foreach (Transform prop in new[] { Player.paintBucketPrefab, Player.braPrefab, Player.beehivePrefab })
			prop.gameObject.AddComponent<Rigidbody>().useGravity = false;
		// The runner's input sits on the runner (OpeningAnimation asks the player object for it).
		Object.DestroyImmediate(Root.transform.Find("InputHandler").gameObject);
		player.AddComponent<InputHandler>().player = Player;
		player.AddComponent<SwipeScript>();
		Player.blobShadowProjector.gameObject.AddComponent<MeshRenderer>();
		// The pool keeps its tiles and rings out of the way, below the track.
		Transform pool = Root.transform.Find("TilePool");
		pool.position = new Vector3(0, -100, 0);
		pool.GetComponent<TilePool>().ringGroupPrefab = (RingGroup)Resources.Load("Tiles/RingGroup", typeof(RingGroup));

		Chaser = Add<Chaser>(Root, "Chaser");
		Chaser.gameObject.tag = "Chaser";
		Chaser.gameObject.AddComponent<Animation>();
		Chaser.gameObject.AddComponent<BoxCollider>();
		Chaser.gameHud = Hud;
		Chaser.gameoverScript = GameOver;
		Art(Chaser);
		Chaser.blobShadowProjector.gameObject.AddComponent<MeshRenderer>();

		Opening.chaserScript = Chaser;
		Opening.chaser = Chaser.transform;
		Opening.chaserMasterJoint = Chaser.masterJoint;
		Opening.chaserShadow = Chaser.blobShadowProjector;
		Opening.mainCam = GameCamera.transform;
		Opening.animationTrigger = Opening.gameObject.AddComponent<Animation>();
		Art(Opening);
		Opening.fatGuy = Add<FatGuyScript>(Opening.gameObject, "FatGuy");
		Opening.fatGuy.myAnimation = Opening.fatGuy.gameObject.AddComponent<Animation>();
		Opening.fatGuy.myRenderers = new Renderer[0];
		Opening.fatGuy.myCollider = Opening.fatGuy.gameObject.AddComponent<BoxCollider>();
		Opening.fatGuy.transform.position = new Vector3(0, 0, -12);
		Art(Opening.fatGuy);
		Tiles.tombstone = Add<Tombstone>(Root, "Tombstone");
		Tiles.tombstone.friendText = Label(Tiles.tombstone.gameObject, "FriendText");
		Tiles.tombstone.bestRunText = Child(Tiles.tombstone.gameObject, "BestRunText");
		Art(Tiles.tombstone);
		// Passing the stone sets off its effect: a trigger across the track.
		BoxCollider stone = Tiles.tombstone.gameObject.AddComponent<BoxCollider>();
		stone.isTrigger = true;
		stone.size = new Vector3(4, 4, 1);
		Tiles.tombstone.particles.playOnAwake = Tiles.tombstone.particles.loop = false;

		// The intro's subtitle box and its speakers' faces.
		Hud.subtitleBackground = Child(Hud.subtitleText.gameObject, "SubtitleBackground");
		Hud.subtitleWhiteBox = Child(Hud.subtitleText.gameObject, "SubtitleWhiteBox");
		Hud.subtitleChaserFace = Child(Hud.subtitleText.gameObject, "ChaserFace");
		Hud.subtitleGirlfriendFace = Child(Hud.subtitleText.gameObject, "GirlfriendFace");
		Hud.subtitleGnomeFace = Child(Hud.subtitleText.gameObject, "GnomeFace");
		Hud.subtitleZombieFace = Child(Hud.subtitleText.gameObject, "ZombieFace");

		GameObject powerups = Child(Root, "Powerups");
		powerups.AddComponent<ShadowManager>();
		powerups.AddComponent<PelicanManager>();
		powerups.AddComponent<VacuumManager>();
		powerups.AddComponent<TricycleManager>();
		powerups.AddComponent<SkateboardManager>();
		powerups.AddComponent<PogoManager>();
		powerups.AddComponent<MowerManager>();
		powerups.AddComponent<GemParticleManager>();
		// The ring chimes: a few sources the collector plays in turn.
		GameObject sounds = Root.transform.Find("SoundManager").gameObject;
		if (sounds.GetComponent<SoundManager>().ringAudioSources == null)
			sounds.GetComponent<SoundManager>().ringAudioSources = new[] { Add<AudioSource>(sounds, "Ring1"), Add<AudioSource>(sounds, "Ring2") };
		Add<FatGuyManager>(Root, "FatGuyManager");
		Add<ObjectFinder>(Hud.gameObject, "RingDestination").objectName = ObjectFinder.ObjectName.RingDestination;
	}

	// Every unset public art field (Transform, Renderer, particle effect, Material) gets a blank child or material.
	static void Art(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.GetValue(c) as Object != null) continue;
			System.Type t = f.FieldType;
			if (t == typeof(Material)) f.SetValue(c, new Material(Shader.Find("Diffuse")));
			else if (t == typeof(Transform)) f.SetValue(c, Child(c.gameObject, f.Name).transform);
			else if (typeof(Renderer).IsAssignableFrom(t) || typeof(ParticleSystem).IsAssignableFrom(t) || typeof(ParticleEmitter).IsAssignableFrom(t))
				f.SetValue(c, Child(c.gameObject, f.Name).AddComponent(t));
		}
	}
}
