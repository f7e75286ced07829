using UnityEngine;

/// <summary>
/// Large (read: extremely sloppy) repository for shared variables.
/// Many call-sites that use these constants should ideally be calling into different classes.
/// </summary>
public static class CConstants {
	// Flurry analytics API keys -- Possibly pull from an external configuration?
	public const string m_FlurryiOSApiKey = "YOUR_FLURRY_IOS_API_KEY";
	public const string m_FlurryAndroidApiKey = "YOUR_FLURRY_ANDROID_API_KEY";

	// Such sacreligious hacks on the Unity API and undiscoverability of settings.
	public static readonly int m_EnemyLayer;
	public static readonly int m_GroundLayer;
	public static readonly int m_GroundLayerMask;
	public static readonly int m_EnemyLayerMask;
	public static readonly int m_PlayerLayer;
	public static readonly int m_PlayerLayerMask;
	public static readonly int m_BreakableLayer;
	public static readonly int m_BreakableLayerMask;
	public static readonly int m_PortalLayerMask;
	public static readonly int m_BoundaryLayer;
	public static readonly int m_BulletLayer;
	public static readonly int m_CitizenLayer;
	
	// Analytics event names for energy.
	public const string m_EnergyRechargeAnalyticsName = "stamina_recover";
	public const string m_EnergyResetAnalyticsName = "Reset_Energy";

	// Used to uniformly set up damage ticking events for enemies, wolves, etc. (CSetupRecurringDamageOverTime.cs)
	public const float m_DamageTickInterval = 0.5f;

	// Android private data path.
	public static readonly string m_PrivateDataPath_Android;
	[System.Obsolete( "Path does not work on quite a lot of devices. Can be fixed, see comments.", true )]
	public static readonly string m_SdCardPath_Android;

	// Purchasing API keys for wackiness
	public const string m_AndroidApiKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	/// <summary>
	/// NameToLayer returns -1 for an unknown layer, which would make the shifted masks wrong.
	/// </summary>
	static CConstants() {
		// Private constants setup (must be done in constructor because of dynamic initialization).
		m_EnemyLayer = LayerMask.NameToLayer( "Enemy" );
		m_GroundLayer = LayerMask.NameToLayer( "Ground" );
		// Example: layer 8 gives mask 1 << 8 = 256.
		m_GroundLayerMask = 1 << m_GroundLayer;
		m_EnemyLayerMask = 1 << m_EnemyLayer;
		m_PlayerLayer = LayerMask.NameToLayer( "Player" );
		m_PlayerLayerMask = 1 << m_PlayerLayer;
		m_BreakableLayer = LayerMask.NameToLayer( "Breakable" );
		m_BreakableLayerMask = 1 << m_BreakableLayer;
		m_PortalLayerMask = 1 << LayerMask.NameToLayer( "Portal" );
		m_BoundaryLayer = LayerMask.NameToLayer( "Boundary" );
		m_BulletLayer = LayerMask.NameToLayer( "Bullet" );
		m_CitizenLayer = LayerMask.NameToLayer( "Citizen" );

		// On Android, resolves the app's private files directory.
		if( Application.platform == RuntimePlatform.Android ) {
			// Runs through JNI on Android only; on other platforms the path stays null.
			using( var playerClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) ) {
				using (var currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity")) {
					m_PrivateDataPath_Android = currentActivity
						.Call< AndroidJavaObject >( "getFilesDir" )
						.Call< string >( "getCanonicalPath" );
				}
			}
		}
	}
}
